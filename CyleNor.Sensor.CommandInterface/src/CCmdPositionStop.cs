using System.Collections.Generic;
using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// position stop payload command class.
    /// </summary>
    public abstract class CCmdPositionStop : CCmdAxis
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_CommandStr"></param>
        /// <param name="p_Command"></param>
        /// <param name="p_Params"></param>
        public CCmdPositionStop(string p_CommandStr, ECommand p_Command, List<CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
        }

        /// <summary>
        /// Define payload command action.
        /// </summary>
        /// <param name="p_Context"></param>
        /// <returns></returns>
        public override CMessage Execute(StateMachineContext p_Context)
        {
            // at this time: Dummy action.
            return new CMessage("ps: !", string.Empty);
        }
    }
}
