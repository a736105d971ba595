using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message used to update the controller of available sensor tools.
    /// </summary>
    public class CMessageSensorCreated : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageSensorCreated(object p_Sender) :
            base(p_Sender) {
        }
    }
}
