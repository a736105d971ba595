using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class Action
    {
        /****************************************************************************************/
        /* _ActionID:                                                                           */
        /*          Unique identifier to distinguish between derived actions                    */
        /* _StateMachineEngine:                                                                 */
        /*          Reference to the container of this action, useful to trigger a state change */
        /* _ServerSyncObj:                                                                      */
        /*          Reference to the action object, useful to block the caller thread on a      */
        /*          specific action and to wakeup this thread by signalling the corresponding   */
        /*          SyncObj                                                                     */
        /* _ClientSyncObj:                                                                      */
        /*          Reference to the command object, useful to block the server thread on a     */
        /*          specific command and to wakeup this thread by signalling the corresponding  */
        /*          SyncObj                                                                     */
        /* _Context:                                                                            */
        /*          Reference to the context of state machine engine                            */
        /*                                                                                      */
        /* Action:                                                                              */
        /*          Unique contructor that initializes ActionID member and the context of       */
        /*          action                                                                      */
        /* ExecuteAction: Abstract functions that must be implement for each derived classes    */
        /*          This function is called by Execute function that is public function.        */
        /*          ExecuteAction is a protected function                                       */
        /* Execute:                                                                             */
        /*          Virtual method called by state machine engine for each action passed to    */
        /*          a state change                                                              */
        /* Cancel:                                                                              */
        /*          Virtual method that attaches a cleanup exception to the client and server   */
        /*          synchro objects and releases them                                           */
        /* Done:                                                                                */
        /*          Done calls the Done function with a null parameter; Done with a result      */
        /*          releases the server synchro object and signals the client synchro object    */
        /* GetID:                                                                               */
        /*          Public function, return the action ID.                                      */
        /*                                                                                      */
        /****************************************************************************************/
        protected StateMachineEngine _StateMachineEngine;
        protected SyncObject _ServerSyncObj;
        protected SyncObject _ClientSyncObj;
        protected UInt32 _ActionID;
        protected StateMachineContext _Context;

        protected Action(UInt32 actionID, StateMachineContext context)
        {
            _ActionID = actionID;
            _Context = context;
        }

        public virtual void Execute()
        {
            _ServerSyncObj = ExecuteAction();
        }
        protected abstract SyncObject ExecuteAction();

        public virtual void Cancel()
        {
            Cancel(new ExceptionCleanupStop(this._Context.GetContextID(), 0));
        }

        public virtual void Cancel(ExceptionCleanup p_CleanupException)
        {
            if (_ClientSyncObj != null)
            {
                _ClientSyncObj.AttachException(p_CleanupException);
                _ClientSyncObj = null;
            }

            if (_ServerSyncObj != null)
            {
                _ServerSyncObj.AttachException(p_CleanupException);
                _ServerSyncObj = null;
            }
        }

        public void Done()
        {
            Done(null);
        }

        public virtual void Done(object p_Result)
        {
            _ServerSyncObj = null;
            
            if (_ClientSyncObj != null)
            {
                if(p_Result != null)
                    _ClientSyncObj.SignalCompletion(p_Result);
                else
                    _ClientSyncObj.SignalCompletion();

                _ClientSyncObj = null;
            }
        }

        public virtual void SetClientSyncObj(SyncObject syncObj)
        {
            if (_ClientSyncObj != null)
                _ClientSyncObj = null;
            _ClientSyncObj = syncObj;
        }

        public virtual UInt32 GetID()
        {
            return _ActionID;
        }

        public virtual SyncObject GetClientSyncObj()
        {
            return _ClientSyncObj;
        }

        public virtual SyncObject GetServerSyncObj()
        {
            return _ServerSyncObj;
        }
    }
}
