/*
 * Action with ID 5 that, once executed, requests a raw angle measurement from the sensor
 * implementation's command interpreter and returns its sync object.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasureRawAngle : Action
	{
		public const uint ActionID = 5u;

		public CActionMeasureRawAngle(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasureRawAngle();
		}
	}
}
