namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Defines the progress type of a progress message.
  /// </summary>
  public enum EProgressType
  {
    /// <summary>
    /// The server is busy with some internal work. No progress in percent can be displayed.
    /// </summary>
    Busy, 

    /// <summary>
    /// The server can show the completed work in a percentage.
    /// </summary>
    CompletedPercentage
  }

}
