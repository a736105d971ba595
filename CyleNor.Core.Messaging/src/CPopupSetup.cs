/*
 * Popup identified by a setup id, with an empty caption. SetupImageFileName is set by no
 * constructor, so it stays null until assigned. The shorter constructor passes no parent form.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CPopupSetup : CMessagePopup {
        private uint _SetupId;

        private string _SetupImageFileName;

        public uint SetupId {
            get {
                return _SetupId;
            }
            set {
                _SetupId = value;
            }
        }

        public string SetupImageFileName {
            get {
                return _SetupImageFileName;
            }
            set {
                _SetupImageFileName = value;
            }
        }

        public CPopupSetup(object p_Sender, uint p_SetupId)
            : this(p_Sender, null, p_SetupId) {
        }

        public CPopupSetup(object p_Sender, Form p_ParentForm, uint p_SetupId)
            : base(p_Sender, p_ParentForm, string.Empty, string.Empty, null) {
            _SetupId = p_SetupId;
        }
    }
}
