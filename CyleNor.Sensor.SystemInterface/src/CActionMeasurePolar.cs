/*
 * Action 6 that starts a polar measurement through the sensor's command interpreter and returns
 * the interpreter's sync object so a state can wait on the response.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasurePolar : Action
	{
		public const uint ActionID = 6u;

		public CActionMeasurePolar(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasurePolar();
		}
	}
}
