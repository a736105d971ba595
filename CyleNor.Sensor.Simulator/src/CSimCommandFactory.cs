/*
 * Turns a command string and the form of its parameters into the simulator command object that
 * executes it. There are four Create overloads, one for each parameter form: none, a token list,
 * keyed data, or a single string. Each overload accepts only the commands listed in its switch. A
 * command arriving in a different form gets the same unsupported error as an unknown command; for
 * example, SetValue passed as a token list is rejected. The single-string overload accepts no
 * command at all.
 */
using System.Collections.Generic;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Creates the simulator's command objects for the commands the parser reads from the command channel.
    /// A command the simulator does not answer raises an "unsupported command" error, which the interpreter
    /// returns to the client.
    /// </summary>
    public class CSimCommandFactory : ICommandFactory
    {
        /// <summary>
        /// Handles commands sent without parameters; ping, battery and temperature get an empty
        /// token list so that CSimCmdSystem uses its list constructor.
        /// </summary>
        public CCmd Create(string commandStr)
        {
            ECommand command = GetCommand(commandStr);
            switch (command)
            {
                case ECommand.Ping:
                case ECommand.GetBattery:
                case ECommand.GetTemperature:
                    return new CSimCmdSystem(commandStr, command, new List<CToken>());
                case ECommand.PowerOff:
                    return new CSimCmdPowerOff(commandStr, command);
                case ECommand.MeasureIncline:
                case ECommand.MeasureAngle:
                case ECommand.MeasureRawAngle:
                case ECommand.MeasurePolar:
                case ECommand.MeasureRawDistance:
                    return new CSimCmdMeasure(commandStr, command);
                case ECommand.ChangeFace:
                    return new CSimCmdChangeFace(commandStr, command);
                case ECommand.GetFace:
                    return new CSimCmdGetFace(commandStr, command);
                default:
                    throw Unsupported(commandStr);
            }
        }

        /// <summary>
        /// Handles parameters given as an ordered token list; PIN, PUK and the save and calibration
        /// commands share CSimCmdSystem, whose own constructor only passes the parameters on.
        /// </summary>
        public CCmd Create(string commandStr, List<CToken> parameters)
        {
            ECommand command = GetCommand(commandStr);
            switch (command)
            {
                case ECommand.Pin:
                case ECommand.Puk:
                case ECommand.SaveValues:
                case ECommand.SaveUserCalibration:
                case ECommand.ResetUserCalibration:
                    return new CSimCmdSystem(commandStr, command, parameters);
                case ECommand.GetValue:
                    return new CSimCmdGetValue(commandStr, command, parameters);
                case ECommand.LaserMode:
                case ECommand.ImageZoom:
                case ECommand.ImageBrightness:
                case ECommand.PositionDirection:
                    return new CSimCmdSetValue(commandStr, command, parameters);
                case ECommand.LevelMode:
                    // CCmdLevelMode checks its single letter in its constructor, so a bad value
                    // throws from Create itself.
                    return new CCmdLevelMode(commandStr, command, parameters);
                case ECommand.MeasureRawIncline:
                    return new CSimCmdMeasure(commandStr, command, parameters);
                case ECommand.ImageMode:
                    return new CSimCmdSetImageMode(commandStr, command, parameters);
                case ECommand.ImageSnap:
                case ECommand.ImageLevel:
                    return new CSimCmdImageSnap(commandStr, command, parameters);
                case ECommand.PositionVelocity:
                    return new CSimCmdSetPositionVelocity(commandStr, command, parameters);
                case ECommand.PositionGo:
                    return new CSimCmdPositionGo(commandStr, command, parameters);
                case ECommand.PositionStop:
                    return new CSimCmdPositionStop(commandStr, command, parameters);
                default:
                    throw Unsupported(commandStr);
            }
        }

        /// <summary>
        /// Handles parameters keyed by data identifier, and the dictionary is passed to the command
        /// as received.
        /// </summary>
        public CCmd Create(string commandStr, Dictionary<EDataIdentifier, CToken> parameters)
        {
            ECommand command = GetCommand(commandStr);
            switch (command)
            {
                case ECommand.SetValue:
                case ECommand.CalcHeightIndex:
                    return new CSimCmdSystem(commandStr, command, parameters);
                case ECommand.PositionAbsolute:
                    return new CSimCmdPositionAbsolute(commandStr, command, parameters);
                case ECommand.PositionRelative:
                    return new CSimCmdPositionRelative(commandStr, command, parameters);
                default:
                    throw Unsupported(commandStr);
            }
        }

        /// <summary>
        /// No simulator command takes a single string parameter, so this overload always throws.
        /// </summary>
        public CCmd Create(string commandStr, string parameter)
        {
            throw Unsupported(commandStr);
        }

        /// <summary>
        /// Wraps the text in a cmd token at position 0 and reuses that token's own command
        /// conversion.
        /// </summary>
        private static ECommand GetCommand(string commandStr)
        {
            return new CToken(ETokenKind.cmd, commandStr, 0).GetCommandValue();
        }

        /// <summary>
        /// Returns the exception rather than throwing it, so each default case can write throw and
        /// the compiler sees that every path ends.
        /// </summary>
        private static CExceptionCommandInterface Unsupported(string commandStr)
        {
            return new CExceptionCommandInterface(CommandInterface.ID.IdeCommandUnsupported, commandStr, 0);
        }
    }
}
