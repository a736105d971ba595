/*
 * Runs while a camera-image analysis command is in progress. Do waits for the action's server
 * reply, translates it, and hands it to the current sensor command as its result. It then marks
 * the action done and returns to CStateReady.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal class CStateAnalysingCameraImage : CStateProcessing
    {
        #region STATE_SINGLETON

        /// <summary>
        /// Singleton slot filled by Create and nulled by Delete from the engine; Instance is null
        /// outside that window.
        /// </summary>
        private static CStateAnalysingCameraImage _Instance;
        public static CStateAnalysingCameraImage Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void Create()
        {
            CStateAnalysingCameraImage._Instance = new CStateAnalysingCameraImage();
        }

        public static void Delete()
        {
            CStateAnalysingCameraImage._Instance = null;
        }

        #endregion

        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionAnalyseCameraImage action = (CActionAnalyseCameraImage)sensor.GetAction(CActionAnalyseCameraImage.ActionID);
            SyncObject<CMessage> serverSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();

            CCommandSensor activeSensorCommandPrimer = (CCommandSensor)p_Context.GetCurrentCommandContext();

            // Any interrupt reason other than ActionsDone leaves the state unchanged. No result is
            // assembled and the action is not marked done.
            if(p_Context.WaitOnActionDone(serverSyncObj) == EInterruptReason.ActionsDone)
            {
                CResponse interpreterResponse = sensor.CommandInterpreter.Translate(serverSyncObj);

                if(interpreterResponse.IsError)
                {
                    sensor.Logger.Warn(String.Format("\"aci {0}\" failed with error @E{1:0000}", action.Mode, interpreterResponse.ErrorCode));
                }

                // An error response still goes to the command, so the caller sees its error code.
                // The warning only adds a log line that shows the action's mode.
                activeSensorCommandPrimer.AssembleResult(interpreterResponse);

                action.Done();

                p_Context.ChangeState(CStateReady.Instance);
            }
        }
    }
}
