/*
 * Abstract base for popup messages. It holds a caption with substitution strings, an optional
 * parent form, and an optional CObservedTerminator. The parent form can only be set in the
 * constructor. The terminator's setter is protected, so only subclasses can replace it. Every
 * popup subclass shown passes a null parent form from its public constructors, except the
 * overloads that accept one.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public abstract class CMessagePopup : CDispatcherMessage {
        private string _Caption;

        private readonly Form _ParentForm;

        private string[] _CaptionSubstitutions;

        private CObservedTerminator _Terminator;

        public CObservedTerminator Terminator {
            get {
                return _Terminator;
            }
            protected set {
                _Terminator = value;
            }
        }

        public string Caption {
            get {
                return _Caption;
            }
            set {
                _Caption = value;
            }
        }

        public string[] CaptionSubstitutions {
            get {
                return _CaptionSubstitutions;
            }
            set {
                _CaptionSubstitutions = value;
            }
        }

        public Form ParentForm {
            get {
                return _ParentForm;
            }
        }

        /// <summary>
        /// Wraps the single substitution in a one-element array, so CaptionSubstitutions is never
        /// null on this path.
        /// </summary>
        protected CMessagePopup(object p_Sender, Form p_ParentForm, string p_Caption, string p_CaptionSubstitution, CObservedTerminator p_Terminator)
            : this(p_Sender, p_ParentForm, p_Caption, new string[1]
            {
                p_CaptionSubstitution
            }, p_Terminator) {
        }

        protected CMessagePopup(object p_Sender, Form p_ParentForm, string p_Caption, string[] p_CaptionSubstitutions, CObservedTerminator p_Terminator)
            : base(p_Sender) {
            _Caption = p_Caption;
            _ParentForm = p_ParentForm;
            _CaptionSubstitutions = p_CaptionSubstitutions;
            _Terminator = p_Terminator;
        }
    }
}
