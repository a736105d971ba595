/*
 * Passes the stored context to the current state's StopFind; the cast throws if the state is not a
 * CStatePointFinder.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.PointFinder
{
	internal class CCommandStop : Command
	{
		public CCommandStop(StateMachineContext p_Context)
			:base(p_Context)
		{}
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder cStatePointFinder;
			
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.StopFind(_Context);
			
			return true;
		}
		#endregion
	}
}
