/*
 * Forwards the stored context to the current state's FindTargetPointToLine; unlike the plain
 * target search, this command carries no extra options.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.PointFinder
{
	/// <summary>
	/// Command to find target point to line.
	/// </summary>
	internal class CCommandFindTargetPointToLine : Command
	{
		#region [Construction]
		public CCommandFindTargetPointToLine(StateMachineContext p_Context)
			:base(p_Context)
		{
			
		}
		#endregion
		
		#region [Command implementation]
		public override bool Execute(SubsystemState p_CurrentState)
		{
			CStatePointFinder	cStatePointFinder;
			
			// Throws InvalidCastException unless the current state is a CStatePointFinder.
			cStatePointFinder = (CStatePointFinder)p_CurrentState;
			cStatePointFinder.FindTargetPointToLine(_Context);
			
			return true;
		}
		#endregion
	}
}
