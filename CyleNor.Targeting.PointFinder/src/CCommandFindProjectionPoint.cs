/*
 * Forwards the stored context to the current state's FindProjectionPoint; the state does the work
 * and Execute itself always returns true.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Command to find projection point.
	/// </summary>
	internal class CCommandFindProjectionPoint : Command
	{
		#region [Construction]
		public CCommandFindProjectionPoint(StateMachineContext p_Context)
			:base(p_Context)
		{}
		#endregion
		
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder cStatePointFinder;
			
			// Any state other than CStatePointFinder makes this cast throw.
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.FindProjectionPoint(_Context);
			
			return true;
		}
		#endregion
	}
}
