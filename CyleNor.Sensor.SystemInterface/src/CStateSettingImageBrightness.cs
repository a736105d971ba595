namespace CyleNor.Sensor.SystemInterface
{
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.Messaging;
    using CyleNor.Sensor.CommandInterface;

    /// <summary>
    /// Sets the image brightness.<p/>
    /// This state is only valid within sensor's "Processing" state.
    /// </summary>
    /// <since>sensor v1.1</since>
    internal class CStateSettingImageBrightness : CStateProcessing
    {
        #region Singleton
        #region Variables

        private static CStateSettingImageBrightness _Instance = null;

        #endregion
        
        #region Properties
        
        public static CStateSettingImageBrightness Instance
        {
            get { return _Instance; }
        }

        #endregion

        #region Operations
        
        public static void Create()
        {
            _Instance = new CStateSettingImageBrightness();
        }


        public static void Delete()
        {
            _Instance = null;
        }
        #endregion
        #endregion

        #region Operations
        public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
        {
            CSensorImplementation sensor = (CSensorImplementation) p_Context;
            CActionSetImageBrightness action = (CActionSetImageBrightness) p_Context.GetAction(CActionSetImageBrightness.ActionID);
            SyncObject<CMessage> serverSync = (SyncObject<CMessage>) action.GetServerSyncObj();

            CCommandSensor cmdCntxt = (CCommandSensor) p_Context.GetCurrentCommandContext();

            switch (p_Context.WaitOnActionDone((SyncObject)serverSync)) {
                case EInterruptReason.ActionsDone: {
                    //extract response (aka reply)
                    CResponse r = sensor.CommandInterpreter.Translate(serverSync);
                    //inject response into sensor's current command context
                    cmdCntxt.AssembleResult(r);
                    //check for response
                    if (!r.IsError) {
                        //evaluate command argument from response
                        CSensorInterface si = (CSensorInterface) sensor.GetInterface();
                        si.AccessibleSensorData.ImageBrightness = action.ImageBrightness;
                    }
                    else {
                        sensor.Logger.Warn(string.Format("image brightness {0} failed with error @E{1:0000}", action.ImageBrightness.ToString(), r.ErrorCode));
                    }
                    //indicate that client request is done
                    action.Done();
                    //change back to ready state which allows further client commands
                    p_Context.ChangeState(CStateReady.Instance);
                    break;
                }
            }
        }
        #endregion
    }
}
