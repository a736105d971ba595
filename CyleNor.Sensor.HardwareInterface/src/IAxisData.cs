using System;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <summary>
  /// interface for getting customer information from the sensor data object
  /// </summary>
  public interface IAxisData
  {
    #region Properties

    /// <summary>
    /// Axis for which the data is valid
    /// </summary>
    EPositionAxis Axis { get; }

    /// <summary>
    /// actual axis angle
    /// </summary>
    Double Angle { get; }

    /// <summary>
    /// uncorrected axis angle
    /// </summary>
    Double NiAngle { get; }

    /// <summary>
    /// Current positioning direction of the axis
    /// </summary>
    EPositionDirection Direction { get; }

    /// <summary>
    /// Velocity (0..100%)
    /// </summary>
    Int32 Velocity { get; }

    /// <summary>
    /// state of axis motor
    /// </summary>
    EAxisState State { get; }

    #endregion Properties
  }
}
