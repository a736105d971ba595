using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message is used to reset hidden point controller.
    /// </summary>
    public class CMessageResetHiddenPointController : CDispatcherMessage {

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_Sender">sender</param>
        public CMessageResetHiddenPointController(object p_Sender)
            : base(p_Sender) {
        }
    }
}
