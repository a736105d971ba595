/*
 * Runs while a tilt-axis calculation is in progress. Do waits on the action's server reply,
 * translates it, passes it to the active sensor command, marks the action done and returns to
 * CStateReady.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal class CStateCalculatingTiltAxis : CStateProcessing
    {
        #region STATE_SINGLETON

        /// <summary>
        /// Singleton slot filled by Create and nulled by Delete, both called from the engine;
        /// Instance is null outside that window.
        /// </summary>
        private static CStateCalculatingTiltAxis _Instance;
        public static CStateCalculatingTiltAxis Instance
        {
            get
            {
                return _Instance;
            }
        }

        public static void Create()
        {
            CStateCalculatingTiltAxis._Instance = new CStateCalculatingTiltAxis();
        }

        public static void Delete()
        {
            CStateCalculatingTiltAxis._Instance = null;
        }

        #endregion

        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation)p_Context;
            CActionCalcTiltAxis action = (CActionCalcTiltAxis)p_Context.GetAction(CActionCalcTiltAxis.ActionID);
            SyncObject<CMessage> serverSyncObj = (SyncObject<CMessage>)action.GetServerSyncObj();

            CCommandSensor activeSensorCommandPrimer = (CCommandSensor)p_Context.GetCurrentCommandContext();

            // Any interrupt reason other than ActionsDone leaves the state and the action
            // untouched.
            if (p_Context.WaitOnActionDone(serverSyncObj) == EInterruptReason.ActionsDone)
            {
                // Unlike the other calculation states, an error response logs no warning. It still
                // reaches the command unchanged through AssembleResult.
                CResponse interpreterResponse = sensor.CommandInterpreter.Translate(serverSyncObj);

                activeSensorCommandPrimer.AssembleResult(interpreterResponse);

                action.Done();

                p_Context.ChangeState(CStateReady.Instance);
            }
        }
    }
}
