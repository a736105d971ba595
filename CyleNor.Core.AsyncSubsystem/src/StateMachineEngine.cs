/*
 * Runs a state machine for a subsystem thread. Subclasses supply the states and actions, which
 * Create builds and registers. Run executes a command against the current state, then carries out
 * each transition that ChangeState queued until none is pending. In stepwise mode each transition
 * waits until NextStep signals _StepSyncObj. Cleanup cancels the registered actions and hands the
 * exception to the client sync object. Create must come before Run or ChangeState, because both
 * use _CurrentState.
 */
using System;
using System.Collections;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class StateMachineEngine
    {
        static bool _TraceEnabled;
        Command _CommandContext;
        bool _StepwiseEnabled;
        protected SyncObject _StepSyncObj;
        /// <summary>
        /// Set by the client thread; Cleanup attaches the exception to it and then drops it, and
        /// ClearClientSyncObj drops it once it is in a signal array.
        /// </summary>
        SyncObject _ClientSyncObj;
        protected State _InitialState;
        protected State _CurrentState;
        protected State _NextState;
        protected object[] _Parameters;
        protected StateMachineContext _Context;
        protected State _HistoryState;
        /// <summary>
        /// Maps each action's uint ID to the action; GetAction and Cleanup read it.
        /// </summary>
        protected Hashtable _Actions;

        protected StateMachineEngine(StateMachineContext context)
        {
            _Context = context;
            _Actions = new Hashtable();
            _StepSyncObj = new SyncObject();
        }

        protected abstract State BuildStateMachine();
        protected abstract Action[] CreateActions();
        public abstract void DeleteStateMachine();
        public bool StepWiseEnabled
        {
            get { return _StepwiseEnabled; }
            set { _StepwiseEnabled = value; }
        }

        public State CurrentState
        {
            get { return _CurrentState; }
        }

        public State HistoryState
        {
            get { return _HistoryState; }
            set { _HistoryState = value; }
        }

        public State InitialState
        {
            get { return _InitialState; }
        }

        /// <summary>
        /// Returns the command currently being processed by the subsystem thread.
        /// </summary>
        public Command CurrentCommandContext
        {
            get { return _CommandContext; }
        }

        public SyncObject ClientSyncObj
        {
            set
            {
                lock (this)
                {
                    _ClientSyncObj = value;
                }
            }
        }

        public static bool TraceEnabled
        {
            set { _TraceEnabled = value; }
        }

        public virtual void Create()
        {
            _InitialState = BuildStateMachine();
            _CurrentState = _InitialState;

            Action[] actions = CreateActions();


            // A null array from CreateActions registers no actions.
            for (int i = 0; (actions != null) && (i < actions.GetLength(0)); i++)
            {
                Action action = actions[i];
                uint actionID = action.GetID();
                // Hashtable.Add throws on a key already present, so action IDs must be distinct,
                // and a second Create on the same engine fails on the first ID.
                _Actions.Add(actionID, action);
            }
        }

        public virtual void Run(Command p_Cmd)
        {
            bool signalAtTheEnd = false;

            try
            {
                _CommandContext = p_Cmd;

                if (p_Cmd != null)
                {
                    // The command's result decides whether completion is signalled, which happens
                    // only after every queued transition has run; a null command just runs pending
                    // transitions.
                    signalAtTheEnd = p_Cmd.Execute(_CurrentState);

                    // Signal the client sync object to the client thread to unblock on
                    // Command content change by the subsytem thread.
                    p_Cmd.SignalExecution();
                }

                // Do may call ChangeState again, so transitions chain: if A queues B and B's Do
                // queues C, the loop exits A, enters and runs B, then exits B and enters and runs
                // C.
                while (_NextState != null)
                {
                    if (_StepwiseEnabled)
                    {
                        // Blocks until NextStep signals, then resets so the next transition waits
                        // again.
                        _Context.WaitOnActionDone(_StepSyncObj);
                        _StepSyncObj.ResetCompletion();
                    }

                    _CurrentState.Exit(_Context);
                    // The parameters are taken and the pending fields cleared before Enter and Do,
                    // so a ChangeState made inside them queues a new transition instead of being
                    // wiped.
                    object[] parameters = _Parameters;

                    _CurrentState = _NextState;
                    _NextState = null;
                    _Parameters = null;

                    OnStateChange(_CurrentState, parameters);

                    _CurrentState.Enter(_Context);
                    _CurrentState.Do(_Context, parameters);
                }

                if (signalAtTheEnd)
                {
                    p_Cmd.SignalCompletion();
                }
            }
            finally
            {
                // Cleared even when a state throws, so CurrentCommandContext never shows a
                // finished command.
                _CommandContext = null;
            }
        }

        public virtual void ChangeState(State nextState, Action[] actionArray, object[] parameters)
        {
            // History comes from the state being left and is overwritten on every call; the
            // actions run here at once, before Run performs the transition.
            HistoryState = _CurrentState.SaveHistory(_Context);
            _NextState = nextState;
            _Parameters = parameters;
            if (actionArray != null)
            {
                for( int i=0; i < actionArray.Length; i++)
                    actionArray[i].Execute();
            }
        }

        public void ChangeState(State nextState, Action[] actionArray)
        {
            ChangeState(nextState, actionArray, null);
        }

        public void ChangeState(State nextState, Action singleAction, object[] parameters)
        {
            Action[] actionArray = { singleAction };
            ChangeState(nextState, actionArray, parameters);
        }

        public void ChangeState(State nextState, object[] parameters)
        {
            // The typed local picks the Action[] overload; a bare null would be ambiguous with the
            // single Action overload.
            Action[] noActions = null;
            ChangeState(nextState, noActions, parameters);
        }

        public virtual void Cleanup()
        {
            // Cancels with a stop exception carrying this context's ID and the value 0.
            Cleanup(new ExceptionCleanupStop(this._Context.GetContextID(), 0));
        }

        public virtual void Cleanup(ExceptionCleanup exception)
        {
            IDictionaryEnumerator enumerator = _Actions.GetEnumerator();
            enumerator.Reset();
            
            while (enumerator.MoveNext())
            {
                Action currentAction = (Action)enumerator.Value;
                currentAction.Cancel(exception);
            }

            // Passed by ref so the field is cleared, giving the exception to the client object at
            // most once.
            AttachException(ref _ClientSyncObj, exception);
        }

        /// <summary>
        /// Does nothing when the reference is null; otherwise attaches the exception and nulls the
        /// caller's variable.
        /// </summary>
        protected void AttachException(ref SyncObject p_SyncObj, ExceptionCleanup p_Exception)
        {
            if (p_SyncObj != null)
            {
                p_SyncObj.AttachException(p_Exception);
                p_SyncObj = null;
            }
        }

        protected void AddClientSyncObjToSignal(ref SyncObjArray p_SyncObjArray)
        {
            if (_ClientSyncObj != null)
            {
                p_SyncObjArray.Add(_ClientSyncObj);
            }
        }

        protected bool IsClientSyncObjPending()
        {
            // Pending means a client object is set and not yet signalled.
            return (_ClientSyncObj != null) && !_ClientSyncObj.IsSignalled;
        }

        public virtual string GetCurrentState()
        {
            string currentState = string.Empty;
            State state = _CurrentState;

            if (state != null)
            {
                currentState = state.ToString();
                if (_StepwiseEnabled)
                {
                    currentState +="[step wise]";
                }
            }
            return currentState;
        }

        public virtual Action GetAction(uint p_Id)
        {
            // The Hashtable indexer yields null for an unknown ID, so this returns null rather
            // than throwing.
            return (Action)_Actions[p_Id];
        }

        public virtual void NextStep()
        {
            _StepSyncObj.SignalCompletion();
        }

        protected virtual void OnStateChange(State p_State, object[] p_Parameters)
        {
        }

        public void ClearClientSyncObj(SyncObjArray _SyncObjArray)
        {
            // Clear the client structure in case the subsystem
            // was waiting for the signalling of the client synchro
            // Note that this works also in for a synchro array
            if (_SyncObjArray.Contains(_ClientSyncObj))
            {
                // Prevents a later Cleanup from attaching an exception to a client object already
                // handled through the array.
                _ClientSyncObj = null;
            }
        }
    }
}
