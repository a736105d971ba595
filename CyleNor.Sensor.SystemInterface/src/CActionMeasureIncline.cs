/*
 * Action with ID 2 whose execution casts the context to the sensor implementation and returns the
 * command interpreter's incline measurement sync object.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasureIncline : Action
	{
		public const uint ActionID = 2u;

		public CActionMeasureIncline(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasureIncline();
		}
	}
}
