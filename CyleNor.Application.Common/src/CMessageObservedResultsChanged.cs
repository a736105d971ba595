using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageObservedResultsChanged : CDispatcherMessage {

        /// <summary>
        /// constructs the message.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        public CMessageObservedResultsChanged(object p_Sender)
            : base(p_Sender) {
        }
    }
}
