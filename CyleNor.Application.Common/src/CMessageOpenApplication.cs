/*
 * Message naming the application to open; unlike most messages here, its id can be changed after
 * construction through the setter.
 */
using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {

    public class CMessageOpenApplication : CDispatcherMessage {

        private string _ApplicationId;

        /// <summary>
        /// application which will be opened.
        /// </summary>
        public string ApplicationId {
            get {
                return _ApplicationId;
            }
            set {
                _ApplicationId = value;
            }
        }

        public CMessageOpenApplication(object p_Sender, string p_ApplicationId) : base(p_Sender) {

            _ApplicationId = p_ApplicationId;
        }
    }
}
