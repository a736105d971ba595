/*
 * Confirmation popup identified by an id, with optional caption, substitutions, image and
 * terminator. Every public constructor forwards to the private one with no parent form. Choices is
 * not set by any constructor, so it holds the enum's default value until assigned. ConfirmText is
 * likewise left null.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CPopupConfirm : CMessagePopup {
        private string _ConfirmText;

        private EResultConfirm _Choices;

        private uint _ConfirmId;

        private string[] _Substitutions;

        private Image _Picture;

        public uint ConfirmId {
            get {
                return _ConfirmId;
            }
            set {
                _ConfirmId = value;
            }
        }

        public string ConfirmText {
            get {
                return _ConfirmText;
            }
            set {
                _ConfirmText = value;
            }
        }

        public EResultConfirm Choices {
            get {
                return _Choices;
            }
            set {
                _Choices = value;
            }
        }

        public string[] Substitutions {
            get {
                return _Substitutions;
            }
            set {
                _Substitutions = value;
            }
        }

        public Image Picture {
            get {
                return _Picture;
            }
            set {
                _Picture = value;
            }
        }

        /// <summary>
        /// Uses an empty caption and an empty, non-null substitution array.
        /// </summary>
        public CPopupConfirm(object p_Sender, uint p_ConfirmId)
            : this(p_Sender, null, string.Empty, p_ConfirmId, new string[0]) {
        }

        /// <summary>
        /// The only overload that supplies a terminator; the others leave Terminator null.
        /// </summary>
        public CPopupConfirm(object p_Sender, uint p_ConfirmId, CObservedTerminator p_Terminator)
            : this(p_Sender, null, string.Empty, p_ConfirmId, new string[0], null, p_Terminator) {
        }

        public CPopupConfirm(object p_Sender, string p_Caption, uint p_ConfirmId, string[] p_Substitutions)
            : this(p_Sender, null, p_Caption, p_ConfirmId, p_Substitutions) {
        }

        public CPopupConfirm(object p_Sender, string p_Caption, uint p_ConfirmId, string[] p_Substitutions, Image p_Img)
            : this(p_Sender, null, p_Caption, p_ConfirmId, p_Substitutions, p_Img) {
        }

        /// <summary>
        /// Optional parameters let the shorter overloads omit the image and terminator, which then
        /// stay null.
        /// </summary>
        private CPopupConfirm(object p_Sender, Form p_ParentForm, string p_Caption, uint p_ConfirmId, string[] p_Substitutions, Image p_Img = null, CObservedTerminator p_Terminator = null)
            : base(p_Sender, p_ParentForm, p_Caption, string.Empty, p_Terminator) {
            _ConfirmId = p_ConfirmId;
            _Substitutions = p_Substitutions;
            _Picture = p_Img;
        }
    }
}
