/*
 * Base for image commands that checks the command and reads an image resolution letter. The
 * constructor accepts only ImageLevel or ImageSnap, exactly one cmd-kind token, and one of the
 * letters V, L, N, H or M. Each failure throws CExceptionCommandInterface with IdeInvalidCommand,
 * IdeInvalidParameterCount, IdeInvalidParameterType or IdeInvalidParameterValue. The resolution
 * has only a getter, so it is fixed once construction succeeds.
 */
using System;
using System.Collections.Generic;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdImageSnap : CCmd
    {
        /// <summary>
        /// image resolution
        /// </summary>
        private EImageResolution _ImageResolution;

        public EImageResolution ImageResolution
        {
            get
            {
                return _ImageResolution;
            }
        }

        public CCmdImageSnap(string p_CommandStr, ECommand p_Command, List<CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
            // The base constructor has already run with these arguments. This check rejects any
            // other command value, such as a position command, before the parameters are looked
            // at.
            if ((p_Command != ECommand.ImageLevel) &&
                (p_Command != ECommand.ImageSnap))
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidCommand, p_CommandStr, 0);
            }

            // check number of params
            if (p_Params.Count != 1)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterCount, p_Params.ToString(), 0);
            }

            // image resolution
            CToken l_Token = p_Params[0];
            if (l_Token.Kind != ETokenKind.cmd)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterType, p_Params.ToString(), 0);
            }

            // Letters compare case-sensitively: for example, the token "N" sets Normal, while "n"
            // or "X" reaches the final throw with IdeInvalidParameterValue.
            if (l_Token.GetStringValue().Equals("V"))
            {
                _ImageResolution = EImageResolution.ViewFinder;
            }
            else
            {
                if (l_Token.GetStringValue().Equals("L"))
                {
                    _ImageResolution = EImageResolution.Low;
                }
                else
                {
                    if (l_Token.GetStringValue().Equals("N"))
                    {
                        _ImageResolution = EImageResolution.Normal;
                    }
                    else
                    {
                        // Here "H" selects High resolution, unlike the axis commands, where the
                        // same letter selects Horizontal.
                        if (l_Token.GetStringValue().Equals("H"))
                        {
                            _ImageResolution = EImageResolution.High;
                        }
                        else
                        {
                            if (l_Token.GetStringValue().Equals("M"))
                            {
                                _ImageResolution = EImageResolution.Mega;
                            }
                            else
                            {
                                // Raise exception
                                throw new CExceptionCommandInterface(ID.IdeInvalidParameterValue, p_Params.ToString(), 0);
                            }
                        }
                    }
                }
            }
        }
    }
}
