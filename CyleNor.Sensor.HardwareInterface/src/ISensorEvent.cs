using System;
using CyleNor.Sensor;
using CyleNor.Core.AsyncSubsystem;


namespace CyleNor.Sensor.HardwareInterface
{
  public interface ISensorEvent
  {
    //$$<Methods> ***********************************************************************

    #region Methods

    /// <summary>
    /// If true event has an error, If error use ErrorCode to determine the cause of the error
    /// </summary>
    Boolean IsError();

    #endregion Methods

    //$$</Methods> **********************************************************************


    //$$<Attributes> ********************************************************************

    #region Attributes

    /// <summary>
    /// Event identifier 
    /// </summary>
    EEvent EventType { get; }

    /// <summary>
    /// Error code of the event, subsystem identifier is present in bit (15-16)
    /// </summary>
    Int32 ErrorCode { get; }

    #endregion Attributes

    //$$</Attributes> *******************************************************************
  }
}
