/*
 * Message with no payload beyond the sender, sent through the dispatcher.
 */
namespace CyleNor.Core.Messaging {
    public class CHideAlternativeToolbox : CDispatcherMessage {
        public CHideAlternativeToolbox(object p_Sender) : base(p_Sender) {
        }
    }
}
