using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageUpdateActiveItems : CDispatcherMessage {

        /// <summary>
        /// constructs the message.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        public CMessageUpdateActiveItems(object p_Sender)
            : base(p_Sender) {
        }
    }
}
