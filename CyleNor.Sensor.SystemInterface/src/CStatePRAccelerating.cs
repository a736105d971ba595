/*
 * Completes a relative positioning command that carries a horizontal and a vertical angle. Do
 * waits up to the sensor's TCP timeout for the action's reply, translates it into the current
 * command's result and releases the action. An accepted reply marks both axes as moving and
 * switches to the moving state. A rejected reply logs the target angles, signals completion of the
 * command and returns to ready. Timeouts and exceptions end in a logged cleanup exception, raised
 * after the action is released.
 */
#region Dependencies
using System;
using System.Linq;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
#endregion

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// state of position relative when accelerating
    /// </summary>
    internal class CStatePRAccelerating : CStatePositioning
    {
        #region Class Attributes
        /// <summary>
        /// Shared instance; null until Create runs and again after Delete.
        /// </summary>
        private static CStatePRAccelerating _Instance;

        public static CStatePRAccelerating Instance
        {
            get { return CStatePRAccelerating._Instance; }
        }
        #endregion

        #region Class Methods

        public static void Create()
        {
            _Instance = new CStatePRAccelerating();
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
            CActionPositionRelative action = (CActionPositionRelative)sensor.GetAction(CActionPositionRelative.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                // Reasons other than ActionsDone or Timeout leave Do without a state change and
                // with the action held.
                EInterruptReason interrupt_reason = p_Context.WaitOnActionDone(sync_obj, InterruptReasonMask.WakeMaskDefault, sensor.TcpTimeout);
                if (interrupt_reason == EInterruptReason.ActionsDone) // action done
                {
                    CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                    command.AssembleResult(response);
                    // Released before the outcome is checked, so both branches below start from a
                    // finished action.
                    action.Done();
                    if (!response.IsError) // success
                    {
                        // Both axes are marked at once, matching the two angles the command
                        // carries.
                        sensor.UpdateAxisState(EPositionAxis.Both, EAxisState.Moving);
                        p_Context.ChangeState(CStateMoving.Instance);
                    }
                    else // error
                    {
                        // The {0:e} format writes angles in exponential notation, for example 1.5
                        // as 1.500000e+000; the code pads to four digits, such as @E0012.
                        sensor.Logger.Warn(string.Format("position relative to Hz={0:e}, V={1:e} failed with error @E{2:0000}", action.HzAngle, action.VAngle, response.ErrorCode));
                        // Completion is signalled here only on the error path; the success path
                        // passes the command on to the moving state instead.
                        command.SignalCompletion();
                        p_Context.ChangeState(CStateReady.Instance);
                    }
                }
                else if (interrupt_reason == EInterruptReason.Timeout) // timed out
                {
                    sensor.Logger.Error(string.Format("position relative timed out after {0}ms", sensor.TcpTimeout));
                    // Thrown inside the try, so a catch block below releases the action and
                    // rewraps it.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface p)
            {
                sensor.Logger.Error("bad response from sensor", p);
                action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePositionRelative, p);
            }
            catch (Exception p)
            {
                sensor.Logger.Error(string.Format("position relative to Hz={0:e}, V={1:e} failed", action.HzAngle, action.VAngle), p);
                action.Done();
                // The general fault path also aborts the command interpreter; the
                // command-interface path does not.
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePositionRelative, p);
            }
        }
        #endregion
        #endregion
    }
}
