/*
 * Base state of the command interface state machine. By default, a received command or a request
 * to send a response logs a warning naming the current state and throws ExceptionInvalidState with
 * the context id. Only states that override these methods therefore accept the event.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     specifies a (finite) state machine state in according to the state machine design pattern
    /// </summary>
    internal abstract class CState : SubsystemState
    {
        #region construction

        protected CState()
        {
        }

        #endregion

        #region public methods

        public virtual void CommandReceived(CImplementation context, CGsiCommand command)
        {
            context.Logger.Warn(string.Format("command {0} received while in in state {1}", command,
                context.GetCurrentState()));
            throw new ExceptionInvalidState(context.GetContextID());
        }

        public virtual void SendResponse(CImplementation context, CGsiResponse gsiResponse)
        {
            context.Logger.Warn(string.Format("send response {0} requested while in in state {1}", gsiResponse,
                context.GetCurrentState()));
            throw new ExceptionInvalidState(context.GetContextID());
        }

        #endregion
    }
}
