#region Included Namespaces
using System;
using System.Collections.Generic;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.ExceptionManagement;
#endregion

namespace CyleNor.Sensor.CommandInterface
{
  /// <summary>
  /// Ergebnisverpacker Status Motoren.
  /// </summary>
  class CMotorStatusBuilder : IResultBuilder
  {
    #region private members

    #region private variables

    private List<EAxisState> _States;

    #endregion

    #endregion

    #region constructors

    /// <summary>
    /// Initialisiere die Instanz des Verpackers.
    /// </summary>
    public CMotorStatusBuilder()
      : base()
    {
      _States = new List<EAxisState>();
    } // MotorStatus

    #endregion

    #region public methods
    /// <summary>
    /// Ermittle das Ergebnis.
    /// </summary>
    /// <returns>Das Ergebnisobjekt.</returns>
    public object GetResult()
    {
      List<EAxisState> lResult = _States;
      _States = null;
      return lResult;
    } // GetResult

    /// <summary>
    /// Konsolidiere das zu verpackende Ergebnis.
    /// </summary>
    /// <param name="p_Id">Identifier des Resultats.</param>
    /// <param name="p_Token">Das zuverpakende Result in Form eines Toke.</param>
    public void Consolidate(EDataIdentifier p_Id, CToken p_Token)
    {
      EAxisState lState;
      switch (p_Id)
      {
        case EDataIdentifier.HzMotStat:
        case EDataIdentifier.VMotStat:
          lState = (EAxisState)p_Token.GetIntValue();
          _States.Add(lState);
          break;
        default:
          throw new CExceptionCommandInterface(
            ID.IdeInvalidDataId,
            Enum.GetName(typeof(EDataIdentifier), p_Id), 0); ;
      }
    } // Consolidate
    #endregion
  } // CMotorStatusBuilder
}
