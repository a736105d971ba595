/*
 * Waits for the send action to finish delivering a response, then returns to
 * CStateExpectingCommand, ready for the next command. It serves consumer responses, answers to
 * internal commands and busy answers given while idle. A wait that ends other than with
 * ActionsDone leaves the state unchanged. Exceptions are logged and rethrown as
 * ExceptionCleanupInitialize tagged IdeSendResponse.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     member of CSubImplementation public presentation state machine
    /// </summary>
    internal class CStateSendingResponse : CStateProcessing
    {
        #region member fields

        private static CStateSendingResponse _instance;

        public static CStateSendingResponse Instance
        {
            get { return _instance; }
        }

        #endregion

        #region singleton specific stuff

        public static void Create()
        {
            _instance = new CStateSendingResponse();
        }

        public static void Delete()
        {
            _instance = null;
        }

        #endregion

        #region public methods

        public override void Do(StateMachineContext machineContext, object[] parameters)
        {
            var csubImpl = (CImplementation) machineContext;
            var actionSendResponse =
                (CActionSendResponse) machineContext.GetAction((uint) EActionIdentifiers.SendResponse);
            try
            {
                // Blocks on the action's server sync object, and the returned reason decides
                // whether the response counts as sent.
                var interruptReason =
                    machineContext.WaitOnActionDone(actionSendResponse.GetServerSyncObj());
                if (interruptReason.Equals(EInterruptReason.ActionsDone))
                {
                    csubImpl.Logger.Debug(String.Format("sent response {0} upon command {1}", actionSendResponse.GsiResponse,
                        actionSendResponse.GsiResponse.Command));
                    actionSendResponse.Done();
                    machineContext.ChangeState(CStateExpectingCommand.Instance);
                }
            }
            catch (Exception exception)
            {
                csubImpl.Logger.Error("StateSendingResponse caught exception", exception);
                throw new ExceptionCleanupInitialize("CyleNor.Gsi.CommandInterface",
                    ID.IdeSendResponse, exception);
            }
        }

        #endregion
    }
}
