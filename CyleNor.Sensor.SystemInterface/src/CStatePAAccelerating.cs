/*
 * State that waits for the sensor's reply to a position absolute command and decides how the move
 * proceeds. A clean reply marks both axes moving. A vertical out-of-range error on a move that
 * includes Hz lets the horizontal axis move alone. Any other error completes the command and
 * restores the previous state. Timeouts and failures release the action and escalate as cleanup
 * exceptions.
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
    
    
    
    internal class CStatePAAccelerating : CStatePositioning
    {
        private static CStatePAAccelerating _Instance;

		public static CStatePAAccelerating Instance
		{
            get { return _Instance; }
		}

        public static void Create()
        {
            _Instance = new CStatePAAccelerating();
        }
        
        public static void Delete()
        {
            _Instance = null;
        }
        
        public override void Do(StateMachineContext p_Context, System.Object[] p_Parameters)
        {
			CSensorImplementation impl = (CSensorImplementation)p_Context;
			CActionPositionAbsolute action = (CActionPositionAbsolute)impl.GetAction(CActionPositionAbsolute.ActionID);
			SyncObject<CMessage> responseSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			CCommandSensor command = (CCommandSensor) p_Context.GetCurrentCommandContext();
			
			try
			{
				EInterruptReason reason = p_Context.WaitOnActionDone(responseSyncObj, InterruptReasonMask.WakeMaskDefault, impl.TcpTimeout);
				if (reason == EInterruptReason.ActionsDone)
				{
					CResponse response = impl.CommandInterpreter.Translate(responseSyncObj);
					command.AssembleResult(response);
					// Released before branching, so none of the branches below has to release it.
					action.Done();
					if (!response.IsError)
					{
						// Both axes are marked moving, so CStateMoving then stays active until a
						// stopped event has cleared each of them.
						impl.UpdateAxisState(EPositionAxis.Both, EAxisState.Moving); // NOTE: exclude horizontal only move								
						p_Context.ChangeState(CStateMoving.Instance);
						
					}
					else if (response.ErrorCode == ESensorError.VOutOfRange &&  IsHzMoving(command))
					{
						// The out-of-range code is kept as the last error while Hz moves. For
						// example, an HzV command whose V target is rejected still moves Hz and
						// enters CStateMoving.
						impl.SaveLastError(response.ErrorCode);	
						impl.UpdateAxisState(EPositionAxis.Horizontal, EAxisState.Moving);
						p_Context.ChangeState(CStateMoving.Instance); // only Hz was set to new position and is now moving
					}
					else
					{
						impl.Logger.Warn(string.Format("position absolute to Hz={0:e}, V={1:e} failed with error @E{2:0000}", action.HzAngle, action.VAngle, response.ErrorCode));
						// No move started, so the command is completed here and the machine goes
						// back to the state it left.
						command.SignalCompletion();
						p_Context.RestoreHistory();
					}
				}
				else if (reason == EInterruptReason.Timeout)
				{
					impl.Logger.Error(string.Format("position absolute timed out after {0}ms", impl.TcpTimeout));
					// Thrown inside the try, so one of the catch clauses below wraps it.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);	
				}
			}
			catch (CExceptionCommandInterface exc)
			{
				impl.Logger.Error("bad response from sensor", exc);
				action.Done();
				throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePositionAbsolute, exc);					
			}
			catch (Exception exc)
			{
				impl.Logger.Error(string.Format("position absolute to Hz={0:e}, V={1:e} failed", action.HzAngle, action.VAngle), exc);
				action.Done();
				impl.CommandInterpreter.Abort();
				throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePositionAbsolute, exc);			
			}
        }
        
        /// <summary>
        /// True for an HzV command, or for a PositionAbsolute command on both axes. A
        /// PositionAbsolute limited to one axis gives false, so its out-of-range error takes the
        /// failure branch.
        /// </summary>
        private bool IsHzMoving(CCommandSensor p_Command)
        {
        	CCommandPositionAbsolute cmdAbs = p_Command as CCommandPositionAbsolute;
        	return (p_Command is CCommandPositionAbsoluteHzV || (cmdAbs != null && cmdAbs.Axis == EPositionAxis.Both));
        }
    }
}
