/*
 * Shared base for the positioning actions, holding the axis to act on and the angle type;
 * subclasses read both through base properties when they execute.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal abstract class CActionPosition : Action
	{
		private EPositionAxis _Axis;

		private EPositionAngle _AngleType;

		public EPositionAxis Axis
		{
			get
			{
				return _Axis;
			}
			set
			{
				_Axis = value;
			}
		}

		public EPositionAngle AngleType
		{
			get
			{
				return _AngleType;
			}
			set
			{
				_AngleType = value;
			}
		}

		protected CActionPosition(uint p_ActionID, StateMachineContext p_Context)
			: base(p_ActionID, p_Context)
		{
			// Angles default to the corrected type, so callers wanting another type must set
			// AngleType before the action runs.
			_AngleType = EPositionAngle.Corrected;
		}
	}
}
