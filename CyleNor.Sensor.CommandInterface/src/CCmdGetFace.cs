/*
 * Base for the get-face command, which takes no parameters. Its Execute ignores the context and
 * returns a fixed "gf: !" message with an empty second argument.
 */
using System.Collections.Generic;
using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdGetFace : CCmd
    {
        public CCmdGetFace(string p_CommandStr, ECommand p_Command)
            : base(p_CommandStr, p_Command, new List<CToken>())
        {
        }

        public override CMessage Execute(StateMachineContext p_Context)
        {
            // at this point: Dummy action
            return new CMessage("gf: !", string.Empty);
        }
    }
}
