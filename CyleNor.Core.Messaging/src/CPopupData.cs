/*
 * Popup asking the user for a value. Its default is either a text value or a number with a value
 * type. Public constructors fill only some fields. Caption, MessageText and Description are always
 * empty strings, and Substitutions stays null unless a constructor taking it is used. DataID is
 * fixed at construction. The validator and keyboard flag are stored for the receiver; nothing here
 * calls the validator.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging {
    public class CPopupData : CMessagePopup {
        private string _MessageText;

        private string _Description;

        private string _DefaultTextValue;

        private double _DefaultNumber;

        private EResultValueType _DefNbValType;

        private readonly uint _DataID;

        private string[] _Substitutions;

        private IValidator _Validator;

        private bool _QwertyKeyboard;

        public uint DataID {
            get {
                return _DataID;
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

        public string MessageText {
            get {
                return _MessageText;
            }
            set {
                _MessageText = value;
            }
        }

        public string Description {
            get {
                return _Description;
            }
            set {
                _Description = value;
            }
        }

        public string DefaultTextValue {
            get {
                return _DefaultTextValue;
            }
            set {
                _DefaultTextValue = value;
            }
        }

        public double DefaultNumber {
            get {
                return _DefaultNumber;
            }
            set {
                _DefaultNumber = value;
            }
        }

        public EResultValueType DefaultNumberType {
            get {
                return _DefNbValType;
            }
            set {
                _DefNbValType = value;
            }
        }

        public IValidator Validator {
            get {
                return _Validator;
            }
            set {
                _Validator = value;
            }
        }

        public bool QwertyKeyboard {
            get {
                return _QwertyKeyboard;
            }
            set {
                _QwertyKeyboard = value;
            }
        }

        /// <summary>
        /// Text default with a standard keyboard: DefaultNumber becomes 0.0 with type eDistance.
        /// </summary>
        public CPopupData(object p_Sender, uint p_DataID, string p_DefaultValue, IValidator p_Validator)
            : this(p_Sender, null, string.Empty, p_DataID, string.Empty, string.Empty, p_DefaultValue, p_Validator, p_QwertyKeyboard: false) {
        }

        public CPopupData(object p_Sender, uint p_DataID, string p_DefaultValue, IValidator p_Validator, bool p_QwertyKeyboard)
            : this(p_Sender, null, string.Empty, p_DataID, string.Empty, string.Empty, p_DefaultValue, p_Validator, p_QwertyKeyboard) {
        }

        /// <summary>
        /// The substitutions are assigned after chaining because the private constructors take no
        /// substitution array.
        /// </summary>
        public CPopupData(object p_Sender, uint p_DataID, string[] p_Substitutions, string p_DefaultValue, IValidator p_Validator)
            : this(p_Sender, null, string.Empty, p_DataID, string.Empty, string.Empty, p_DefaultValue, p_Validator, p_QwertyKeyboard: false) {
            _Substitutions = p_Substitutions;
        }

        /// <summary>
        /// The only path for a numeric default. DefaultTextValue is passed as null here, and the
        /// keyboard flag is off.
        /// </summary>
        public CPopupData(object p_Sender, uint p_DataID, string[] p_Substitutions, double p_DefaultValue, EResultValueType p_DefValType, IValidator p_Validator)
            : this(p_Sender, null, string.Empty, string.Empty, p_DataID, string.Empty, string.Empty, null, p_DefaultValue, p_DefValType, p_Validator, p_QwertyKeyboard: false) {
            _Substitutions = p_Substitutions;
        }

        /// <summary>
        /// The only public overload that accepts a parent form.
        /// </summary>
        public CPopupData(object p_Sender, Form p_ParentForm, uint p_DataID, string p_DefaultValue, IValidator p_Validator, bool p_QwertyKeyboard)
            : this(p_Sender, p_ParentForm, string.Empty, p_DataID, string.Empty, string.Empty, p_DefaultValue, p_Validator, p_QwertyKeyboard) {
        }

        /// <summary>
        /// Converts the text-default form into the full form, supplying 0.0 and eDistance for the
        /// numeric part.
        /// </summary>
        private CPopupData(object p_Sender, Form p_ParentForm, string p_Caption, uint p_DataID, string p_MessageText, string p_Description, string p_DefaultValue, IValidator p_Validator, bool p_QwertyKeyboard)
            : this(p_Sender, p_ParentForm, p_Caption, string.Empty, p_DataID, p_MessageText, p_Description, p_DefaultValue, 0.0, EResultValueType.eDistance, p_Validator, p_QwertyKeyboard) {
        }

        /// <summary>
        /// The caption substitution is turned into a one-element array by the base class. All other
        /// values are stored as given.
        /// </summary>
        private CPopupData(object p_Sender, Form p_ParentForm, string p_Caption, string p_CaptionSubstitution, uint p_DataID, string p_MessageText, string p_Description, string p_DefaultTextValue, double p_DefaultValue, EResultValueType p_DefValType, IValidator p_Validator, bool p_QwertyKeyboard)
            : base(p_Sender, p_ParentForm, p_Caption, p_CaptionSubstitution, null) {
            _MessageText = p_MessageText;
            _Description = p_Description;
            _DefaultTextValue = p_DefaultTextValue;
            _DefaultNumber = p_DefaultValue;
            _DefNbValType = p_DefValType;
            _DataID = p_DataID;
            _Validator = p_Validator;
            _QwertyKeyboard = p_QwertyKeyboard;
        }
    }
}
