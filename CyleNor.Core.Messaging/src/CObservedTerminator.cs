using System;

namespace CyleNor.Core.Messaging {
  /// <summary>
  /// Watches over a termination event
  /// </summary>
  public class CObservedTerminator {
    public event EventHandler Terminated = null;

    public void NotifyCompleted() {
      if (Terminated != null)
        Terminated(this, null);
    }
  }
}
