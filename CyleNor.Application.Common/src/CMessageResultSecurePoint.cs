using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// this class defines the message, which will be returned,
    /// if the popup - message was closed with ok.
    /// </summary>
    [Serializable()]
    public class CMessageResultSecurePoint : CMessageResult {

        private string _SecurePointId;
        private bool _IsValid;

        /// <summary>
        /// selected secure point id.
        /// </summary>
        public string SecurePointId {
            get {
                return _SecurePointId;
            }
            set {
                _SecurePointId = value;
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
        public CMessageResultSecurePoint(string p_SecurePointId, bool p_IsValid) {
            _SecurePointId = p_SecurePointId;
            _IsValid = p_IsValid;
        }
    }
}
