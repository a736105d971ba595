using System;

namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Simple command delegate which allows to execute a simple command(OK)
  /// </summary>
  public delegate void SimpleCommandDelegate(Object p_Sender);
}
