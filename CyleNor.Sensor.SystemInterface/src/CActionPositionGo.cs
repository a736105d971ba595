/*
 * Action with ID 18 that tells the command interpreter to start movement on the axis selected
 * through the inherited Axis property.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionPositionGo : CActionPosition
	{
		public const uint ActionID = 18u;

		public CActionPositionGo(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.PositionGo(base.Axis);
		}
	}
}
