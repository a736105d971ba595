/*
 * Assembles a CSensorDirection from identifier/token pairs. The constructor creates an empty
 * object, and each Consolidate call writes the one field chosen by the identifier. GetResult then
 * hands the object over. Numeric values pass through GetValue, which accepts real or integer
 * tokens as double. The compensator state is read straight as an integer. An unknown identifier or
 * a non-numeric token raises CExceptionCommandInterface.
 */
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;

namespace CyleNor.Sensor.CommandInterface
{
    class CDirectionBuilder : IResultBuilder
    {
        private CSensorDirection _Direction;
        /// <summary>
        /// Constructs the builder for CDirection output.
        /// Sets refence to a new value object
        /// </summary>
        public CDirectionBuilder()
        {
            _Direction = new CSensorDirection();
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public object GetResult()
        {
            // The field is cleared once the object is handed out, so the builder yields its result
            // only once. Every Consolidate call must come before GetResult, and a second GetResult
            // returns null.
            CSensorDirection temp = _Direction;
            _Direction = null;
            return temp;
        }
        /// <summary>
        /// Implements IResultBuilder
        /// </summary>
        public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
        {
            // A repeated identifier overwrites the earlier value, so the last token wins; the
            // order of different identifiers does not matter.
            switch (p_Id)
            {
                case EDataIdentifier.Hz:
                    _Direction.Hz = GetValue(p_Token);
                    break;
                case EDataIdentifier.V:
                    _Direction.V = GetValue(p_Token);
                    break;
                case EDataIdentifier.NiHz:
                    _Direction.NiHz = GetValue(p_Token);
                    break;
                case EDataIdentifier.NiV:
                    _Direction.NiV = GetValue(p_Token);
                    break;
                case EDataIdentifier.IState:
                    // The state skips GetValue and its kind check and is read directly as an
                    // integer.
                    int result = p_Token.GetIntValue();
                    _Direction.CompensatorState = result;
                    break;
                default:
                    // Any identifier other than the five handled above is rejected, with its enum
                    // name as the message argument.
                    throw new CExceptionCommandInterface(ID.IdeInvalidDataId, Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
            }
        }

        #region Private methods
        /// <summary>
        /// An integer token 12 becomes 12.0 and a real 12.5 stays 12.5; any other token kind is
        /// rejected with its kind name.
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
