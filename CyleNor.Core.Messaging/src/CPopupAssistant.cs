/*
 * Popup identified by an assistant id, with an empty caption. AssistantImageFileName is set by no
 * constructor, so it stays null until assigned.
 */
using System.Windows.Forms;

namespace CyleNor.Core.Messaging {
    public class CPopupAssistant : CMessagePopup {
        private uint _AssistantId;

        private string _AssistantImageFileName;

        public uint AssistantId {
            get {
                return _AssistantId;
            }
            set {
                _AssistantId = value;
            }
        }

        public string AssistantImageFileName {
            get {
                return _AssistantImageFileName;
            }
            set {
                _AssistantImageFileName = value;
            }
        }

        public CPopupAssistant(object p_Sender, uint p_AssistantId)
            : this(p_Sender, null, p_AssistantId) {
        }

        public CPopupAssistant(object p_Sender, Form p_ParentForm, uint p_AssistantId)
            : base(p_Sender, p_ParentForm, string.Empty, string.Empty, null) {
            _AssistantId = p_AssistantId;
        }
    }
}
