/*
 * Reads the axis selector shared by axis-based payload commands. After the base command is built,
 * the constructor demands one or two tokens, the first of cmd kind, and maps its letter to an
 * EPositionAxis. Any other count, kind or letter throws CExceptionCommandInterface, so no instance
 * is left without an axis. The position go, stop and velocity commands inherit this check.
 */
using System;
using System.Collections.Generic;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// axis payload command class.
    /// </summary>
    public abstract class CCmdAxis : CCmd
    {
        /// <summary>
        /// axis
        /// </summary>
        private EPositionAxis _Axis;

        /// <summary>
        /// axis
        /// </summary>
        public EPositionAxis Axis
        {
            get
            {
                return _Axis;
            }
            set
            {
                // The setter skips the letter check that the constructor applies.
                _Axis = value;
            }
        }
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_CommandStr"></param>
        /// <param name="p_Command"></param>
        /// <param name="p_Params"></param>
        public CCmdAxis(string p_CommandStr, ECommand p_Command, List<CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
            // check number of params
            if (p_Params.Count < 1 || p_Params.Count > 2)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterCount, p_Params.ToString(), 0);
            }
            // check params
            CToken l_Token = p_Params[0];
            // Only the first token is examined here; a second token is left to subclasses, as the
            // velocity command reads its integer from it.
            if (l_Token.Kind != ETokenKind.cmd)
            {
                // Raise exception
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterType, p_Params.ToString(), 0);
            }
            // Axis?
            if (l_Token.GetStringValue().Equals("H"))
            {
                _Axis = EPositionAxis.Horizontal;
            }
            else
            {
                // Matching is exact and case-sensitive: "V" gives Vertical, while "v" or "VB"
                // falls through to IdeInvalidParameterValue.
                if (l_Token.GetStringValue().Equals("V"))
                {
                    _Axis = EPositionAxis.Vertical;
                }
                else
                {
                    if (l_Token.GetStringValue().Equals("B"))
                    {
                        _Axis = EPositionAxis.Both;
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
