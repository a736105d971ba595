/*
 * Dispatcher message with no data beyond its sender; receivers act on its type alone.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageSensorAccessibiltyChanged : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageSensorAccessibiltyChanged(object p_Sender)
            : base(p_Sender) {
        }
    }
}
