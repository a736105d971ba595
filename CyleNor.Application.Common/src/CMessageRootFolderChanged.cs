/*
 * Dispatcher message carrying only its sender.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    public class CMessageRootFolderChanged : CDispatcherMessage {

        public CMessageRootFolderChanged(object p_Sender) : base(p_Sender) {
        }
    }
}
