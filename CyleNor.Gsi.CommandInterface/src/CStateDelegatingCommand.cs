/*
 * Transitional state that hands a received command to the consumer and then moves to
 * CStateExecutingCommand to wait for the consumer's response. Like the other states, it is a
 * singleton whose Instance is null until Create runs and again after Delete, so Create must run
 * before any transition targets it.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     triggers delivery of command event to a higher interface
    ///     which is subject to further processing
    /// </summary>
    internal class CStateDelegatingCommand : CStateProcessing
    {
        #region construction

        public CStateDelegatingCommand()
        {
        }

        #endregion

        #region member fields

        private static CStateDelegatingCommand _instance;

        public static CStateDelegatingCommand Instance
        {
            get { return _instance; }
        }

        #endregion

        #region singleton specific stuff

        public static void Create()
        {
            _instance = new CStateDelegatingCommand();
        }

        public static void Delete()
        {
            _instance = null;
        }

        #endregion

        #region public methods

        /// <summary>
        /// parameters[0] must hold the CGsiCommand passed in by CStateExpectingCommand; the
        /// consumer is notified before the state changes to executing.
        /// </summary>
        public override void Do(StateMachineContext context, object[] parameters)
        {
            var command = (CGsiCommand) parameters[0];

            var csubImpl = (CImplementation) context;
            csubImpl.NotifyConsumer(command);

            context.ChangeState(CStateExecutingCommand.Instance);
        }

        #endregion
    }
}
