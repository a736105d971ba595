/*
 * Dispatcher message with no payload; only its type and sender reach receivers.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageUpdateStartupPanel : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageUpdateStartupPanel(object p_Sender)
            : base(p_Sender) {
        }
    }
}
