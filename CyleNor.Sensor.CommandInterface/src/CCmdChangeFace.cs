/*
 * Base for the change-face command, which takes no parameters. Its Execute ignores the context and
 * returns a fixed "cf: !" message with an empty second argument.
 */
using System.Collections.Generic;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Communication;


namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdChangeFace : CCmd
    {
        public CCmdChangeFace(string p_CommandStr, ECommand p_Command)
            : base(p_CommandStr, p_Command, new List<CToken>())
        {
        }

        public override CMessage Execute(StateMachineContext p_Context)
        {
            // at this point: Dummy action
            return new CMessage("cf: !", string.Empty);
        }
    }
}
