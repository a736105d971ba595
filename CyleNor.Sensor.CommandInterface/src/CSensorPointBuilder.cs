/*
 * Assembles a CSensorPoint from identifier/token pairs. The constructor creates the empty point,
 * each Consolidate call writes the field named by the identifier, and GetResult hands the object
 * over and drops the builder's reference. Hz, V, Dist, NiHz and NiV pass through GetValue, which
 * accepts real or integer tokens as double. IState is stored as the compensator state integer.
 * Fields never received keep whatever the CSensorPoint constructor gave them.
 */
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;
namespace CyleNor.Sensor.CommandInterface
{
    /// <summary>
    /// Builds a CSensorPoint from the received tokens.
    /// </summary>
    class CSensorPointBuilder : IResultBuilder
    {
        private CSensorPoint _SensorPoint;
        /// <summary>
        /// Constructs the builder for CSensorPoint.
        /// Sets refence to a new value object
        /// </summary>
        public CSensorPointBuilder()
        {
            _SensorPoint = new CSensorPoint();
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public object GetResult()
        {
            CSensorPoint temp = _SensorPoint;
            // Clearing the reference makes the builder single-use: a second GetResult returns
            // null, so every Consolidate call must come first.
            _SensorPoint = null;
            return temp; 
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
        {
            // Each identifier sets one field, and a repeated identifier overwrites the earlier
            // value. Dist is the one identifier accepted here beyond those of the direction
            // builder.
            switch (p_Id)
            {
                case EDataIdentifier.Hz:
                    _SensorPoint.Hz = GetValue(p_Token);
                    break;
                case EDataIdentifier.V:
                    _SensorPoint.V = GetValue(p_Token);
                    break;
                case EDataIdentifier.Dist:
                    _SensorPoint.Dist = GetValue(p_Token);
                    break;
                case EDataIdentifier.NiHz:
                    _SensorPoint.NiHz = GetValue(p_Token);
                    break;
                case EDataIdentifier.NiV:
                    _SensorPoint.NiV = GetValue(p_Token);
                    break;
                case EDataIdentifier.IState :
                     // The compensator state bypasses GetValue and is read directly as an integer.
                     int result = p_Token.GetIntValue();
                    _SensorPoint.CompensatorState = result;
                    break;
                default:
                    // Unhandled identifiers throw with their enum name; Enum.GetName yields null
                    // for a numeric value the enum does not define.
                    throw new CExceptionCommandInterface(ID.IdeInvalidDataId, Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
            }
        }

        #region Private methods
        /// <summary>
        /// A real token such as 1.5708 is used as given, an integer token 100 becomes 100.0, and
        /// any other kind throws with its kind name.
        /// </summary>
        private double GetValue(CToken p_Token)
        {
            double result;
            if (p_Token.Kind == ETokenKind.real)
            {
                result = p_Token.GetDoubleValue();
            }
            else if (p_Token.Kind == ETokenKind.integer)
            {
                result =  p_Token.GetIntValue();
            }
            else
            {
                throw new CExceptionCommandInterface(ID.IdeInvalidParameterType, Enum.GetName(typeof(ETokenKind), p_Token.Kind), 0);
            }
            return result;
        }
        #endregion

    }
}
