/*
 * Finishes a position-stop request. The shared state instance blocks until the stop action's reply
 * arrives or the TCP timeout passes, then writes the translated reply into the current command and
 * marks the axis as stopping. On success it moves to the moving state; on a device error it moves
 * to the ready state. Exceptions raised inside the wait-and-handle block release the action before
 * they are rethrown as cleanup exceptions.
 */
namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Sensor.CommandInterface;
    using CyleNor.Sensor.EventInterface;
    using CyleNor.Sensor.HardwareInterface;
    
    
    
    internal class CStateStopping : CStatePositioning
    {
        /// <summary>
        /// Stays null until Create runs and again after Delete, so Instance must be read only
        /// between those calls.
        /// </summary>
        private static CStateStopping _Instance;

		public static CStateStopping Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStateStopping();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
        	CSensorImplementation impl = (CSensorImplementation) p_Context;
			CActionPositionStop action = (CActionPositionStop)impl.GetAction(CActionPositionStop.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
       	    	
			try
			{
       	    	// Blocks for at most TcpTimeout; any reason other than ActionsDone or Timeout
       	    	// returns with no state change.
       	    	EInterruptReason reason = p_Context.WaitOnActionDone(responseSyncObj, InterruptReasonMask.WakeMaskDefault, impl.TcpTimeout);
				if (reason == EInterruptReason.ActionsDone)
				{
					CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
					command.AssembleResult(response);
					impl.UpdateAxisState(action.Axis, EAxisState.Stopping);
					action.Done();
					if (!response.IsError)
					{
						p_Context.ChangeState(CStateMoving.Instance);
					}
					else
					{
						impl.Logger.Warn(string.Format("position stop {0} failed with error @E{1:0000}", action.Axis.ToString(), response.ErrorCode));
						p_Context.ChangeState(CStateReady.Instance);
					}
				}
				else if (reason == EInterruptReason.Timeout)
				{
					impl.Logger.Warn(string.Format("position stop {0} timed out after {1}ms", action.Axis.ToString(), impl.TcpTimeout));
					// This is thrown inside the try, so it also passes through one of the catch
					// clauses below and is rewrapped.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);	
				}
			}
			catch (CExceptionCommandInterface exc)
			{
				action.Done();
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePositionStop, exc);					
			}
			catch (Exception exc)
			{
				impl.Logger.Error("position stop failed", exc);
				action.Done();
				// Other failures also abort the command interpreter before being wrapped.
				impl.CommandInterpreter.Abort();
				throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePositionStop, exc);					
			}
       	}
    }
    
}
