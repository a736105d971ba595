/*
 * A command that, when executed, passes its response and the context to the current state's
 * SendResponse, so the state decides whether and how the response is sent.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    internal class CCommandSendResponse : CCommand 
    {
        private readonly CGsiResponse _gsiResponse;

        public CCommandSendResponse(StateMachineContext context, CGsiResponse gsiResponse)
            :base(context)
        {
            _gsiResponse = gsiResponse;
        }

        public override bool Execute(SubsystemState currentState)
        {
            // Both casts need a CState and a CImplementation; otherwise InvalidCastException is
            // thrown before the state is called.
            CState state = (CState) currentState;
            var context = (CImplementation) _Context;
            state.SendResponse(context, _gsiResponse);
            return true;
        }
    }
}
