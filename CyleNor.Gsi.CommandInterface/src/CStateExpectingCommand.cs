/*
 * Idle state of the command interface. A received command takes one of three paths. Internally
 * handled commands go to CStateExecutingCommandInternal, and commands with a subscribed consumer
 * event go to CStateDelegatingCommand. The rest get an InstrumentBusy warning through
 * CStateSendingResponse, which returns here. A response request goes straight to
 * CStateSendingResponse.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     default state of the presentation
    /// </summary>
    internal class CStateExpectingCommand : CStateProcessing
    {
        #region construction

        public CStateExpectingCommand()
        {
        }

        #endregion

        #region singleton private stuff

        private static CStateExpectingCommand _instance;

        public static CStateExpectingCommand Instance
        {
            get { return _instance; }
        }


        public static void Create()
        {
            _instance = new CStateExpectingCommand();
        }

        public static void Delete()
        {
            _instance = null;
        }

        #endregion

        #region public methods

        public override void CommandReceived(CImplementation context, CGsiCommand command)
        {
            var gsiCommandInterface = (CGsiCommandInterface) context.GetInterface();
            // Internal handling is checked first, so an internal command is never delegated, even
            // when consumer events are subscribed.
            if (context.IsInternal(command))
            {
                context.ChangeState(CStateExecutingCommandInternal.Instance, new object[] { command });
            }
            else if (((command.Kind == EGsiCommand.PowerOn) || (command.Kind == EGsiCommand.PowerOnSilent)) &&
                     gsiCommandInterface.IsPowerOnEventSubscribed() ||
                     (command.Kind == EGsiCommand.PowerOff) && gsiCommandInterface.IsPowerOffEventSubscribed() ||
                     (gsiCommandInterface.IsCommandReceivedEventSubscribed()))
            {
                    context.ChangeState(CStateDelegatingCommand.Instance, new object[] { command });
            }
            else
            {
                var actionSendBusyResponse =
                    (CActionSendResponse) context.GetAction((uint) EActionIdentifiers.SendResponse);
                actionSendBusyResponse.GsiResponse = new CGsiResponse(EGsiReturnCode.InstrumentBusy,
                    ECodeType.Warning, command);
                context.ChangeState(CStateSendingResponse.Instance, actionSendBusyResponse);
            }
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
