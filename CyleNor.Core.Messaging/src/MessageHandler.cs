using System;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging
{
  /// <summary>
	/// Delegate to incoming messages.
	/// </summary>
  /// <param name="p_Message">Received dispatcher message</param>
  /// <param name="p_ResultSyncObj">Sync object to transfer message input results to sender</param>
	public delegate void MessageHandler(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_ResultSyncObj);
}
