// ReSharper disable once CheckNamespace
namespace CyleNor.Core.Communication
{
  public class ID
  {
    public const string Id = "CyleNor.Core.Communication";

    /// <summary>the base value for the protocol to manager exception codes </summary>
    /// \ingroup error_codes
    public const uint IdeExceptionCommunicationBase = 10200;

    #region ErrorMessageIDs

    /// <summary> The "Unexpected error" error message identifier. </summary>
    /// \ingroup error_codes
    /// \internal
    public const uint IdeUnexpected = IdeExceptionCommunicationBase + 0;

    /// <summary> The error message identifier for "no network interface found on this host". </summary>
    /// \ingroup error_codes
    /// \internal
    public const uint IdeNoNetworkInterface = IdeExceptionCommunicationBase + 1;

    /// <summary> The error message identifier for "not all bytes could be sent" error. </summary>
    /// \ingroup error_codes
    /// \internal
    public const uint IdeUnsentBytes = IdeExceptionCommunicationBase + 2;

    #endregion
  }
}
