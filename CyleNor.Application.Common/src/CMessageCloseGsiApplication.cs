using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message derived from cdispatchermessage
    /// </summary>
    public class CMessageCloseGsiApplication : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageCloseGsiApplication(object p_Sender)
            : base(p_Sender) {
        }
    }
}
