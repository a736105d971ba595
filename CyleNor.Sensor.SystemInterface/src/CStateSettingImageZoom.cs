/*
 * Defines the singleton state that completes a set-image-zoom request in the same way as the
 * image-mode state. Do waits on the action's server sync object for up to the TCP timeout,
 * translates the reply and passes the response to the current command. On success it stores the
 * requested zoom in the sensor interface's accessible data. The action is then released and
 * history is restored through the sensor implementation, which is the same object as the context.
 * Failures release the action and are rethrown as cleanup exceptions tagged with the image-zoom
 * ID.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// CStateSettingImageZoom
    /// </summary>
    internal class CStateSettingImageZoom : CStateProcessing
    {
        /// <summary>
        /// Instance returns null before Create runs and after Delete.
        /// </summary>
        static CStateSettingImageZoom _Instance = null;
        public static CStateSettingImageZoom Instance
        {
            get
            {
                return CStateSettingImageZoom._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateSettingImageZoom();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Process action setting image zoom.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;
            CActionSetImageZoom l_ActionSetImageZoom = (CActionSetImageZoom)p_Context.GetAction(CActionSetImageZoom.ActionID);
            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetImageZoom.GetServerSyncObj();
            CCommandSensor l_CommandSensor = (CCommandSensor)p_Context.GetCurrentCommandContext();
            try
            {
                EInterruptReason l_EInterruptReason = p_Context.WaitOnActionDone(l_SyncObj, InterruptReasonMask.WakeMaskDefault, l_SensorImplementation.TcpTimeout);
                if (l_EInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                    l_CommandSensor.AssembleResult(l_Response);
                    if (l_Response.IsError == false)
                    {
                        // The stored zoom changes only on a successful response, so a rejected
                        // request keeps the previous value.
                        CSensorInterface l_SensorInterface = (CSensorInterface)l_SensorImplementation.GetInterface();
                        l_SensorInterface.AccessibleSensorData.ImageZoom = l_ActionSetImageZoom.ImageZoom;
                    }
                    else
                    {
                        // Unlike the other setting states, the code is not padded here, so error 7
                        // is logged as @E7.
                        l_SensorImplementation.Logger.Warn(String.Format("image zoom {0} failed with error @E{1}", l_ActionSetImageZoom.ImageZoom.ToString(), l_Response.ErrorCode));
                    }
                    l_ActionSetImageZoom.Done();
                    // This is called on the sensor implementation rather than on p_Context, but
                    // both refer to the same object through the cast above.
                    l_SensorImplementation.RestoreHistory();
                }
                else if (l_EInterruptReason == EInterruptReason.Timeout)
                {
                    l_SensorImplementation.Logger.Error(String.Format("image zoom {0} timed out after {1}ms", l_ActionSetImageZoom.ImageZoom.ToString(), l_SensorImplementation.TcpTimeout));
                    // This throw is caught by a handler below, so the timeout leaves Do wrapped in
                    // a cleanup exception.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface l_EInterface)
            {
                l_ActionSetImageZoom.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeImageZoom, l_EInterface);
            }
            catch (Exception l_Exception)
            {
                l_SensorImplementation.Logger.Error("image zoom failed", l_Exception);
                l_ActionSetImageZoom.Done();
                // Only this general path aborts the interpreter; command-interface failures skip
                // the abort.
                l_SensorImplementation.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeImageZoom, l_Exception);
            }
        }
    }
} /* NameSpace */
