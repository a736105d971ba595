/*
 * Action with ID 4 that casts its state-machine context to the sensor implementation and starts an
 * angle measurement through its command interpreter.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasureAngle : Action
	{
		public const uint ActionID = 4u;

		public CActionMeasureAngle(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasureAngle();
		}
	}
}
