namespace CyleNor.Sensor.SystemInterface
{
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.Messaging;
    using CyleNor.Sensor.CommandInterface;


    /// <summary>
    /// Saves user values.<p/>
    /// This state is only valid within sensor's "Processing" state.
    /// </summary>
    /// <since>sensor v1.1</since>
    internal class CStateSavingValues : CStateProcessing
    {
        #region Singleton
        
        #region Variables

        private static CStateSavingValues _Instance = null;
        #endregion

        #region Properties

        public static CStateSavingValues Instance
        {
            get { return _Instance; }
        }

        #endregion

        #region Operations

        public static void Create()
        {
            _Instance = new CStateSavingValues();
        }


        public static void Delete()
        {
            _Instance = null;
        }

        private CStateSavingValues()
        {
        }
        #endregion
        #endregion

        #region Operations
        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionSaveValues action = (CActionSaveValues) sensor.GetAction(CActionSaveValues.ActionID);

            SyncObject<CMessage> serverSync = (SyncObject<CMessage>) action.GetServerSyncObj();
            CCommandSensor cmdCntxt = (CCommandSensor) p_Context.GetCurrentCommandContext();

            switch (p_Context.WaitOnActionDone(serverSync))
            {
                case EInterruptReason.ActionsDone: {
                        //extract response (aka reply)
                        CResponse r = sensor.CommandInterpreter.Translate(serverSync);
                        //add response to sensor's current command context
                        cmdCntxt.AssembleResult(r);
                        //state done => indicate that...
                        action.Done();
                        //...and change back to ready state which allows further client commands
                        p_Context.ChangeState(CStateReady.Instance);
                        break;
                    }
            }
        }
        #endregion
    }
}
