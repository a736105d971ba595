/*
 * Defines the singleton state that completes a set-level-mode request and picks the next state
 * from the requested mode. Do waits on the action's server sync object for up to the TCP timeout,
 * translates the reply and releases the action before branching. On success the sensor's level
 * mode is updated. Disabled and Resume then report the result and go to Ready, Calibrate goes to
 * the level-sensor calibrating state, and every other mode goes to the level-status state. An
 * error response is logged, reported to the command and returns to Ready; exceptions are rethrown
 * as cleanup exceptions.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// CStateSettingLevelMode
    /// </summary>
    internal class CStateSettingLevelMode : CStateProcessing
    {
        /// <summary>
        /// Instance returns null before Create runs and after Delete.
        /// </summary>
        static CStateSettingLevelMode _Instance = null;
        public static CStateSettingLevelMode Instance
        {
            get
            {
                return CStateSettingLevelMode._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateSettingLevelMode();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Process action setting level mode.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CSensorImplementation l_SensorImplementation = (CSensorImplementation)p_Context;

            CActionSetLevelMode l_ActionSetLevelMode = (CActionSetLevelMode)p_Context.GetAction(CActionSetLevelMode.ActionID);
            SyncObject<CMessage> l_SyncObj = (SyncObject<CMessage>)l_ActionSetLevelMode.GetServerSyncObj();

            CCommandSensor l_CommandSensor = (CCommandSensor)p_Context.GetCurrentCommandContext();

            try
            {
                // Only ActionsDone and Timeout are handled; any other reason returns with the
                // action unreleased and the state unchanged.
                EInterruptReason l_EInterruptReason = p_Context.WaitOnActionDone(l_SyncObj, 
                    InterruptReasonMask.WakeMaskDefault, l_SensorImplementation.TcpTimeout);
                if (l_EInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse l_Response = l_SensorImplementation.CommandInterpreter.Translate(l_SyncObj);
                    // The action is released right after translation and before any state change,
                    // whereas the image and laser states release it only after assembling the
                    // result.
                    l_ActionSetLevelMode.Done();
                    if (l_Response.IsError == false)
                    {
                        l_SensorImplementation.UpdateLevelMode(l_ActionSetLevelMode.LevelMode);
                        if (l_ActionSetLevelMode.LevelMode == CyleNor.Sensor.HardwareInterface.ELevelMode.Disabled ||
                            l_ActionSetLevelMode.LevelMode == CyleNor.Sensor.HardwareInterface.ELevelMode.Resume)
                        {
                            l_CommandSensor.AssembleResult(l_Response);
                            // These two modes finish the command here; the Calibrate and other
                            // branches change state without assembling a result in this method.
                            p_Context.ChangeState(CStateReady.Instance);
                        }
                        else if(l_ActionSetLevelMode.LevelMode == CyleNor.Sensor.HardwareInterface.ELevelMode.Calibrate)
                        {
                            p_Context.ChangeState(CStateCalibratingLevelSensor.Instance);
                        }
                        else
                        {
                            p_Context.ChangeState(CStateGettingLevelStatus.Instance);
                        }
                    }
                    else
                    {
                        l_SensorImplementation.Logger.Warn(String.Format("level mode {0} failed with error @E{1:0000}", l_ActionSetLevelMode.LevelMode.ToString(), l_Response.ErrorCode));
                        l_CommandSensor.AssembleResult(l_Response);
                        // The error path goes straight to Ready whatever mode was requested, and
                        // the sensor's level mode is left as it was.
                        l_SensorImplementation.ChangeState(CStateReady.Instance);
                    }
                }
                else if (l_EInterruptReason == EInterruptReason.Timeout)
                {
                    l_SensorImplementation.Logger.Error(String.Format("level mode {0} timed out after {1}ms", l_ActionSetLevelMode.LevelMode.ToString(), l_SensorImplementation.TcpTimeout));
                    // This throw is caught by a handler below, so the timeout leaves Do wrapped in
                    // a cleanup exception.
                    throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface l_EInterface)
            {
                l_ActionSetLevelMode.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeLevelMode, l_EInterface);
            }
            catch (Exception l_Exception)
            {
                l_SensorImplementation.Logger.Error(String.Format("level mode {0} failed", l_ActionSetLevelMode.LevelMode.ToString()), l_Exception);
                l_ActionSetLevelMode.Done();
                l_SensorImplementation.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeLevelMode, l_Exception);
            }
        }
    }
} /* NameSpace */
