/*
 * Defines the singleton state that finishes a set-image-mode request. Do waits on the action's
 * server sync object for up to the sensor's TCP timeout, translates the reply into a response and
 * hands it to the current command. On success the sensor's image mode is updated, and for live
 * image the UDP client is also started. The action is then released and the context returns to its
 * history state. Command-interface failures and all other exceptions, timeouts included, release
 * the action and leave as wrapped cleanup exceptions; the general path also aborts the command
 * interpreter.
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
    /// CStateSettingImageMode
    /// </summary>
    internal class CStateSettingImageMode : CStateProcessing
    {
        /// <summary>
        /// Instance returns null before Create runs and again after Delete.
        /// </summary>
        static CStateSettingImageMode _Instance = null;
        public static CStateSettingImageMode Instance
        {
            get
            {
                return CStateSettingImageMode._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateSettingImageMode();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Error handling and synchronization with calling command.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;
            CActionSetImageMode l_ActionSetImageMode = (CActionSetImageMode)p_Context.GetAction(CActionSetImageMode.ActionID);
            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetImageMode.GetServerSyncObj();
            CCommandSensor l_CommandSensor = (CCommandSensor)p_Context.GetCurrentCommandContext();
            try
            {
                // Only ActionsDone and Timeout are handled; any other interrupt reason leaves Do
                // without releasing the action or changing state.
                EInterruptReason l_EInterruptReason = p_Context.WaitOnActionDone(l_SyncObj, 
                    InterruptReasonMask.WakeMaskDefault, l_SensorImplementation.TcpTimeout);
                if (l_EInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                    // The response goes to the command before the error check, so failures reach
                    // the caller as well as successes.
                    l_CommandSensor.AssembleResult(l_Response);
                    if (l_Response.IsError == false)
                    {
                        l_SensorImplementation.UpdateImageMode(l_ActionSetImageMode.ImageMode);
                        // The UDP client is started only after a successful switch to live image;
                        // no other mode starts it here.
                        if (l_ActionSetImageMode.ImageMode == CyleNor.Sensor.HardwareInterface.EImageMode.LiveImageEnabled)
                        {
                            l_SensorImplementation.StartUdpClient();
                        }
                    }
                    else
                    {
                        // The format {1:0000} pads the error code to four digits, so error 42 is
                        // logged as @E0042.
                        l_SensorImplementation.Logger.Warn(String.Format("image mode {0} failed with error @E{1:0000}", l_ActionSetImageMode.ImageMode.ToString(), l_Response.ErrorCode));
                    }
                    l_ActionSetImageMode.Done();
                    p_Context.RestoreHistory();
                }
                else if (l_EInterruptReason == EInterruptReason.Timeout)
                {
                    l_SensorImplementation.Logger.Error(String.Format("image mode {0} timed out after {1}ms", l_ActionSetImageMode.ImageMode.ToString(), l_SensorImplementation.TcpTimeout));
                    // This throw is caught by one of the handlers below, so a timeout leaves Do
                    // wrapped in a cleanup exception rather than as ExceptionTimeout.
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
                l_SensorImplementation.Logger.Error("image mode failed", l_Exception);
                l_ActionSetImageMode.Done();
                l_SensorImplementation.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeImageMode, l_Exception);
            }
        }
    }
} /* NameSpace */
