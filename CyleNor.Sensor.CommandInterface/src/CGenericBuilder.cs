/*
 * Turns one token into a boxed value whose type is picked by the data identifier: an int, a
 * string, a double or an EPositionFace. A caller passes tokens through Consolidate and then reads
 * the value with GetResult. There is no constructor that sets the value, so it is null until the
 * first accepted token. Identifiers outside the listed groups raise a CExceptionCommandInterface
 * carrying the identifier's enum name.
 */
#region Included Namespaces
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.ExceptionManagement;
#endregion

namespace CyleNor.Sensor.CommandInterface
{
  /// <summary>
  /// Ergebnisverpacker für ein in ein Objekt zu verpackendes Token.
  /// </summary>
  internal class CGenericBuilder : IResultBuilder
  {
    #region private members

    #region private variables

    /// <summary>
    /// Holds only the latest converted value; each accepted Consolidate call overwrites it, so
    /// several tokens in a row leave just the last one.
    /// </summary>
    private object _Value;

    #endregion

    #endregion


    #region constructors

    #endregion

    #region public methods

    /// <summary>
    /// Ermittle das Ergebnis.
    /// </summary>
    /// <returns>Das Ergebnisobjekt.</returns>
    public object GetResult()
    {
      // Returns the value without resetting it, so repeated calls give the same object and further
      // Consolidate calls still work; the result is null if no token was accepted yet.
      return _Value;
    } // GetResult

    /// <summary>
    /// Konsolidiere das zu verpackende Ergebnis.
    /// </summary>
    /// <param name="p_Id">Identifier des Resultats.</param>
    /// <param name="p_Token">Das zuverpakende Result in Form eines Toke.</param>
    public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
    {
      // The identifier alone decides which token getter is called; the token's own kind is not
      // checked here, so any mismatch is left to the CToken getter.
      switch (p_Id)
      {
        case EDataIdentifier.TcpCmdPort:
        case EDataIdentifier.TcpEvtPort:
        case EDataIdentifier.UdpCmdPort:
        case EDataIdentifier.SN:
        case EDataIdentifier.Equipment:
        case EDataIdentifier.WlanChn:
        case EDataIdentifier.WlanChannel:
        case EDataIdentifier.TiltSensitivityMode:
        case EDataIdentifier.SysErr:
        case EDataIdentifier.SysWarn:
          _Value = p_Token.GetIntValue();
          break;
        // Pin, Puk and PinState are also read with GetIntValue, so they reach the caller as a
        // boxed int, the same as the group above.
        case EDataIdentifier.Pin:
        case EDataIdentifier.Puk:
        case EDataIdentifier.PinState:
          _Value = p_Token.GetIntValue();
          break;
        case EDataIdentifier.IpAddr:
        case EDataIdentifier.Device:
        case EDataIdentifier.Rev:
        case EDataIdentifier.SwName:
        case EDataIdentifier.SwVers:
        case EDataIdentifier.PDate:
        case EDataIdentifier.EdmVersion:
          _Value = p_Token.GetStringValue();
          break;

        // Every identifier in this group is read with GetDoubleValue, so GetResult returns a boxed
        // double for each of them.
        case EDataIdentifier.HTime:
        case EDataIdentifier.Hz:
        case EDataIdentifier.V:
        case EDataIdentifier.NiHz:
        case EDataIdentifier.NiV:
        case EDataIdentifier.HzRaw:
        case EDataIdentifier.VRaw:
        case EDataIdentifier.Dist:
        case EDataIdentifier.HzTemp:
        case EDataIdentifier.VTemp:
        case EDataIdentifier.EdmTemp:
        case EDataIdentifier.BatV:
        case EDataIdentifier.IHz:
        case EDataIdentifier.ILen:
        case EDataIdentifier.ICross:
        case EDataIdentifier.ILRaw:
        case EDataIdentifier.ICRaw:
        case EDataIdentifier.Hz2:
        case EDataIdentifier.V2:
        case EDataIdentifier.HzRaw2:
        case EDataIdentifier.VRaw2:
        case EDataIdentifier.VIndTk:
        case EDataIdentifier.CollTk:
        case EDataIdentifier.RefT:
        case EDataIdentifier.VInd:
        case EDataIdentifier.VRange:
        case EDataIdentifier.Coll20:
        case EDataIdentifier.TiltAxis:
        case EDataIdentifier.HzOffset:
        case EDataIdentifier.PpmA:
        case EDataIdentifier.PpmU:
        case EDataIdentifier.AOffset:
        case EDataIdentifier.DOffset:
        case EDataIdentifier.AddConst:
        case EDataIdentifier.UsrVInd:
        case EDataIdentifier.UsrColl:
        case EDataIdentifier.UsrTiltAxis:
        case EDataIdentifier.CamLasX:
        case EDataIdentifier.CamLasY:
        case EDataIdentifier.UsrCamLasX:
        case EDataIdentifier.UsrCamLasY:

          _Value = p_Token.GetDoubleValue();
          break;
        case EDataIdentifier.Face:
          // The int is cast directly to EPositionFace, so the result is boxed as that enum type
          // and not as an int.
          _Value = (EPositionFace)p_Token.GetIntValue();
          break;
      default:
          // The detail text is the enum member's name; for a number with no matching member,
          // Enum.GetName returns null.
          throw new CExceptionCommandInterface(
            ID.IdeInvalidDataId,
            Enum.GetName(typeof(EDataIdentifier), p_Id), 0);
      }
    } // Consolidate

    #endregion
  } // CGenericBuilder
}
