/*
 * Process-wide dispatcher that hands messages to every subscriber of MessageSend and returns a
 * SyncObject for the outcome. Callers call Create first, reach the dispatcher through Instance,
 * and call Delete at shutdown. Instance is null before Create and after Delete. Each Create builds
 * a fresh dispatcher, so handlers attached to an earlier instance no longer receive messages.
 */
using CyleNor.Core.AsyncSubsystem;
using System;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CDispatcher {
        private static CDispatcher _Instance;

        public event MessageHandler MessageSend;

        public static CDispatcher Instance => _Instance;

        public static void Create() {
            _Instance = new CDispatcher();
        }

        public static void Delete() {
            _Instance = null;
        }

        /// <summary>
        /// With no subscriber, the returned SyncObject is already signalled, so a waiter never
        /// blocks. Otherwise it starts unsignalled and is passed to every handler along with the
        /// message. An exception thrown synchronously by a handler is attached to the SyncObject
        /// instead of reaching the caller; the handlers after it in the invocation list are then
        /// not called.
        /// </summary>
        public SyncObject<CMessageResult> SendMessageAsync(CDispatcherMessage p_Message) {
            SyncObject<CMessageResult> syncObject;
            if (MessageSend != null) {
                syncObject = new SyncObject<CMessageResult>(p_Signalled: false);
                try {
                    MessageSend(p_Message, syncObject);
                } catch (Exception fault) {
                    syncObject.AttachException(fault);
                }
            } else {
                syncObject = new SyncObject<CMessageResult>(p_Signalled: true);
            }
            return syncObject;
        }

        public SyncObject<CMessageResult> SendErrorMessage(uint p_ErrorId) {
            // Builds an error popup with the caption "Error" and no parent form, then sends it
            // like any other message.
            return SendMessageAsync(new CPopupError(string.Empty, "Error", p_ErrorId, string.Empty));
        }

        public SyncObject<CMessageResult> SendErrorMessage(uint p_ErrorId, string p_AdditionalText) {
            return SendMessageAsync(new CPopupError(string.Empty, "Error", p_ErrorId, p_AdditionalText));
        }
    }
}
