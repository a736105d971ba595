/*
 * Action with ID 7 that requests a raw distance measurement from the command interpreter of the
 * sensor implementation held as its context.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionMeasureRawDistance : Action
	{
		public const uint ActionID = 7u;

		public CActionMeasureRawDistance(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.MeasureRawDistance();
		}
	}
}
