/*
 * Action with ID 15 that sets the movement direction for the inherited Axis by passing both axis
 * and direction to the command interpreter.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionSetPositionDirection : CActionPosition
	{
		public const uint ActionID = 15u;

		/// <summary>
		/// Unassigned, this stays at the enum's default, which is then sent as the direction.
		/// </summary>
		private EPositionDirection _Direction;

		public EPositionDirection Direction
		{
			get
			{
				return _Direction;
			}
			set
			{
				_Direction = value;
			}
		}

		public CActionSetPositionDirection(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.SetPositionDirection(base.Axis, _Direction);
		}
	}
}
