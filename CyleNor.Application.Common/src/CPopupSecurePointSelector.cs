/*
 * Popup message that carries a folder of secure points and an optional callback for locating one
 * by id. The constructor that takes a CObservedTerminator passes it to the base and leaves the
 * callback null. The two callback constructors pass null where the terminator would go, so a popup
 * has either a terminator or a callback from construction, never both.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.Application.Common {
    public class CPopupSecurePointSelector : CMessagePopup {

        private CItemFolder _SecurePointFolder;
        private LocateSecurePointCallback _LocateSP;

        /// <summary>
        /// Receives the secure point id; receivers must check LocateSP for null, since the
        /// terminator constructor never sets it.
        /// </summary>
        public delegate void LocateSecurePointCallback(string p_SPid);

        public LocateSecurePointCallback LocateSP {
            get {
                return _LocateSP;
            }
            set {
                _LocateSP = value;
            }
        }

        public CItemFolder SecurePointFolder {
            get {
                return _SecurePointFolder;
            }
            set {
                _SecurePointFolder = value;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_Caption">caption.</param>
        public CPopupSecurePointSelector(object p_Sender, string p_Caption, CItemFolder p_SecurePointFolder, CObservedTerminator p_Terminator) :
            base(p_Sender, null, p_Caption, string.Empty, p_Terminator) {

            _SecurePointFolder = p_SecurePointFolder;
            // Explicitly null: this path has no way to locate a secure point.
            _LocateSP = null;
        
        }

        /// <summary>
        /// Chains with a null parent form.
        /// </summary>
        public CPopupSecurePointSelector(object p_Sender, string p_Caption, CItemFolder p_SecurePointFolder,LocateSecurePointCallback p_LocateSP) :
            this(p_Sender, null, p_Caption, p_SecurePointFolder,p_LocateSP) {

               
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_ParentForm">parent form.</param>
        /// <param name="p_Caption">caption.</param>
        public CPopupSecurePointSelector(object p_Sender, System.Windows.Forms.Form p_ParentForm, string p_Caption, CItemFolder p_SecurePointFolder,LocateSecurePointCallback p_LocateSP)
            : base(p_Sender, p_ParentForm, p_Caption, string.Empty,null ) {

                // The parent form may be null, as it is when called through the shorter overload.
                _SecurePointFolder = p_SecurePointFolder;
                _LocateSP = p_LocateSP;
        }
    }
}
