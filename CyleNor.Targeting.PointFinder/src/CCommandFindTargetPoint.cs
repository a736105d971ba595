/*
 * Carries the options for a target-point search and, on execution, passes them with the context to
 * the current state's FindTargetPoint.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Command to find target point.
	/// </summary>
	internal class CCommandFindTargetPoint : Command
	{
		#region [Fields]
		private bool			_RetainActualHz;
		/// <summary>
		/// Optional second point; the two-argument constructor leaves it null.
		/// </summary>
		private CSensorPoint	_SecondPoint;
		#endregion
		
		#region [Construction]
		/// <summary>
		/// Shorthand for the full constructor with no second point.
		/// </summary>
		public CCommandFindTargetPoint(StateMachineContext p_Context, bool p_RetainActualHz)
			:this(p_Context, null, p_RetainActualHz)
		{}
		
		public CCommandFindTargetPoint(StateMachineContext p_Context, CSensorPoint p_SecondPoint, bool p_RetainActualHz)
			:base(p_Context)
		{
			_SecondPoint	= p_SecondPoint;
			_RetainActualHz = p_RetainActualHz;			
		}
		#endregion
		
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder	cStatePointFinder;
			
			// Throws InvalidCastException unless the current state is a CStatePointFinder.
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.FindTargetPoint(_Context, _SecondPoint, _RetainActualHz);
			
			return true;
		}
		#endregion
	}
}
