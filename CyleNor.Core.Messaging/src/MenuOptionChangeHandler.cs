using System;

namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Event callback prior to menu option change.
  /// </summary>
  /// <param name="p_Sender">Additional event information.</param>
  /// <param name="p_NewOptionIndex">New option index.</param>
  /// <param name="p_OldOptionIndex">Old option index.</param>
  public delegate bool MenuOptionChangeHandler (Object p_Sender, int p_NewOptionIndex,
                                                int p_OldOptionIndex);
}
