/*
 * Forwards the stored context to the current state's FindPlumbingPoint, leaving all plumbing-point
 * work to that state.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Command to find plumbing point.
	/// </summary>
	internal class CCommandFindPlumbingPoint : Command
	{
		#region [Construction]
		public CCommandFindPlumbingPoint(StateMachineContext p_Context)
			:base(p_Context)
		{}
		#endregion
		
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder cStatePointFinder;
			
			// The cast throws InvalidCastException unless the current state is a
			// CStatePointFinder.
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.FindPlumbingPoint(_Context);
			
			return true;
		}
		#endregion
	}
}
