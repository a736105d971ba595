/*
 * Popup message that carries a folder of import items. Both constructors pass an empty string and
 * null for the last two base arguments, and the shorter one supplies a null parent form. The
 * folder is stored as given and can be replaced later through ImportFolder.
 */
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.Application.Common {
    public class CPopupImportSelector : CMessagePopup {

        private CItemImportFolder _ImportFolder;

        public CItemImportFolder ImportFolder {
            get {
                return _ImportFolder;
            }
            set {
                _ImportFolder = value;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_Caption">caption.</param>
        public CPopupImportSelector(object p_Sender, string p_Caption, CItemImportFolder p_ImportFolder) :
            this(p_Sender,null, p_Caption,p_ImportFolder) {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_ParentForm">parent form.</param>
        /// <param name="p_Caption">caption.</param>
        public CPopupImportSelector(object p_Sender, Form p_ParentForm, string p_Caption,CItemImportFolder p_ImportFolder)
            : base(p_Sender, p_ParentForm, p_Caption, string.Empty, null) {
            // Stored as given, with no null check.
            _ImportFolder = p_ImportFolder;
        }
    }
}
