/*
 * Assembles a CSensorIncline from identifier/token pairs. The constructor passes the raw-values
 * flag to the new object, and each Consolidate call fills one field. GetResult hands the object
 * over once. ILen and ILRaw write the same field, as do ICross and ICRaw, so the builder makes no
 * distinction between them. Only the flag given at construction is stored on the object.
 */
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;
namespace CyleNor.Sensor.CommandInterface
{
    class CInclineBuilder : IResultBuilder
    {
        private CSensorIncline _Incline;
        /// <summary>
        /// Constructs the builder for CSensorIncline output.
        /// Sets refence to a new value object
        /// </summary>
        public CInclineBuilder(bool p_RawValues)
        {
            _Incline = new CSensorIncline(p_RawValues);
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public object GetResult()
        {
            // After this the field is null, so a second GetResult returns null and any further
            // values need a new builder.
            CSensorIncline temp = _Incline;
            _Incline = null;
            return temp;
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
        {
            switch (p_Id)
            {
                case EDataIdentifier.IHz:
                    _Incline.IHz = GetValue(p_Token);
                    break;
                case EDataIdentifier.ILen:
                // Both identifiers write ILen; if both arrive, the later token replaces the
                // earlier one.
                case EDataIdentifier.ILRaw:
                    _Incline.ILen = GetValue(p_Token);
                    break;
                case EDataIdentifier.ICross:
                case EDataIdentifier.ICRaw:
                    _Incline.ICross = GetValue(p_Token);
                    break;
                case EDataIdentifier.IState:
                    // The state is read directly as an integer and does not go through GetValue's
                    // kind check.
                    int result = p_Token.GetIntValue();
                    _Incline.CompensatorState = result;
                    break;
                default:
                    // Identifiers such as Hz or V that this builder does not handle are rejected,
                    // with their enum name as the message argument.
                    throw new CExceptionCommandInterface(ID.IdeInvalidDataId, Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
            }
        }

        #region Private methods
        /// <summary>
        /// Real tokens are used as given and integer tokens widen to double, so 3 becomes 3.0; any
        /// other kind throws.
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
                result = p_Token.GetIntValue();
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
