/*
 * Dispatcher message that carries only its sender.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageGetCurrentApplication : CDispatcherMessage {

        public CMessageGetCurrentApplication(object p_Sender)
            : base(p_Sender) {
        }
    }
}
