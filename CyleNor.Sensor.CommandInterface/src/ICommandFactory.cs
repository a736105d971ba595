/*
 * Declares building a command from a command string alone or with parameters: an ordered token
 * list, tokens keyed by data identifier, or one string.
 */
using System.Collections.Generic;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// Interface for a command factory.
    /// </summary>
    public interface ICommandFactory
    {
        CCmd Create(string p_CommandStr);
        CCmd Create(string p_CommandStr, List<CToken> p_Params);
        CCmd Create(string p_CommandStr, Dictionary<EDataIdentifier, CToken> p_Params);
        CCmd Create(string p_CommandStr, string p_Param);
    }
}
