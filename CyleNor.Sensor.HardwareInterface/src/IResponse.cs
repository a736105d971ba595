using System;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <summary>
  /// Response of the sensor to a command.
  /// </summary>
  public interface IResponse
  {
    /// <summary>
    /// True if the response holds an error.
    /// </summary>
    Boolean IsError { get; }

    /// <summary>
    /// Result value of the command.
    /// </summary>
    Object Result { get; set; }

    /// <summary>
    /// Error code of the response.
    /// </summary>
    Int32 ErrorCode { get; set; }

    /// <summary>
    /// Error text of the response.
    /// </summary>
    String ErrorText { get; }

    /// <summary>
    /// Subsystem that caused the error.
    /// </summary>
    String ErrorSubsystem { get; }

    /// <summary>
    /// Command this response belongs to.
    /// </summary>
    ECommand Command { get; }
  }
}
