/*
 * Popup message that carries a folder of measurement errors to show. Both constructors pass an
 * empty string and null for the last two base arguments, and the shorter one also passes a null
 * parent form.
 */
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {
    /// <summary>
    /// message derived from cmessagepopup.
    /// </summary>
    public class CMessagePopupErrorReport : CMessagePopup {

        /// <summary>
        /// Can be replaced after construction through ErrorFolder.
        /// </summary>
        private CItemErrorFolder _ErrorFolder;


        public CItemErrorFolder ErrorFolder {
            get {
                return _ErrorFolder;
            }
            set {
                _ErrorFolder = value;
            }
        }
       
        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_Caption">caption.</param>
        public CMessagePopupErrorReport(object p_Sender, string p_Caption,CItemErrorFolder p_ErrorFolder) :
            this(p_Sender, null, p_Caption,p_ErrorFolder) {
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_Sender">sender.</param>
        /// <param name="p_ParentForm">parent form.</param>
        /// <param name="p_Caption">caption.</param>
        public CMessagePopupErrorReport(object p_Sender, Form p_ParentForm, string p_Caption, CItemErrorFolder p_ErrorFolder)
            : base(p_Sender, p_ParentForm, p_Caption, string.Empty, null) {

            // Stored as given; the folder's children are built from its Errors list, not by this
            // message.
            _ErrorFolder = p_ErrorFolder;
        }
    }
}
