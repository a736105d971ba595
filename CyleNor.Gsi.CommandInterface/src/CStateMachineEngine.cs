/*
 * Assembles the command-interface state machine on the async subsystem base. Building creates six
 * state singletons and returns the expecting-command state as the start state. One send-response
 * action is bound to the context. Teardown deletes the states in reverse order of creation, then
 * signals completion on the step sync object and waits on it.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
  public class CStateMachineEngine : StateMachineEngine
  {
    public CStateMachineEngine(StateMachineContext context)
      : base(context)
    {
    }

    protected override State BuildStateMachine()
    {
      CStateExpectingCommand.Create();
      CStateDelegatingCommand.Create();
      CStateExecutingCommand.Create();
      CStateExecutingCommandInternal.Create();
      CStateSendingResponse.Create();
      CStateSendingBusyResponse.Create();

      return CStateExpectingCommand.Instance;
    }

    protected override Action[] CreateActions()
    {
      return new Action[] 
      {
        new CActionSendResponse(_Context)
      };
    }

    public override void DeleteStateMachine()
    {
      CStateSendingBusyResponse.Delete();
      CStateSendingResponse.Delete();
      CStateExecutingCommandInternal.Delete();
      CStateExecutingCommand.Delete();
      CStateDelegatingCommand.Delete();
      CStateExpectingCommand.Delete();

      // These two calls run only after every state singleton has been deleted.
      _StepSyncObj.SignalCompletion();
      _StepSyncObj.Synchronize();
    }

    protected override void OnStateChange(State state, object[] parameters)
    {
      // The cast throws InvalidCastException if the context given to the constructor is not a
      // CImplementation.
      var implementation = (CImplementation)_Context;
      implementation.Logger.Debug("StateChange: " + state);
    }
  }
}
