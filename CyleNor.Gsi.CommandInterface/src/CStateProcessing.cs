using System;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    ///     provides generic behaviour used by all processing states of CSubImplementation's public presentation state machine
    /// </summary>
    internal abstract class CStateProcessing : CState
    {
        #region construction

        protected CStateProcessing()
        {
        }

        #endregion

        #region public methods

        public override void CleanupInitialize(StateMachineContext context, Exception exceptionContext)
        {
            var csubImpl = (CImplementation) context;
            csubImpl.Logger.Warn(string.Format("handling CleanupInitialize in state {0}", csubImpl.GetCurrentState()));
            csubImpl.Reset();
            context.ChangeState(CStateExpectingCommand.Instance);
        }

        #endregion
    }
}
