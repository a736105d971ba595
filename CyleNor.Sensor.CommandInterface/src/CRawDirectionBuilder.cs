/*
 * Collects the raw horizontal and vertical readings into one CSensorRawDirection. Each Consolidate
 * call fills one of the two fields from a real or integer token, and GetResult hands over the
 * object and clears the field. Because the field is null after GetResult, a later Consolidate call
 * would hit a null reference, so each result needs a new builder.
 */
#region Included Namespaces
using System;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;

#endregion

namespace CyleNor.Sensor.CommandInterface
{
  /// <summary>
  /// Ergebnisverpacker für rohe Richtung.
  /// </summary>
  internal class CRawDirectionBuilder : IResultBuilder
  {
    #region private members

    #region private variables

    /// <summary>
    /// Created in the constructor and owned by the builder until GetResult; a field that no token
    /// sets keeps the value CSensorRawDirection's constructor gave it.
    /// </summary>
    private CSensorRawDirection _RawDirection;

    #endregion

    #endregion

    #region constructors

    /// <summary>
    /// Initialisiere die Instanz des Verpackers.
    /// </summary>
    public CRawDirectionBuilder()
      : base()
    {
      _RawDirection = new CSensorRawDirection();
    } // RawDirection

    #endregion

    #region public methods
    /// <summary>
    /// Ermittle das Ergebnis.
    /// </summary>
    /// <returns>Das Ergebnisobjekt.</returns>
    public object GetResult()
    {
      CSensorRawDirection lResult = _RawDirection;
      // Clearing the field passes ownership to the caller, so this builder can no longer change
      // the returned instance.
      _RawDirection = null;
      return lResult;
    } // GetResult

    /// <summary>
    /// Konsolidiere das zu verpackende Ergebnis.
    /// </summary>
    /// <param name="p_Id">Identifier des Resultats.</param>
    /// <param name="p_Token">Das zuverpakende Result in Form eines Toke.</param>
    public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
    {
      switch (p_Id)
      {
        case EDataIdentifier.HzRaw:
          // Both real and integer tokens are accepted, so a reading such as 12 sent without a
          // decimal point is stored as 12.0.
          if (p_Token.Kind == ETokenKind.real)
          {
            _RawDirection.RawHz = p_Token.GetDoubleValue();
          }
          else if (p_Token.Kind == ETokenKind.integer)
          {
            _RawDirection.RawHz = (Double)p_Token.GetIntValue();
          }
          else
          {
            // Any other token kind is rejected, with the kind's enum name as the detail text.
            throw new CExceptionCommandInterface(
              ID.IdeInvalidParameterType,
              Enum.GetName(typeof(ETokenKind), p_Token.Kind), 0);
          }

          break;
        // Same kind handling as HzRaw, but the value is stored in RawV.
        case EDataIdentifier.VRaw:
          if (p_Token.Kind == ETokenKind.real)
          {
            _RawDirection.RawV = p_Token.GetDoubleValue();
          }
          else if (p_Token.Kind == ETokenKind.integer)
          {
            _RawDirection.RawV = (Double)p_Token.GetIntValue();
          }
          else
          {
            throw new CExceptionCommandInterface(
              ID.IdeInvalidParameterType,
              Enum.GetName(typeof(ETokenKind), p_Token.Kind), 0);
          }

          break;
        default:
          // Only HzRaw and VRaw are valid here; any other identifier raises an invalid data id
          // error.
          throw new CExceptionCommandInterface(
            ID.IdeInvalidDataId,
            Enum.GetName(typeof(EDataIdentifier), p_Id), 0); ;
      }
    } // Consolidate
    #endregion
  } // CRawDirectionBuilder
}
