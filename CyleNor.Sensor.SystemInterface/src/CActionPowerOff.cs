/*
 * Action with ID 21 that, when executed, sends the power-off command through the sensor
 * implementation's command interpreter.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionPowerOff : Action
	{
		public const uint ActionID = 21u;

		public CActionPowerOff(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.PowerOff();
		}
	}
}
