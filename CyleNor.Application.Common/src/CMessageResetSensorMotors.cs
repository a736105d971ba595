using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Message is used to reset sensor motors.
    /// </summary>
    public class CMessageResetSensorMotors : CDispatcherMessage {

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="p_Sender">sender</param>
        public CMessageResetSensorMotors(object p_Sender)
            : base(p_Sender) {
        }
    }
}
