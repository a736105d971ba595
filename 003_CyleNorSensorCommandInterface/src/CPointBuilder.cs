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
            return _Position;
        }

        public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
        {
            switch (p_Id)
            {
              case EDataIdentifier.TMC_POS_SCREEN:
              case EDataIdentifier.TMC_POS_CENTERED :
                _Position.X = GetValue(p_Token);
                    break;
              case EDataIdentifier.TMC_POS_SCREEN_Y:
              case EDataIdentifier.TMC_POS_CENTERED_Y :
                    _Position.Y = GetValue(p_Token);
                    break;
                default:
                    throw new CExceptionCommandInterface((uint)SSSensorHost.EResult.HOST_PARAMETER_MISSING, Enum.GetName(typeof(EDataIdentifier), p_Id));
            }
        }

        #region Private methods
        private int GetValue(CToken p_Token)
        {
            int result;
            if (p_Token.Kind == ETokenKind.real)
            {
                result = (int)Math.Round(p_Token.GetDoubleValue(), 0, MidpointRounding.AwayFromZero);
            }
            else if (p_Token.Kind == ETokenKind.integer)
            {
                result = p_Token.GetIntValue();
            }
            else
            {
                throw new CExceptionCommandInterface((uint)SSSensorHost.EResult.HOST_PARAMETER_TYPE_ERROR, Enum.GetName(typeof(ETokenKind), p_Token.Kind));
            }
            return result;
        }
        #endregion
    }
}
