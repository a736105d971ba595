using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// this message is sent in periodic intervals, to indicate that the storage usage has changed.
    /// </summary>
    public class CMessageStorageUsageChanged : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageStorageUsageChanged(object p_Sender) :
            base(p_Sender) {
        }
    }
}
