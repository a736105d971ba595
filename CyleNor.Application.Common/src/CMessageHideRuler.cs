using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// event used to hide the ruler.
    /// </summary>
    public class CMessageHideRuler : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageHideRuler(object p_Sender) : base(p_Sender) {
        }
    }
}
