/*
 * Message with no payload beyond the sender, sent through the dispatcher.
 */
namespace CyleNor.Core.Messaging
{
	public class CMessageLocalizationChanged : CDispatcherMessage
	{
		public CMessageLocalizationChanged(object p_Sender)
			: base(p_Sender)
		{
		}
	}
}
