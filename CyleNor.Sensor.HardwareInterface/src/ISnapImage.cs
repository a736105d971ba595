using System;
using System.Drawing;

using CyleNor.Core.GeoMath;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <summary>
  /// Interface for a captured image of the sensor
  /// </summary>
  public interface ISnapImage
  {
    //$$<Methods> ***********************************************************************

    #region Methods

    /// <summary>
    /// Sets the viewing direction for the image
    /// </summary>
    void SetDirection(CSensorDirection p_Direction);

    #endregion Methods

    //$$</Methods> **********************************************************************


    //$$<Attributes> ********************************************************************

    #region Attributes

    /// <summary>
    /// Raw pixel data of the image
    /// </summary>
    Byte[] Data { get; }

    /// <summary>
    /// Sensor direction when image was captured
    /// </summary>
    /// <returns>The sensor telescope direction for the captured image</returns>
    CSensorDirection Direction { get; }
        
     /// <summary>
    /// Position of the crosshair in the image
    /// </summary>
    Point Crosshair { get; }
    #endregion Attributes

    //$$</Attributes> *******************************************************************
  }
}
