/*
 * Runs while a height-index calculation is in progress. Do waits on the action's server reply,
 * translates it, passes it to the active sensor command as its result, marks the action done and
 * changes to CStateReady.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal class CStateCalculatingHeightIndex : CStateProcessing
    {
        #region STATE_SINGLETON

        /// <summary>
        /// Singleton slot written by Create and reset to null by Delete during the engine's build
        /// and teardown.
        /// </summary>
        private static CStateCalculatingHeightIndex _Instance;
        public static CStateCalculatingHeightIndex Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void Create()
        {
            CStateCalculatingHeightIndex._Instance = new CStateCalculatingHeightIndex();
        }

        public static void Delete()
        {
            CStateCalculatingHeightIndex._Instance = null;
        }

        #endregion

        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionCalcHeightIndex action = (CActionCalcHeightIndex)p_Context.GetAction(CActionCalcHeightIndex.ActionID);
            SyncObject<CMessage> serverSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();

            CCommandSensor activeSensorCommandPrimer = (CCommandSensor)p_Context.GetCurrentCommandContext();

            // Only ActionsDone completes the step. Any other interrupt reason returns with the
            // action still open and the state unchanged.
            if (p_Context.WaitOnActionDone(serverSyncObj) == EInterruptReason.ActionsDone)
            {
                CResponse interpreterResponse = sensor.CommandInterpreter.Translate(serverSyncObj);

                if (interpreterResponse.IsError)
                {
                    // The three inputs print in exponent notation and the error code is
                    // zero-padded to four digits; for example, error 42 appears as @E0042.
                    sensor.Logger.Warn(String.Format("\"ci {0:e} {1:e} {2:e}\" failed with error @E{3:0000}", action.RawV, action.RawV2, action.VIndTk, interpreterResponse.ErrorCode));
                }

                // Error responses are assembled too, so the command carries the failure back to
                // its caller.
                activeSensorCommandPrimer.AssembleResult(interpreterResponse);

                action.Done();

                p_Context.ChangeState(CStateReady.Instance);
            }
        }
    }
}
