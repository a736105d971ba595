using System.Linq;

namespace CyleNor.Core.Messaging
{
  /// <summary>
	/// Types of result values which can be sent when returning a result from an input request 
	/// </summary>
  public enum EResultValueType
  {
    /// <summary>
    /// Result value is a distance 
    /// </summary>
    eDistance, 

    /// <summary>
    /// Result value is an angle 
    /// </summary>
    eAngle, 

    /// <summary>
    /// Result value is a Slope 
    /// </summary>
    eSlope, 

    /// <summary>
    /// Result value is an area 
    /// </summary>
    eArea, 

    /// <summary>
     /// Result value is a volume 
     /// </summary>
    eVolume
  }
}
