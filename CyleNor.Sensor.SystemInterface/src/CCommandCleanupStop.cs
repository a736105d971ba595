/*
 * Passes a stored exception to the current state's CleanupStop and always returns true; it works
 * with any SubsystemState, since it needs no sensor-specific cast.
 */
using System;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandCleanupStop : CCommandSensor
	{
		private readonly Exception _ExceptionContext;

		public CCommandCleanupStop(StateMachineContext p_Context,
			Exception p_ExceptionContext)
			: base(p_Context)
		{
			_ExceptionContext = p_ExceptionContext;
		}

		public override bool Execute(SubsystemState p_CurrentState)
		{
			p_CurrentState.CleanupStop(_Context, _ExceptionContext);
			return true;
		}
	}
}
