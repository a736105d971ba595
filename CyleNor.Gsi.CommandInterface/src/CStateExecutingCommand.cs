/*
 * State held while the consumer works on a delegated command. A second command arriving now is not
 * queued: it is answered with an InstrumentBusy warning through CStateSendingBusyResponse, which
 * comes back here. The consumer's own response arrives through SendResponse and goes through
 * CStateSendingResponse, which then returns to CStateExpectingCommand.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     executing state : invoked by the consumer after delegation, serves GSI command requests
    /// </summary>
    internal class CStateExecutingCommand : CStateProcessing
    {
        #region member fields

        private static CStateExecutingCommand _instance;

        public static CStateExecutingCommand Instance
        {
            get { return _instance; }
        }

        #endregion

        #region singleton specific stuff

        public static void Create()
        {
            _instance = new CStateExecutingCommand();
        }

        public static void Delete()
        {
            _instance = null;
        }

        #endregion

        #region public methods

        public override void CommandReceived(CImplementation context, CGsiCommand command)
        {
            context.Logger.Warn(string.Format("command {0} received while in in state {1}", command,
                context.GetCurrentState()));
            // The send action is looked up by its identifier and loaded with the busy response
            // before the transition, which passes it to the next state as its parameter.
            var actionSendBusyResponse = (CActionSendResponse) context.GetAction((uint)EActionIdentifiers.SendResponse);
            actionSendBusyResponse.GsiResponse = new CGsiResponse(EGsiReturnCode.InstrumentBusy, ECodeType.Warning, command);
            context.ChangeState(CStateSendingBusyResponse.Instance, actionSendBusyResponse);
        }

        public override void SendResponse(CImplementation context, CGsiResponse gsiResponse)
        {
            var actionSendResponse = (CActionSendResponse) context.GetAction((uint) EActionIdentifiers.SendResponse);
            actionSendResponse.GsiResponse = gsiResponse;
            context.ChangeState(CStateSendingResponse.Instance, actionSendResponse);
        }

        #endregion
    }
}
