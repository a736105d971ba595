/*
 * Finishes a ping: it waits up to the sensor's TCP timeout for the ping action's reply, puts the
 * translated reply into the current command's result, releases the action and returns to ready. An
 * error reply is not checked or logged here; it only reaches the command result. A timeout or
 * exception releases the action and is rethrown as a cleanup exception.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.GeoMath;
    using CyleNor.Core.Tools;
    using CyleNor.Core.Communication;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.HardwareInterface;
	using CyleNor.Core.ExceptionManagement;
    
    
    
    internal class CStatePinging : CStateProcessing
    {
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStatePinging _Instance;

		public static CStatePinging Instance
		{
            get { return _Instance; }
		}
		
        public static void Create()
        {
            _Instance = new CStatePinging();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
			CActionPing action = (CActionPing)impl.GetAction(CActionPing.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			try
			{
				// Other reasons leave Do with no state change and the action still held.
				EInterruptReason reason = p_Context.WaitOnActionDone(responseSyncObj, InterruptReasonMask.WakeMaskDefault, impl.TcpTimeout);
				if (reason == EInterruptReason.ActionsDone)
				{
					CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
					command.AssembleResult(response);
					action.Done();
					p_Context.ChangeState(CStateReady.Instance);
				}
				else if (reason == EInterruptReason.Timeout)
				{
					impl.Logger.Error(string.Format("ping timed out after {0}ms", impl.TcpTimeout));
					// Thrown inside the try, so one of the catch blocks releases the action and
					// wraps it.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);	
				}
			}
			catch (CExceptionCommandInterface exc)
			{
				impl.Logger.Error("bad response from sensor upon ping", exc);
				action.Done();
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePing, exc);					
			}
			catch (Exception exc)
			{
				impl.Logger.Error("ping failed", exc);
				action.Done();
				// Only the general fault path aborts the command interpreter before rethrowing.
				impl.CommandInterpreter.Abort();
				throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePing, exc);					
			}
		}
	}

}
