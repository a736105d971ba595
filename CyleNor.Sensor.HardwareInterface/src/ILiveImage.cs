using System;
using System.Drawing;

using CyleNor.Core.GeoMath;


namespace CyleNor.Sensor.HardwareInterface
{
  /// <param name="p_Sender">Object that invoked this update</param>
  /// <param name="p_Direction">If p_Sender == this, will be null;
  ///                           otherwise the direction of the live image</param>
  public delegate void LiveImageChangedHandler(ILiveImage p_Sender, CSensorDirection p_Direction);

  public interface ILiveImage
  {
    //$$<Events> ************************************************************************

    /// <summary>
    /// Event signalling the live image has changed.
    /// </summary>
    event LiveImageChangedHandler LiveImageChanged;

    //$$</Events> ***********************************************************************

    //$$<Methods> ***********************************************************************

    #region Methods

    /// <summary>
    /// get live image informations (atomic operation)
    /// </summary>
    /// <param name="p_Direction">The viewing direction of the live image. Will not accept null.</param>
    /// <param name="p_Crosshair">Position of the crosshair in the image</param>
    /// <param name="p_Orientation">The image orientation in steps of 90° in mathematical positive sense</param>
    /// <param name="p_Blob">The image data buffer</param>
    /// <param name="p_BlobSize">The size of the valid data in the blob</param>
    void Get(out CSensorDirection p_Direction, out Point p_Crosshair, out Int32 p_Orientation, out Byte[] p_Blob, out Int32 p_BlobSize);

    /// <summary>
    /// Updates the live image data.
    /// </summary>
    /// <param name="p_RawData">Pointer of image data from UDP Receive</param>
    /// <param name="p_Size">The size in bytes of the image data.</param>
    void Set(Byte[] p_RawData, Int32 p_Size);

    #endregion Methods

    //$$</Methods> **********************************************************************
  }
}
