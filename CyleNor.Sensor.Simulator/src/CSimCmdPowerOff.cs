/*
 * Acknowledges a power-off command with the reply "b: !" and changes nothing in the simulated
 * sensor; it takes no parameters.
 */
using System.Collections.Generic;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    public class CSimCmdPowerOff : CCmd
    {
        public CSimCmdPowerOff(string commandStr, ECommand command)
            : base(commandStr, command, new List<CToken>())
        {
        }


        public override CMessage Execute(StateMachineContext context)
        {
            // The context is not read, so the reply is the same in every state.
            return new CMessage("b: !", string.Empty);
        }
    }
}
