using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageActiveItemsChanged : CDispatcherMessage {

        /// <summary>
        /// constructs the message.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        public CMessageActiveItemsChanged(object p_Sender)
            : base(p_Sender) {
        }
    }
}
