#region Included Namespaces
using System;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

#endregion

namespace CyleNor.Sensor.CommandInterface
{
  /// <summary>
  /// Ergebnisverpacker Sensor Temperaturen.
  /// </summary>
  class CSensorTemperaturesBuilder : IResultBuilder
  {
    #region private members

    #region private variables

    private CSensorTemperatures _Temperatures;

    #endregion

    #endregion

    #region constructors

    /// <summary>
    /// Initialisiere die Instanz des Verpackers.
    /// </summary>
    public CSensorTemperaturesBuilder()
      : base()
    {
      _Temperatures = new CSensorTemperatures();
    } // SensorTemperatures

    #endregion

    #region public methods
    /// <summary>
    /// Ermittle das Ergebnis.
    /// </summary>
    /// <returns>Das Ergebnisobjekt.</returns>
    public object GetResult()
    {
      CSensorTemperatures lResult = _Temperatures;
      _Temperatures = null;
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
        case EDataIdentifier.HzTemp:
          _Temperatures.HzSensor = p_Token.GetDoubleValue();
          break;
        case EDataIdentifier.VTemp:
          _Temperatures.VSensor = p_Token.GetDoubleValue();
          break;
        case EDataIdentifier.EdmTemp:
          _Temperatures.EdmSensor = p_Token.GetDoubleValue();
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
