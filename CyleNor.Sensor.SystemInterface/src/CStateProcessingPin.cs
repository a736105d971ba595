/*
 * Completes a PIN command, then asks for the PIN status. Do waits up to the TCP timeout,
 * translates the reply, logs any error code, adds the reply to the current command's result and
 * releases the action. The same pin action object is then reset to pin -1 with the status action
 * and passed to the pin-status state, so the pin value it held is overwritten. Timeouts and
 * exceptions release the action and are rethrown as cleanup exceptions.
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
    /// state when processing "pin"
    /// </summary>
    internal class CStateProcessingPin : CStateProcessing
    {
        #region Class Attributes
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStateProcessingPin _Instance;
        public static CStateProcessingPin Instance
        {
            get { return CStateProcessingPin._Instance; }
        }
		#endregion
		#region Class Methods

		public static void Create()
        {
            _Instance = new CStateProcessingPin();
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
            CActionPin action = (CActionPin)p_Context.GetAction(CActionPin.ActionID);
            SyncObject<CMessage> sync_obj = (SyncObject<CMessage>)action.GetServerSyncObj();
            CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                // Reasons other than ActionsDone or Timeout return without a state change and with
                // the action held.
                EInterruptReason interrupt_reason = p_Context.WaitOnActionDone(sync_obj, InterruptReasonMask.WakeMaskDefault, sensor.TcpTimeout);
                if (interrupt_reason == EInterruptReason.ActionsDone) // action done
                {
                    CResponse response = sensor.CommandInterpreter.Translate(sync_obj);
                    if (response.IsError)
                    {
                        // PinAction is cast to char, so the action is logged as a character rather
                        // than as its enum name; the code is padded to four digits, for example 12
                        // as @E0012.
                        sensor.Logger.Warn(string.Format("\"pin {0} {1}\" failed with error @E{2:0000}", (char)action.PinAction, action.Pin, response.ErrorCode));
                    }
                    command.AssembleResult(response);
                    // Released before its fields are reset and the same object is reused as the
                    // status request.
                    action.Done();

                    // check status
                    action.Pin = -1;
                    action.PinAction = EPinAction.Status;
                    p_Context.ChangeState(CStateProcessingPinStatus.Instance, action);
                }
                else if (interrupt_reason == EInterruptReason.Timeout) // timed out
                {
                    sensor.Logger.Error(string.Format("\"pin {0} {1}\" timed out after {2}ms", (char)action.PinAction, action.Pin, sensor.TcpTimeout));
                    // Thrown inside the try, so a catch block below releases the action and
                    // rewraps it.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface p)
            {
                sensor.Logger.Error("\"pin\" failed due to bad reply", p);
                action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePin, p);
            }
            catch (Exception p)
            {
                sensor.Logger.Error("\"pin\" failed", p);
                action.Done();
                // Only the general fault path aborts the command interpreter.
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePin, p);
            }
        }
		#endregion
		#endregion
	}
}
