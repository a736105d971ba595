using System;

namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Event callback after menu option has changed.
  /// </summary>
  /// <param name="p_Sender">Additional event information.</param>
  public delegate void MenuOptionChangedHandler(Object p_Sender);
}
