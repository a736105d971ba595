/*
 * Collects a System.Drawing.Point from XSpot/XICenter and YSpot/YICenter tokens. Each Consolidate
 * call sets X or Y, rounding real tokens to whole numbers, and GetResult returns the point.
 * Because Point is a struct, a coordinate that was never received stays 0, and GetResult boxes a
 * copy.
 */
using System;
using CyleNor.Sensor.HardwareInterface;
using System.Drawing;

namespace CyleNor.Sensor.CommandInterface
{
    class CPointBuilder : IResultBuilder
    {
        private Point _Position;

        /// <returns>Point</returns>
        public object GetResult()
        {
            // The field is not reset, so repeated calls return the same current coordinates.
            return _Position;
        }

        public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
        {
            switch (p_Id)
            {
              // XSpot and XICenter both write X, and the Y pair both write Y; a later token
              // replaces an earlier one.
              case EDataIdentifier.XSpot:
              case EDataIdentifier.XICenter :
                _Position.X = GetValue(p_Token);
                    break;
              case EDataIdentifier.YSpot:
              case EDataIdentifier.YICenter :
                    _Position.Y = GetValue(p_Token);
                    break;
                default:
                    throw new CExceptionCommandInterface(ID.IdeInvalidDataId, Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
            }
        }

        #region Private methods
        private int GetValue(CToken p_Token)
        {
            int result;
            if (p_Token.Kind == ETokenKind.real)
            {
                // Midpoints round away from zero: 2.5 gives 3, -2.5 gives -3 and 2.4 gives 2.
                result = (int)Math.Round(p_Token.GetDoubleValue(), 0, MidpointRounding.AwayFromZero);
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
