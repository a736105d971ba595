using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message derived from cdispatchermessage
    /// </summary>
    public class CMessageDateTimeSet : CDispatcherMessage {

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender"></param>
        public CMessageDateTimeSet(object p_Sender) : base(p_Sender)
        {
        }
    }
}
