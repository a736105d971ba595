using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// this class defines the message, which will be returned,
    /// if the popup - message was closed with ok.
    /// </summary>
    [Serializable()]
    public class CMessageResultError : CMessageResult {

        private string _ErrorId;
        private bool _IsValid;

        public string ErrorId {
            get {
                return _ErrorId;
            }
            set {
                _ErrorId = value;
            }
        }

        public bool IsValid {
            get {
                return _IsValid;
            }
            set {
                _IsValid = value;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        public CMessageResultError(string  p_ErrorId, bool p_IsValid) {
            _ErrorId = p_ErrorId;
            _IsValid = p_IsValid;
        }
    }
}
