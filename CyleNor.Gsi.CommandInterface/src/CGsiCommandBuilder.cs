/*
 * Factory that turns parsed input into CGsiCommand objects, each of which keeps the original input
 * text. The public CreateCommand covers the commands without parameters, chosen by EGsiCommand.
 * The internal methods take word indices, units, functions and values that have already been
 * parsed, for commands with parameters. The overload that takes an exception packs it into an
 * invalid command instead of throwing.
 */
using System.Collections.Generic;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Gsi.CommandInterface
{
    public class CGsiCommandBuilder
    {
        public CGsiCommandBuilder()
        {
        }

        /// <summary>
        /// Only PowerOn, PowerOnSilent, PowerOff and Cface are accepted here. Any other kind throws
        /// a syntax error located at the input length, so the logged caret points just past the end
        /// of the input.
        /// </summary>
        public CGsiCommand CreateCommand(string p_Input, EGsiCommand p_Command)
        {
            CGsiCommand command;

            switch (p_Command)
            {
                case EGsiCommand.PowerOn:
                    command = new CGsiCommandEnable(p_Input);
                    break;

                case EGsiCommand.PowerOnSilent:
                    command = new CGsiCommandEnableSilent(p_Input);
                    break;

                case EGsiCommand.PowerOff:
                    command = new CGsiCommandDisable(p_Input);
                    break;
                
                case EGsiCommand.Cface:
                    command = new CGsiCommandCface(p_Input);
                    break;

                default:
                    // A null p_Input reaches this line as a NullReferenceException, not as a
                    // syntax error.
                    throw new CExceptionGsiCommandInterface(ID.IdeSyntaxError, p_Input, p_Input.Length);
            }

            return command;
        }

        internal CGsiCommand CreateCommandSet(string p_Input, EGsiWordIndex p_WordIndex, int p_Value)
        {
            return new CGsiCommandSet(p_Input, p_WordIndex, p_Value);
        }

        internal CGsiCommand CreateCommandConf(string p_Input, EGsiWordIndex p_WordIndex)
        {
            return new CGsiCommandConf(p_Input, p_WordIndex);
        }

        internal CGsiCommand CreateCommandPut(string p_Input, EGsiWordIndex p_WordIndex, EGsiUnit p_Unit, int p_Value)
        {
            return new CGsiCommandPut(p_Input, p_WordIndex, p_Unit, p_Value);
        }

        internal CGsiCommand CreateCommandGet(string p_Input, EGsiFunctionKind p_Function, List<EGsiWordIndex> p_WordIndizes)
        {
            // ToArray copies the list, so later changes to p_WordIndizes do not reach the command.
            return new CGsiCommandGet(p_Input, p_Function, p_WordIndizes.ToArray());
        }

        internal CGsiCommand CreateCommandPosit(string p_Input, EGsiFunctionKind p_Function, double p_First, double p_Second)
        {
            return new CGsiCommandPosit(p_Input, p_Function, p_First, p_Second);
        }

        /// <summary>
        /// Stores p_Exception together with the input in a CGsiCommandInvalid instead of throwing
        /// it.
        /// </summary>
        internal CGsiCommand CreateCommand(string p_Input, System.Exception p_Exception)
        {
            return new CGsiCommandInvalid(p_Input, p_Exception);
        }
    }
}
