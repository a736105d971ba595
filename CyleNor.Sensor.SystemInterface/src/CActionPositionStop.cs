/*
 * Action with ID 19 that asks the command interpreter to stop movement on the axis chosen through
 * the inherited Axis property.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionPositionStop : CActionPosition
	{
		public const uint ActionID = 19u;

		public CActionPositionStop(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.PositionStop(base.Axis);
		}
	}
}
