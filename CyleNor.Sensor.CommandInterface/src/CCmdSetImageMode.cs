/*
 * Parses the image mode command's single parameter into a live image setting, which the
 * constructor validates before anything runs. Execute here only acknowledges the command, and the
 * parsed setting is exposed through ImageMode.
 */
using System.Collections.Generic;

using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdSetImageMode
        : CCmd
    {
        private EImageMode _ImageMode;

        public EImageMode ImageMode { get { return _ImageMode; } }

        public CCmdSetImageMode(string p_CommandStr, ECommand p_Command, List<CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
            // Exactly one token is accepted; zero tokens or two tokens raise an invalid parameter
            // count error.
            if (p_Params.Count != 1)
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterCount, p_Params.ToString(), 0);
            }

            CToken l_Token = p_Params[0];

            // The token must be of the cmd kind, so a number or any other kind of token is
            // rejected before its text is compared.
            if (l_Token.Kind != ETokenKind.cmd)
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterType, p_Params.ToString(), 0);
            }

            // The comparison is case-sensitive: "S" disables and "R" enables the live image, while
            // "s" or any other text raises an invalid parameter value error.
            if (l_Token.GetStringValue().Equals("S"))
            {
                _ImageMode = EImageMode.LiveImageDisabled;
            }
            else if (l_Token.GetStringValue().Equals("R"))
            {
                _ImageMode = EImageMode.LiveImageEnabled;
            }
            else
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, p_Params.ToString(), 0);
            }
        }

        //override this in the hardware dependent classes
        public override CMessage Execute(StateMachineContext p_Context)
        {
            // Replies with the fixed acknowledgement "im: !" and an empty second part, without
            // applying ImageMode to anything.
            return new CMessage("im: !", string.Empty);
        }
    }
}
