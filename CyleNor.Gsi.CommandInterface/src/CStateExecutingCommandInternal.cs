/*
 * Answers commands the context handles itself, without the consumer. Do runs the command
 * synchronously, stores the response in the send action and moves to CStateSendingResponse.
 * ExecuteCommand applies SET to the RS-232 baud rate or parity and lets the context answer CONF
 * for baud rate, parity, recording length and terminator. Invalid commands get an invalid-command
 * warning. Every other case, and any exception, is logged and answered with that same warning, so
 * a failed execution still yields a response rather than a throw.
 */
using System;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     executing state : serves internally handled GSI command requests
    /// </summary>
    internal class CStateExecutingCommandInternal : CStateProcessing
    {
        #region member fields

        private static CStateExecutingCommandInternal _instance;

        public static CStateExecutingCommandInternal Instance
        {
            get { return _instance; }
        }

        #endregion

        #region singleton specific stuff

        public static void Create()
        {
            _instance = new CStateExecutingCommandInternal();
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
            // parameters[0] is the command that CStateExpectingCommand placed there.
            var gsiResponse = ExecuteCommand(csubImpl, (CGsiCommand) parameters[0]);
            var actionSendResponse =
                (CActionSendResponse) machineContext.GetAction((uint) EActionIdentifiers.SendResponse);
            actionSendResponse.GsiResponse = gsiResponse;
            machineContext.ChangeState(CStateSendingResponse.Instance, actionSendResponse);
        }

        #endregion

        #region private methods

        private CGsiResponse ExecuteCommand(CImplementation context, CGsiCommand command)
        {
            CGsiResponse gsiResponse;
            try
            {
                if (context.IsInternal(command))
                {
                    if (command.Kind.Equals(EGsiCommand.Set))
                    {
                        var gsiCommandSet = (CGsiCommandSet) command;
                        // The success response is built before the setting is applied; if the
                        // setter throws, the catch replaces it with a warning.
                        gsiResponse = new CGsiResponse(command);
                        switch (gsiCommandSet.Spec)
                        {
                            // Example: SET with word index 70 passes its value to SetRs232BaudRate
                            // and 71 passes it to SetRs232Parity, while 73 or any other index
                            // reaches the default branch and ends as an invalid-command warning.
                            case EGsiWordIndex.Rs232Baudate:
                                context.SetRs232BaudRate(gsiCommandSet.Value);
                                break;
                            case EGsiWordIndex.Rs232Parity:
                                context.SetRs232Parity(gsiCommandSet.Value);
                                break;
                            default:
                                throw new ArgumentException(string.Format("unsupported <SET SPEC>: {0}",
                                    (int)gsiCommandSet.Spec));
                        }
                    }
                    else if (command.Kind.Equals(EGsiCommand.Conf))
                    {
                        var gsiCommandConf = (CGsiCommandConf) command;
                        // For each supported CONF index, the context builds the response itself
                        // from the command; unsupported indices throw and are answered with a
                        // warning.
                        switch (gsiCommandConf.Spec)
                        {
                            case EGsiWordIndex.Rs232Baudate:
                                gsiResponse = context.ConfRs232BaudRate(command);
                                break;
                            case EGsiWordIndex.Rs232Parity:
                                gsiResponse = context.ConfRs232Parity(command);
                                break;
                            case EGsiWordIndex.Rs232RecordingLength:
                                gsiResponse = context.ConfRs232RecordingLength(command);
                                break;
                            case EGsiWordIndex.Terminator:
                                gsiResponse = context.ConfTerminator(command);
                                break;
                            default:
                                throw new ArgumentException(string.Format("unsupported <CONF SPEC>: {0}",
                                    (int)gsiCommandConf.Spec));
                        }
                    }
                    else if (command.Kind.Equals(EGsiCommand.Invalid))
                    {
                        gsiResponse = CGsiResponse.CreateInvalidCommandWarning(command);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("unsupported (internal) command: {0}", command));
                    }
                }
                else
                {
                    // Reached when IsInternal rejects the command; the catch below turns this into
                    // a warning too.
                    throw new ArgumentException(string.Format("unsupported (internal) command: {0}", command));
                }
            }
            catch (Exception exception)
            {
                context.Logger.Error(
                    string.Format("error while executing internally handled command: {0}", command), exception);
                gsiResponse = CGsiResponse.CreateInvalidCommandWarning(command);
            }
            return gsiResponse;
        }

        #endregion
    }
}
