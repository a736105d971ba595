/*
 * Dispatcher message with no data beyond its sender; receivers act on its type alone.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageHideResultSelection : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary> 
        /// <param name="p_Sender">sender.</param>
        public CMessageHideResultSelection(object p_Sender)
            : base(p_Sender) {
        }
    }
}
