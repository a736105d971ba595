/*
 * Completes a position stop command in position-continuous mode. Do waits on the stop action's
 * sync object, for no longer than the sensor's TCP timeout. It then translates the reply into the
 * current command's result, marks the axis as stopping and releases the action. Success leads to
 * the moving state and an error reply leads to ready. A timeout or any exception releases the
 * action and is rethrown as a cleanup exception whose type depends on whether the fault came from
 * the command interface.
 */
#region Dependencies
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
#endregion

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// state of position continuous when stopping
    /// </summary>
    internal class CStatePCStopping : CStatePCPositionContinuous
    {
        #region Class Attributes

        #region instance
        /// <summary>
        /// Null until Create and after Delete; other states reach it through Instance when changing
        /// state.
        /// </summary>
        private static CStatePCStopping _Instance;

        public static CStatePCStopping Instance
        {
            get { return CStatePCStopping._Instance; }
        }
        #endregion
        #endregion

        #region Class Methods

        public static void Create()
        {
            _Instance = new CStatePCStopping();
        }

        public static void Delete()
        {
            _Instance = null;
        }
        #endregion

        #region State Methods
        #region do

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionPositionStop action = (CActionPositionStop)sensor.GetAction(CActionPositionStop.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command_sensor = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                // Any reason other than ActionsDone or Timeout leaves Do with no state change and
                // the action still held.
                EInterruptReason interrupt_reason = p_Context.WaitOnActionDone(sync_obj, InterruptReasonMask.WakeMaskDefault, sensor.TcpTimeout);
                if (interrupt_reason == EInterruptReason.ActionsDone) // action done
                {
                    CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                    command_sensor.AssembleResult(response);
                    // The axis is marked as stopping whatever the reply says, before success or
                    // error is checked.
                    sensor.UpdateAxisState(action.Axis, EAxisState.Stopping);
                    action.Done();

                    if (!response.IsError) // success
                    {
                        // ok: goto state moving
                        p_Context.ChangeState(CStatePCMoving.Instance);
                    }
                    else // error
                    {
                        sensor.Logger.Warn(string.Format("position stop {0} failed with error @E{1:0000}", action.Axis, response.ErrorCode));
                        p_Context.ChangeState(CStateReady.Instance);
                    }
                }
                else if (interrupt_reason == EInterruptReason.Timeout) // timed out
                {
                    sensor.Logger.Warn(string.Format("position stop {0} timed out after {1}ms", action.Axis, sensor.TcpTimeout));
                    // Thrown inside the try, so one of the catch blocks below releases the action
                    // and wraps this exception.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface p)
            {
                // A command-interface fault releases the action but leaves the command interpreter
                // running, and is wrapped as a cleanup-stop exception.
                action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePositionStop, p);
            }
            catch (Exception p)
            {
                sensor.Logger.Error("position stop failed", p);
                action.Done();
                // Any other fault also aborts the command interpreter before the
                // cleanup-initialize exception is thrown.
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePositionStop, p);
            }

        }
		#endregion
		#endregion
	}
}
