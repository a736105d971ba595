namespace CyleNor.Sensor.SystemInterface
{
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Communication;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Core.Messaging;
    using CyleNor.Sensor.CommandInterface;

    /// <summary>
    /// Gets the pin status.<p/>
    /// This state is only valid within sensor's "Processing" state.
    /// </summary>
    /// <since>sensor v1.1</since>
    internal class CStateProcessingPinStatus : CStateProcessing
    {
        #region Singleton
        #region Variables
        
        //singleton instance
        private static CStateProcessingPinStatus _Instance = null;

        #endregion
        
        #region Properties
        
        public static CStateProcessingPinStatus Instance
        {
            get { return _Instance; }
        }

        #endregion

        #region Operations
        
        public static void Create()
        {
            _Instance = new CStateProcessingPinStatus();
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
            CActionPin actionPin = (CActionPin) p_Context.GetAction(CActionPin.ActionID);

            SyncObject<CMessage> serverSync = (SyncObject<CMessage>) actionPin.GetServerSyncObj();
            try
            {
                switch (p_Context.WaitOnActionDone(serverSync, InterruptReasonMask.WakeMaskDefault, sensor.TcpTimeout))
                {
                    case EInterruptReason.ActionsDone:
                        //extract response (aka reply)
                        CResponse r = sensor.CommandInterpreter.Translate(serverSync);
                        //indicate that client request is done
                        actionPin.Done();
                        
                        //check for response
                        if (!r.IsError)
                        {
                            // get the pin status and pass it to the sensor's
                            // update mechanism
                            int l_status = (int) r.Result;

                            //update sensor data
                            sensor.UpdatePinStatus(l_status);


                        }
                        else
                        {
                            sensor.Logger.Warn(
                                string.Format("\"pin {0}\" failed with error @E{1:0000}", (char) actionPin.PinAction,
                                              r.ErrorCode));
                        }
                        p_Context.ChangeState(CStateReady.Instance);
                        break;
                    case EInterruptReason.Timeout:
                        sensor.Logger.Error(
                            string.Format("\"pin {0}\" timed out after {1}ms", (char) actionPin.PinAction,
                                          sensor.TcpTimeout));
                        //sensor does not respond: notify user
                        throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
                }
            }
            catch (CExceptionCommandInterface e)
            {
                sensor.Logger.Error("pin status failed due to bad reply", e);
                actionPin.Done();
                //might have been an bad reply: notify client and let him execute another command
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdePin, e);
            }
            catch (Exception e)
            {
                sensor.Logger.Error("pin status failed", e);
                actionPin.Done();
                //a bad error: perform cleanup and enter INITIALIZE state
                sensor.CommandInterpreter.Abort();
                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdePin, e);
            }
        }
        #endregion
    }
}
