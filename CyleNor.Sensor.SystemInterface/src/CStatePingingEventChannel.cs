/*
 * Handles the reply to a ping on the event channel, then chains into a PIN status query. Do waits
 * up to the TCP timeout. When the ping completes, it releases the ping action and sets up the
 * shared pin action as a status request. It then hands that action to the security state that gets
 * the pin status. The ping reply is not translated here, and nothing is added to the current
 * command's result.
 */
namespace CyleNor.Sensor.SystemInterface
{
	using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.GeoMath;
    using CyleNor.Core.Communication;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.HardwareInterface;
	using CyleNor.Sensor.EventInterface;
    
    
    
    internal class CStatePingingEventChannel : CStateConfiguring
    {
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStatePingingEventChannel _Instance;

		public static CStatePingingEventChannel Instance
		{
            get { return _Instance; }
		}
		
        public static void Create()
        {
            _Instance = new CStatePingingEventChannel();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
			CActionPingEventChannel action = (CActionPingEventChannel)impl.GetAction(CActionPingEventChannel.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			try
			{
				// Reasons other than ActionsDone or Timeout return without a state change.
				EInterruptReason reason = p_Context.WaitOnActionDone(responseSyncObj, InterruptReasonMask.WakeMaskDefault, impl.TcpTimeout);
				if (reason == EInterruptReason.ActionsDone)
				{
					// Finish Pinging. Now check which pins are in pin status lists for SWS Or EDM signalization
					action.Done();
					CActionPin actionPin = (CActionPin) p_Context.GetAction(CActionPin.ActionID);
					// Pin -1 together with EPinAction.Status makes the shared pin action a status
					// request, which is passed as the next state's parameter.
					actionPin.Pin = -1;
					actionPin.PinAction = EPinAction.Status;
					p_Context.ChangeState(CStateSecurityGettingPinStatus.Instance, actionPin);
				}
				else if (reason == EInterruptReason.Timeout)
				{
					impl.Logger.Error(string.Format("ping on event channel timed out after {0}ms", impl.TcpTimeout));
					// Thrown inside the try, so a catch block below releases the action and
					// rewraps it.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);	
				}
			}
			catch (CExceptionCommandInterface exc)
			{
				impl.Logger.Error("bad response from sensor upon ping on event channel", exc);
				action.Done();
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePing, exc);					
			}
			catch (Exception exc)
			{
				impl.Logger.Error("ping on event channel failed", exc);
				action.Done();
				// Here the event interpreter is aborted, not the command interpreter, matching the
				// channel the ping used.
				impl.EventInterpreter.Abort();
				throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePing, exc);					
			}
		}
	}

}
