#region Included Namespaces
using System;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

#endregion

namespace CyleNor.Sensor.CommandInterface
{
  /// <summary>
  /// Ergebnisverpacker Sensor BAtterie.
  /// </summary>
  class CBatteryStateBuilder : IResultBuilder
  {
    #region private members

    #region private variables

    private CSensorBatteryState _BatteryState;

    #endregion

    #endregion

    #region constructors

    /// <summary>
    /// Initialisiere die Instanz des Verpackers.
    /// </summary>
    public CBatteryStateBuilder()
      : base()
    {
      _BatteryState = new CSensorBatteryState();
    } // BatteryState

    #endregion

    #region public methods
    /// <summary>
    /// Ermittle das Ergebnis.
    /// </summary>
    /// <returns>Das Ergebnisobjekt.</returns>
    public object GetResult()
    {
      CSensorBatteryState lResult = _BatteryState;
      _BatteryState = null;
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
        case EDataIdentifier.BatS:
          _BatteryState.ChargingLevel = p_Token.GetIntValue();
          break;
        case EDataIdentifier.BatV:
          _BatteryState.Voltage = p_Token.GetDoubleValue();
          break;
        default:
          throw new CExceptionCommandInterface(
            ID.IdeInvalidDataId,
            Enum.GetName(typeof(EDataIdentifier), p_Id), 0); ;
      }
    } // Consolidate
    #endregion
  }
}
