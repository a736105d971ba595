/*
 * Lets the user step through the items of an observed folder shown in an embedded item explorer,
 * preview the selected import file and then accept or cancel. The Ok and Cancel buttons only
 * forward their clicks to whoever subscribed to Accept and Cancel, so the hosting code decides
 * what happens next. Every change of folder or item, whether from the explorer or from the
 * Previous/Next buttons, goes through UpdateButtons so the buttons stay enabled only where they
 * make sense. Preview runs on a thread-pool thread, builds a 640x480 preview with an importer
 * chosen by file type and reports the result through the dispatcher.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Interface;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Class defining an import file selection panel
    /// </summary>
    public partial class CPnlImportSelector : System.Windows.Forms.UserControl
    {
        #region private constants
        /// <summary>
        /// Folder from which OnLoad loads the button icons.
        /// </summary>
        private const string _IconPath = "./images/popup/special";
        #endregion

        #region private members 
        /// <summary>
        /// cancel event
        /// </summary>
        private EventHandler m_Cancel;
      
        /// <summary>
        /// accept event
        /// </summary>
        private EventHandler m_Accept;
        #endregion

        #region events
        /// <summary>
        /// either add / remove an event for cancel 
        /// </summary>
        public event EventHandler Cancel
        {
            // Handlers are kept in a private delegate field so OnOk can check it for null and
            // invoke it directly.
            add { m_Cancel += value; }
            remove { m_Cancel -= value; }
        }

        /// <summary>
        /// either add / remove an event for accept
        /// </summary>
        public event EventHandler Accept
        {
            add { m_Accept += value; }
            remove { m_Accept -= value; }
        }
        #endregion events

        #region properties
        /// <summary>
        /// Observed folder items
        /// </summary>
        public CObservedFolderItem CurrentFolder
        {
            get { return _PnlFolderExplorer.CurrentFolder; }
            // Setting a new folder changes which item is current, so the button states are
            // recomputed straight away.
            set
            {
                _PnlFolderExplorer.CurrentFolder = value;
                UpdateButtons();
            }
        }

        #endregion properties

        #region Construction / Destruction
        /// <summary>
        /// initializes a new instance of the CPnlImportSelector class.
        /// </summary>
        public CPnlImportSelector()
        {
            InitializeComponent();

            // Without a configuration instance the explorer keeps its default colours and
            // ItemChanged is never subscribed, so selections made in the explorer do not update
            // the buttons.
            if (CConfiguration.Instance != null)
            {
                _PnlFolderExplorer.ActiveItemBackColor =
                    CConfiguration.Instance.GetColor(CColorID.Selection_Active);
                _PnlFolderExplorer.BackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Background);
                _PnlFolderExplorer.ItemChanged += OnItemChanged;
            }
        }

        /// <summary>
        /// called on project folder item changed
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        private void OnItemChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Handles a click on the Ok button
        /// </summary>
        /// <param name="p_Sender">sender</param>
        /// <param name="p_EventArgs">event</param>
        private void OnOk(object p_Sender, EventArgs p_EventArgs)
        {
            // Forwards the Ok button as sender, so subscribers see the button rather than this
            // panel.
            if (m_Accept != null)
            {
                m_Accept(p_Sender, p_EventArgs);
            }
        }

        /// <summary>
        /// Handles a click on the  Cancel button
        /// </summary>
        /// <param name="p_Sender">sender</param>
        /// <param name="p_EventArgs">event</param>
        private void OnCancel(object p_Sender, EventArgs p_EventArgs)
        {
            if (m_Cancel != null)
            {
                m_Cancel(p_Sender, p_EventArgs);
            }
        }

        /// <summary>
        /// Handles a click on the previous button
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OnPrevious(object sender, EventArgs e)
        {
            // The folder object owns the current index; UpdateButtons disables Previous at index
            // 0, so this is not reached from the first item through the button.
            _PnlFolderExplorer.CurrentFolder.MovePrevItem();
            UpdateButtons();
        }

        /// <summary>
        /// Handles a click on the next button
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OnNext(object sender, EventArgs e)
        {
            // Next is disabled on the last item, so this is not reached past the end through the
            // button.
            _PnlFolderExplorer.CurrentFolder.MoveNextItem();
            UpdateButtons();
        }

        /// <summary>
        /// Handles a click on the preview button
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event</param>
        private void OnPreview(object sender, EventArgs e)
        {
            // The preview runs off the UI thread so loading and rendering the file does not block
            // the panel.
            ThreadPool.QueueUserWorkItem(ShowImportFile,
                new object[] { _PnlFolderExplorer.CurrentFolder.CurrentItem, this.ParentForm });
        }

        /// <summary>
        /// Loads and shows a preview of the selected import file.
        /// </summary>
        /// <param name="p_State">Current item and parent form, read on the UI thread.</param>
        private void ShowImportFile(object p_State)
        {
        object[] state = (object[])p_State;
        Form parentForm = (Form)state[1];
        // The cast assumes every item in the folder is a CItemImportFile; any other item type
        // throws here.
        CItemImportFile importFile = (CItemImportFile)state[0];
        System.Drawing.Size imagePreviewSize = new Size(640, 480);

        // The factory picks the importer from the file's type and gives it the "View" logger.
        ImportExport.Common.CImporter importer = CImporterFactory.GetImporter(importFile.FileType, log4net.LogManager.GetLogger("View"));

        Bitmap bmp = null;
        string[] errors = null;
        try
        {
        // The preview is rendered into a 640x480 bitmap; errors collects messages that are passed
        // on to the popup.
        importer.Preview(importFile.FullFileName, imagePreviewSize, out bmp, out errors);
        }
        catch (Exception)
        {
        bmp = null;
        }
        finally
        {
        // The importer is disposed as soon as the preview exists, since only the bitmap and error
        // list are used afterwards.
        importer.Dispose();
        importer = null;
        }

        // A null bitmap is the only signal of failure checked here; the error list alone does not
        // decide which message is shown.
        if (bmp != null)
        {
          CPopupAdvice popupMessage
                = new CPopupAdvice(this, parentForm, "popups.import.dxfinfo", errors,
                                   string.Empty, bmp);
          CDispatcher.Instance.SendMessageAsync(popupMessage).Synchronize();

          return;
        }

        // Reached only when no bitmap was produced.
        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ImportDxfFailed).Synchronize();
        }

        /// <summary>
        /// called after loading of the dialog box
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        private void OnLoad(object sender, EventArgs e)
        {
            // Icons replace the button captions only when configuration is available; otherwise
            // the designer texts stay visible.
            if (CConfiguration.Instance != null)
            {
                _BtnCancel.IconImage = CImageLoader.Load(_IconPath, "securepoint0.png");
                _BtnShow.IconImage = CImageLoader.Load(_IconPath, "securepoint1.png");
                _BtnPrev.IconImage = CImageLoader.Load(_IconPath, "securepoint2.png");
                _BtnNext.IconImage = CImageLoader.Load(_IconPath, "securepoint3.png");
                _BtnOk.IconImage = CImageLoader.Load(_IconPath, "securepoint4.png");

                _BtnCancel.Text = string.Empty;
                _BtnShow.Text = string.Empty;
                _BtnPrev.Text = string.Empty;
                _BtnNext.Text = string.Empty;
                _BtnOk.Text = string.Empty;

                // Sets the initial button states once the control is loaded.
                UpdateButtons();
            }
        }

        /// <summary>
        /// process buttons activation 
        /// </summary>
        private void UpdateButtons()
        {
            // Show and Ok both need a current item, so they are enabled and disabled together.
            _BtnShow.Enabled = (_PnlFolderExplorer.CurrentFolder.CurrentItem != null);
            _BtnPrev.Enabled = (_PnlFolderExplorer.CurrentFolder.CurrentItemIndex > 0);
            // Example: with 3 items, index 0 enables Next (0 < 2) and disables Previous; index 2
            // disables Next and enables Previous.
            _BtnNext.Enabled =
                (_PnlFolderExplorer.CurrentFolder.CurrentItemIndex < (_PnlFolderExplorer.CurrentFolder.Items.Count - 1));
            _BtnOk.Enabled = (_PnlFolderExplorer.CurrentFolder.CurrentItem != null);
        }
        #endregion
    }
}
