/*
 * An action with ActionID 1 that, when executed, passes its GsiResponse to the context's
 * SendResponse and returns the SyncObject that call gives back. GsiResponse must be set before the
 * action runs, or null is passed on.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Gsi.CommandInterface
{
    internal class CActionSendResponse : Action 
    {
        public new const uint ActionID = 1;
        private CGsiResponse _gsiResponse;

        public CGsiResponse GsiResponse
        {
            get { return _gsiResponse;}
            set { _gsiResponse = value;}
        }

        public CActionSendResponse(StateMachineContext context)
            : base(ActionID, context)
        {  
        }

        protected override SyncObject ExecuteAction()
        {
            // The cast expects the context given to the constructor to be a CImplementation; any
            // other type throws InvalidCastException.
            var context = (CImplementation) _Context;
            return context.SendResponse(_gsiResponse);
        }
    }
}
