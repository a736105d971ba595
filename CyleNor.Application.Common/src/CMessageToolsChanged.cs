using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message send to applications that the tools list must be updated.
    /// </summary>
    public class CMessageToolsChanged : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageToolsChanged(object p_Sender) :
            base(p_Sender) {
        }
    }
}
