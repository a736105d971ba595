/*
 * Action with ID 14 that passes the inherited Axis and the stored integer velocity to the command
 * interpreter's SetPositionVelocity call.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CActionSetPositionVelocity : CActionPosition
	{
		public const uint ActionID = 14u;

		/// <summary>
		/// Sent unchanged, with no range check here; left unset it is zero.
		/// </summary>
		private int _Velocity;

		public int Velocity
		{
			get
			{
				return _Velocity;
			}
			set
			{
				_Velocity = value;
			}
		}

		public CActionSetPositionVelocity(StateMachineContext p_Context)
			: base(ActionID, p_Context)
		{
		}

		protected override SyncObject ExecuteAction()
		{
			CSensorImplementation cSensorImplementation = (CSensorImplementation)_Context;
			return cSensorImplementation.CommandInterpreter.SetPositionVelocity(base.Axis, _Velocity);
		}
	}
}
