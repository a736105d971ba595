/*
 * Passes the stored context to the current state's SkipPoint, so skipping is decided by that
 * state; Execute always returns true.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Command to skip point.
	/// </summary>
	internal class CCommandSkip : Command
	{
		#region [Construction]
		public CCommandSkip(StateMachineContext p_Context)
			:base(p_Context)
		{}
		#endregion
		
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder cStatePointFinder;
			
			// Other state types make this cast throw.
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.SkipPoint(_Context);
			
			return true;
		}
		#endregion
	}
}
