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
      return _Value;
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
        case EDataIdentifier.MeasuredPrismType:
        case EDataIdentifier.ReflectorType:
        case EDataIdentifier.ReflectorTypeM50:
        case EDataIdentifier.RawCompensatorRhoCorrection:
        case EDataIdentifier.RawCompensatorRhoCorrectionRot:
        case EDataIdentifier.EdmMaxSignal:
        case EDataIdentifier.EdmMinSignal:
        case EDataIdentifier.EdmModeCommand:
          _Value = p_Token.GetIntValue();
          break;
        case EDataIdentifier.InternalEdmLaserPower:
          _Value = p_Token.GetIntValue();
          break;
        case EDataIdentifier.ExternalPowerStatus:
        case EDataIdentifier.ScreenTrackingStatus:
        case EDataIdentifier.ScreenTrackingModel:
        case EDataIdentifier.SoftwareVersion:
        case EDataIdentifier.OutputStatus:
        case EDataIdentifier.InputStatus:
        case EDataIdentifier.SensorDeviceType:
          _Value = p_Token.GetStringValue();
          break;

        case EDataIdentifier.WeatherPressure:
        case EDataIdentifier.WeatherHum:
        case EDataIdentifier.CoordRefractionIndex:
        case EDataIdentifier.CoordRefractionScale:
        case EDataIdentifier.Tilt_Hz:
        case EDataIdentifier.Tilt_L:
        case EDataIdentifier.TempMin:
        case EDataIdentifier.TempMax:
        case EDataIdentifier.TempCrit:
        case EDataIdentifier.AtrXmin:
        case EDataIdentifier.AtrXmax:
        case EDataIdentifier.DiagnosticTemperature:
        case EDataIdentifier.PowerBatteryVoltage:
        case EDataIdentifier.LightBatteryVoltage:
        case EDataIdentifier.FaceDetectionForwardReverse:
        case EDataIdentifier.FaceDetectionLeftRight:
        case EDataIdentifier.DeltaAngle:
        case EDataIdentifier.CentrDist:
        case EDataIdentifier.RefCentrDist:
        case EDataIdentifier.BlinkIntensity:
        case EDataIdentifier.ExposureTime:
        case EDataIdentifier.ZeroDriftCorrection:
        case EDataIdentifier.ZeroDriftCorrectionRot:
        case EDataIdentifier.BatteryCurrent:
        case EDataIdentifier.BatteryCapacityDesign:
        case EDataIdentifier.BatteryCapacityFull:
        case EDataIdentifier.BatteryCapacityWarning:
        case EDataIdentifier.BatteryTemperature:
        case EDataIdentifier.BatteryCycleCount:
        case EDataIdentifier.EdmLaserPowerOK:
        case EDataIdentifier.EdmLaserPower:
        case EDataIdentifier.SartAlpha:
        case EDataIdentifier.StartBeta:
        case EDataIdentifier.ReflectorXSize:
        case EDataIdentifier.ReflectorYSize:
        case EDataIdentifier.ReflectorWSize:
        case EDataIdentifier.Diagnostic_1:
        case EDataIdentifier.Diagnostic_2:
        case EDataIdentifier.Diagnostic_3:
        case EDataIdentifier.Diagnostic_4:

          _Value = p_Token.GetDoubleValue();
          break;
        case EDataIdentifier.SensorFace:
          _Value = (EPositionFace)p_Token.GetIntValue();
          break;
      default:
          throw new CExceptionCommandInterface(
            (UInt32)ED3ddMessageID.SensorQueryUnknownIdentifier,
            Enum.GetName(typeof(EDataIdentifier), p_Id));
      }
    } // Consolidate

    #endregion
  } // CGenericBuilder
}
