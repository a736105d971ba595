using System.Linq;

namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Indicates the result to return from a inputRequest  
  /// </summary>
  public enum EResultConfirm
  {
    /// <summary>
    /// Ask the user for next input  
    /// </summary>
    eRepeat = 1,

    /// <summary>
    /// Ok, confirm  
    /// </summary>
    eOk = 2,

    /// <summary>
    /// Yes  
    /// </summary>
    eYes = 4,

    /// <summary>
    /// No  
    /// </summary>
    eNo = 8,

    /// <summary>
    /// Continue  
    /// </summary>
    eContinue = 16,

    /// <summary>
    /// Ignore  
    /// </summary>
    eIgnore = 32,

    /// <summary>
    /// Try later again  
    /// </summary>
    eLater = 64,

    /// <summary>
    /// Operation should be canceled  
    /// </summary>
    eCancel = 128
  }
}
