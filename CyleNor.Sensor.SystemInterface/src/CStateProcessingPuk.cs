/*
 * Completes a PUK command, then queries the PIN status. Do waits up to the TCP timeout for the PUK
 * action's reply, translates it, logs any error code, adds the reply to the current command's
 * result and releases the PUK action. It then fetches the separate pin action, resets it to pin -1
 * with the status action and passes it to the pin-status state, the same follow-up the PIN state
 * uses. Timeouts and exceptions release the PUK action and are rethrown as cleanup exceptions.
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
    /// state when processing "puk"
    /// </summary>
    internal class CStateProcessingPuk : CStateProcessing
    {
        #region Class Attributes
        /// <summary>
        /// Shared instance; null until Create and after Delete.
        /// </summary>
        private static CStateProcessingPuk _Instance;

        public static CStateProcessingPuk Instance
        {
            get { return CStateProcessingPuk._Instance; }
        }
		#endregion

		#region Class Methods

		public static void Create()
        {
            _Instance = new CStateProcessingPuk();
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
            CActionPuk action = (CActionPuk)p_Context.GetAction(CActionPuk.ActionID);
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
                        // PukAction is cast to char, so it is logged as a character; the code is
                        // padded to four digits, for example 123 as @E0123.
                        sensor.Logger.Warn(string.Format("\"puk {0} {1}\" failed with error @E{2:0000}", (char)action.PukAction, action.Puk, response.ErrorCode));
                    }
                    command.AssembleResult(response);
                    action.Done();

                    // check status
                    CActionPin pin_action = (CActionPin)p_Context.GetAction(CActionPin.ActionID);
                    // The pin action's previous values are overwritten, so the status request
                    // carries no earlier PIN.
                    pin_action.Pin = -1;
                    pin_action.PinAction = EPinAction.Status;
                    p_Context.ChangeState(CStateProcessingPinStatus.Instance, pin_action);
                }
                else if (interrupt_reason == EInterruptReason.Timeout) // timed out
                {
                    sensor.Logger.Error(string.Format("\"puk {0} {1}\" timed out after {2}ms", (char)action.PukAction, action.Puk, sensor.TcpTimeout));
                    // Thrown inside the try, so a catch block below releases the PUK action and
                    // rewraps it.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface p)
            {
                sensor.Logger.Error("\"puk\" failed due to bad reply", p);
                action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePuk, p);
            }
            catch (Exception p)
            {
                sensor.Logger.Error("\"puk\" failed", p);
                action.Done();
                // Only the general fault path aborts the command interpreter.
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePuk, p);
            }
        }
		#endregion
		#endregion
	}
}
