/*
 * Abstract base for this package's commands; it adds nothing to the base Command constructor.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    internal abstract class CCommand : Command 
    {
        protected CCommand(StateMachineContext context)
            : base(context)
        {
        }
    }
}
