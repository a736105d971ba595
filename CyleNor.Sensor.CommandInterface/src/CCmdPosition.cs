/*
 * Parses a positioning command's one or two angle parameters into a horizontal and a vertical
 * target, and leaves NaN for any axis that was not given. Callers read AxesToMove to learn which
 * axes carry a target, Angle to fetch each value, and AngleType to learn whether the values are
 * corrected or uncorrected angles. All checks run in the constructor. It throws a command
 * interface exception when the parameter count is wrong or when none of the four angle keys is
 * present.
 */
using System;
using System.Collections.Generic;

using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.CommandInterface
{
    public abstract class CCmdPosition
        : CCmd
    {
        /// <summary>
        /// Stays NaN unless the constructor reads Hz or NiHz, and NaN means the horizontal axis is
        /// not moved.
        /// </summary>
        private double _HzAngle;
        protected double _VAngle;
        private EPositionAngle _AngleType;

        /// <summary>
        /// Returns the stored target, which is NaN when that axis was not given; any axis value
        /// other than Horizontal or Vertical throws ArgumentOutOfRangeException.
        /// </summary>
        public double Angle(EPositionAxis p_Axis)
        {
            double l_Angle;
            switch (p_Axis)
            {
                case EPositionAxis.Horizontal:
                    l_Angle = _HzAngle;
                    break;
                case EPositionAxis.Vertical:
                    l_Angle = _VAngle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("p_Axis", p_Axis, "must be either " + Enum.GetName(typeof(EPositionAxis), EPositionAxis.Horizontal) + " or " + Enum.GetName(typeof(EPositionAxis), EPositionAxis.Vertical));
            }
            return l_Angle;
        }
        /// <summary>
        /// Builds a new list on each read, with Horizontal before Vertical; for example, a command
        /// given only NiV yields just [Vertical].
        /// </summary>
        public List<EPositionAxis> AxesToMove
        {
            get
            {
                List<EPositionAxis> l_AxesToMove = new List<EPositionAxis>();
                if (!double.IsNaN(_HzAngle))
                {
                    l_AxesToMove.Add(EPositionAxis.Horizontal);
                }
                if (!double.IsNaN(_VAngle))
                {
                    l_AxesToMove.Add(EPositionAxis.Vertical);
                }
                return l_AxesToMove;
            }
        }
        public EPositionAngle AngleType
        {
            get { return _AngleType; }
        }

        public CCmdPosition(string p_CommandStr, ECommand p_Command, Dictionary<EDataIdentifier, CToken> p_Params)
            : base(p_CommandStr, p_Command, p_Params)
        {
            // Both angles start as NaN so that an axis missing from the parameters stays marked as
            // not to move.
            _HzAngle = double.NaN;
            _VAngle = double.NaN;

            // Only one or two parameters pass; with two, a second key outside the four angle keys
            // is accepted and then ignored.
            if (p_Params.Count > 2 || p_Params.Count < 1)
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterCount, p_Params.ToString(), 0);
            }

            if (!p_Params.ContainsKey(EDataIdentifier.Hz)
                && !p_Params.ContainsKey(EDataIdentifier.V)
                && !p_Params.ContainsKey(EDataIdentifier.NiHz)
                && !p_Params.ContainsKey(EDataIdentifier.NiV)
                )
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidDataId, p_Params.ToString(), 0);
            }

            //type of angle
            if (p_Params.ContainsKey(EDataIdentifier.Hz))
            {
                // Hz takes precedence over NiHz, so when both are present NiHz is never read.
                _HzAngle = p_Params[EDataIdentifier.Hz].GetDoubleValue();
                _AngleType = EPositionAngle.Corrected;
            }
            else if (p_Params.ContainsKey(EDataIdentifier.NiHz))
            {
                _HzAngle = p_Params[EDataIdentifier.NiHz].GetDoubleValue();
                _AngleType = EPositionAngle.NotCorrected;
            }

            // The vertical keys are read after the horizontal ones, so when both axes are given
            // the vertical key decides AngleType; for example, Hz 1.2 with NiV 0.5 stores 1.2 and
            // 0.5 and ends as NotCorrected.
            if (p_Params.ContainsKey(EDataIdentifier.V))
            {
                _VAngle = p_Params[EDataIdentifier.V].GetDoubleValue();
                _AngleType = EPositionAngle.Corrected;
            }
            else if (p_Params.ContainsKey(EDataIdentifier.NiV))
            {
                _VAngle = p_Params[EDataIdentifier.NiV].GetDoubleValue();
                _AngleType = EPositionAngle.NotCorrected;
            }
        }
    }
}
