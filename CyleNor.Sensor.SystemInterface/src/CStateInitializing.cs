/*
 * Base class for the initialization states, giving them shared handling for connection loss and
 * error cleanup. Connection loss and a cleanup-initialize both log a warning that names the
 * current state and then take the disconnect path. That path stops channel monitoring and enters
 * CStateDisconnectingCommandChannel with the disconnect action. A cleanup-stop instead goes back
 * to CStateInitialized. GetExternalState reports these states as Initializing.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal abstract class CStateInitializing : CStateSensor
	{
		#region StateHandler-methods
		public override void DeviceConnectionLost(StateMachineContext p_Context)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;

			implementation.Logger.Warn(string.Format("handling DeviceConnectionLost in state {0}", p_Context.GetStateMachineEngine().GetCurrentState()));

			_DoDisconnect(p_Context);
		}
		
		public override void CleanupInitialize(StateMachineContext p_Context, Exception p_ExceptionContext)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;

			// The causing exception is passed to the logger along with the name of the state where
			// cleanup happens.
			implementation.Logger.Warn(string.Format("handling CleanupInitialize in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()), p_ExceptionContext);

			_DoDisconnect(p_Context);
		}

		public override void CleanupStop(StateMachineContext p_Context, Exception p_ExceptionContext)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			
			implementation.Logger.Warn(string.Format("handling CleanupStop in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()), p_ExceptionContext);
			
			//Noway but returning to initial state.
			p_Context.ChangeState(CStateInitialized.Instance);
		}

		public override ESensorState GetExternalState()
		{
			//regardless from being disconnected or just connected
			//inGeoViewer this machine is INITIALIZING
			return ESensorState.Initializing;
		}

		#region Internals
		
		/// <summary>
		/// Shared by DeviceConnectionLost and CleanupInitialize, so both end in the same
		/// disconnecting state.
		/// </summary>
		private void _DoDisconnect(StateMachineContext p_Context)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			
			try
			{
				// Errors while stopping channel monitoring are logged and swallowed.
				implementation.StopChannelMonitoring();
			}
			catch (Exception e)
			{
				implementation.Logger.Error("error while shutting down subsystem services!", e);
			}
			finally
			{
				// Placed in finally, so the move to the disconnecting state happens even when
				// stopping channel monitoring fails.
				p_Context.ChangeState(CStateDisconnectingCommandChannel.Instance, p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
			}
		}
		#endregion
		
		#endregion
	}
}
