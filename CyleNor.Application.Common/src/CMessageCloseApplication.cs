/*
 * Message asking for an application to close, with a force flag; both values are readonly and set
 * in the constructor.
 */
using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {

    public class CMessageCloseApplication : CDispatcherMessage {

        private readonly bool _ForceClose;
        private readonly string _ApplicationId;

        public bool ForceClose {
            get {
                return _ForceClose;
            }
        }

        public string ApplicationId {
            get {
                return _ApplicationId;
            }
        }

        /// <summary>
        /// This form passes string.Empty as the application id.
        /// </summary>
        public CMessageCloseApplication(object p_Sender, bool p_ForceClose) : this(p_Sender, string.Empty, p_ForceClose)
        {
        }

        public CMessageCloseApplication(object p_Sender, string p_ApplicationId, bool p_ForceClose) : base(p_Sender) {

            _ApplicationId = p_ApplicationId;
            _ForceClose = p_ForceClose;
        }
    }
}
