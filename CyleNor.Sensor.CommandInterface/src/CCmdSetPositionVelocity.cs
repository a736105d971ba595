using System.Collections.Generic;
using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// set position velocity payload command class.
    /// </summary>
    public abstract class CCmdSetPositionVelocity : CCmdAxis
    {
        private int _Velocity;

        public int Velocity
        {
            get
            {
                return _Velocity;
            }
            set
            {
                _Velocity = value;
            }
        }


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_CommandStr"></param>
        /// <param name="p_Command"></param>
        /// <param name="p_Params"></param>
        public CCmdSetPositionVelocity(string p_CommandStr, ECommand p_Command, List<CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
            // check number of params
            if (p_Params.Count != 2)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterCount, p_Params.ToString(), 0);
            }

            //     _Axis               _Velocity
            // ex. p_Params[0] p_Params[1]
            //     "H"         12345

            // check param1 "_Velocity"
            CToken l_Token = (CToken)p_Params[1];
            if (l_Token.Kind != ETokenKind.integer)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterType, p_Params.ToString(), 0);
            }
            _Velocity = l_Token.GetIntValue();
        }

        /// <summary>
        /// Define payload command action.
        /// </summary>
        /// <param name="p_Context"></param>
        /// <returns></returns>
        public override CMessage Execute(StateMachineContext p_Context)
        {
            // at this time: Dummy action.
            return new CMessage("pv: !", string.Empty);
        }
    }
}
