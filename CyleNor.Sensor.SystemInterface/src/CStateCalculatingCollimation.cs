/*
 * Runs while a collimation calculation is in progress. Do waits on the action's server reply,
 * translates it, gives it to the active sensor command, marks the action done and switches to
 * CStateReady.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal class CStateCalculatingCollimation : CStateProcessing
    {
        #region STATE_SINGLETON

        /// <summary>
        /// Singleton slot set by Create and cleared by Delete, which the engine calls when it
        /// builds and tears down the machine.
        /// </summary>
        private static CStateCalculatingCollimation _Instance;
        public static CStateCalculatingCollimation Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void Create()
        {
            CStateCalculatingCollimation._Instance = new CStateCalculatingCollimation();
        }

        public static void Delete()
        {
            CStateCalculatingCollimation._Instance = null;
        }

        #endregion

        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            // The action is looked up by ActionID, so the CActionCalcCollimation registered in the
            // engine's CreateActions must be present.
            CActionCalcCollimation action = (CActionCalcCollimation)p_Context.GetAction(CActionCalcCollimation.ActionID);
            SyncObject<CMessage> serverSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();

            CCommandSensor activeSensorCommandPrimer = (CCommandSensor)sensor.GetCurrentCommandContext();

            // If the wait ends for any other reason, no result is assembled and the state is not
            // left.
            if (p_Context.WaitOnActionDone(serverSyncObj) == EInterruptReason.ActionsDone)
            {
                CResponse interpreterResponse = sensor.CommandInterpreter.Translate(serverSyncObj);

                if (interpreterResponse.IsError)
                {
                    // The four inputs are shown in exponent form, so 0.5 prints as 5.000000e+000.
                    // The error code is padded to four digits, so 7 prints as 0007.
                    sensor.Logger.Warn(String.Format("\"cc {0:e} {1:e} {2:e} {3:e}\" failed with error @E{4:0000}", action.RawHz, action.RawV, action.RawHz2, action.CollTk, interpreterResponse.ErrorCode));
                }

                activeSensorCommandPrimer.AssembleResult(interpreterResponse);

                action.Done();

                p_Context.ChangeState(CStateReady.Instance);
            }
        }
    }
}
