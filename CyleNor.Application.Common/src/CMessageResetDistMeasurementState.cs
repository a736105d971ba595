using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message is used to reset the distance measurement state.
    /// </summary>
    public class CMessageResetDistMeasurementState : CDispatcherMessage {

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_Sender">sender</param>
        public CMessageResetDistMeasurementState(object p_Sender)
            : base(p_Sender) {
        }
    }
}
