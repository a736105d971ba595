/*
 * Base state: Enter, Do and Exit do nothing and SaveHistory returns null unless a derived state
 * overrides them.
 */
using System;

namespace CyleNor.Core.AsyncSubsystem
{
    public abstract class State
    {
        protected State()
        {
        }

        public override string ToString()
        {
            // Keeps what follows the last dot of the full type name, so Ns.Idle gives Idle; with
            // no dot, LastIndexOf returns -1 and the whole name remains.
            string fullName = base.ToString();
            return fullName.Substring(fullName.LastIndexOf('.') + 1);
        }

        public virtual void Enter(StateMachineContext context)
        {
        }

        public virtual void Do(StateMachineContext context, object[] p_Parameters)
        {
        }

        public virtual void Exit(StateMachineContext context)
        {
        }

        public virtual State SaveHistory(StateMachineContext p_Context)
        {
            return null;
        }
    }
}
