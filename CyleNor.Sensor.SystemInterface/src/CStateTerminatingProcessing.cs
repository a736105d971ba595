/*
 * Defines the singleton state that waits for the image-mode action issued during termination and
 * then moves on to disconnecting the command channel. Do waits on the action's server sync object
 * for up to the TCP timeout and translates the reply; it reads no command context and assembles no
 * result. A success records the image mode as LiveImageDisabled in the sensor, and an error is
 * only logged. Either way the action is released before the state change. Exceptions follow the
 * same cleanup wrapping as in the other setting states.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Tools;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// CStateTerminatingProcessing
    /// </summary>
    internal class CStateTerminatingProcessing : CStateProcessing
    {
        /// <summary>
        /// Instance returns null before Create runs and after Delete.
        /// </summary>
        static CStateTerminatingProcessing _Instance = null;
        public static CStateTerminatingProcessing Instance
        {
            get
            {
                return CStateTerminatingProcessing._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateTerminatingProcessing();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Process action setting image mode to BLANK.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;
            CActionSetImageMode l_ActionSetImageMode = (CActionSetImageMode)p_Context.GetAction(CActionSetImageMode.ActionID);
            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetImageMode.GetServerSyncObj();
            try
            {
                // Only ActionsDone and Timeout are handled; any other reason returns with the
                // action unreleased.
                EInterruptReason l_EInterruptReason = p_Context.WaitOnActionDone(l_SyncObj, 
                    InterruptReasonMask.WakeMaskDefault, l_SensorImplementation.TcpTimeout);
                if (l_EInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                    if (l_Response.IsError == false)
                    {
                        // This records LiveImageDisabled as a fixed value rather than the action's
                        // own ImageMode.
                        l_SensorImplementation.UpdateImageMode(CyleNor.Sensor.HardwareInterface.EImageMode.LiveImageDisabled);
                    }
                    else
                    {
                        l_SensorImplementation.Logger.Warn(String.Format("image mode {0} failed with error @E{1:0000}", l_ActionSetImageMode.ImageMode.ToString(), l_Response.ErrorCode));
                    }
                    l_ActionSetImageMode.Done();
                    // An error response still proceeds to disconnecting, and the disconnect action
                    // is passed to the next state.
                    p_Context.ChangeState(CStateDisconnectingCommandChannel.Instance, p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
                }
                else if (l_EInterruptReason == EInterruptReason.Timeout)
                {
                    l_SensorImplementation.Logger.Error(String.Format("image mode {0} timed out after {1}ms", l_ActionSetImageMode.ImageMode.ToString(), l_SensorImplementation.TcpTimeout));
                    // This throw is caught by a handler below, so the timeout leaves Do wrapped in
                    // a cleanup exception.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface l_EInterface)
            {
                l_ActionSetImageMode.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeImageMode, l_EInterface);
            }
            catch (Exception l_Exception)
            {
                l_SensorImplementation.Logger.Error(String.Format("image mode {0} failed", l_ActionSetImageMode.ImageMode.ToString()), l_Exception);
                l_ActionSetImageMode.Done();
                // Only this general path aborts the interpreter before rethrowing.
                l_SensorImplementation.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeImageMode, l_Exception);
            }
        }
    }
} /* NameSpace */
