/*
 * A command that, when executed, hands the received GSI command and the context to the current
 * state's CommandReceived, so the state decides what happens to it.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    internal class CCommandReceived : CCommand
    {
        private readonly CGsiCommand _gsiCommand;
        
        public CCommandReceived(StateMachineContext context, CGsiCommand gsiCommand)
            : base(context) 
        {
            _gsiCommand = gsiCommand;
        }

        public override bool Execute(SubsystemState currentState)
        {
            var state = (CState) currentState;
            var context = (CImplementation) _Context;
            state.CommandReceived(context, _gsiCommand);
            // Returns true unless a cast or the state handler throws.
            return true;
        }
    }
}
