/*
 * Defines the singleton state that completes a set-laser-mode request. Do waits on the action's
 * server sync object for up to the sensor's TCP timeout, translates the reply and gives the
 * response to the current command. A successful response copies the requested laser mode into the
 * sensor interface's accessible data, while an error is only logged. Either way the action is
 * released and the context returns to its history state. Exceptions release the action and are
 * rethrown as cleanup exceptions tagged with the laser-mode ID.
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
    /// CStateSettingLaserMode
    /// </summary>
    internal class CStateSettingLaserMode : CStateProcessing
    {
        /// <summary>
        /// Instance returns null before Create runs and after Delete.
        /// </summary>
        static CStateSettingLaserMode _Instance = null;
        public static CStateSettingLaserMode Instance
        {
            get
            {
                return CStateSettingLaserMode._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateSettingLaserMode();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Process action setting laser mode.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;
            CSensorInterface l_SensorInterface = (CSensorInterface)l_SensorImplementation.GetInterface();

            CActionSetLaserMode l_ActionSetLaserMode = (CActionSetLaserMode)p_Context.GetAction(CActionSetLaserMode.ActionID);
            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetLaserMode.GetServerSyncObj();

            CCommandSensor l_CommandSensor = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                // Only ActionsDone and Timeout are handled; any other reason returns without
                // releasing the action or changing state.
                EInterruptReason l_EInterruptReason = p_Context.WaitOnActionDone(l_SyncObj, InterruptReasonMask.WakeMaskDefault, l_SensorImplementation.TcpTimeout);
                if (l_EInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                    // The result is assembled before the error check, so the command receives
                    // failures as well as successes.
                    l_CommandSensor.AssembleResult(l_Response);

                    if (l_Response.IsError == false)
                    {
                        l_SensorInterface.AccessibleSensorData.LaserMode = l_ActionSetLaserMode.LaserMode;
                    }
                    else
                    {
                        // LaserMode is formatted directly and the code is padded to four digits,
                        // so error 3 is logged as @E0003.
                        l_SensorImplementation.Logger.Warn(String.Format("laser mode {0} failed with error @E{1:0000}", l_ActionSetLaserMode.LaserMode, l_Response.ErrorCode));
                    }
                    l_ActionSetLaserMode.Done();
                    // Done runs before RestoreHistory, so the action is released before the
                    // context returns to its history state.
                    p_Context.RestoreHistory();
                }
                else if (l_EInterruptReason == EInterruptReason.Timeout)
                {
                    l_SensorImplementation.Logger.Error(String.Format("laser mode {0} timed out after {1}ms", l_ActionSetLaserMode.LaserMode, l_SensorImplementation.TcpTimeout));
                    // This throw is caught by one of the handlers below, so the timeout leaves Do
                    // wrapped in a cleanup exception.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface l_EInterface)
            {
                l_ActionSetLaserMode.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeLaserMode, l_EInterface);
            }
            catch (Exception l_Exception)
            {
                l_SensorImplementation.Logger.Error(String.Format("laser mode {0} failed", l_ActionSetLaserMode.LaserMode), l_Exception);
                l_ActionSetLaserMode.Done();
                l_SensorImplementation.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeLaserMode, l_Exception);
            }
        }
    }
} /* NameSpace */
