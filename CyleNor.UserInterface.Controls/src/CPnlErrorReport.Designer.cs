using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Control to represent the error report printed at the end of the every measurement section.
    /// This means that this panel ones printed will presents all the error measurements (MEDs y CSRs) 
    /// happened during the measurement.
    /// </summary>   
    public class CPnlErrorReport : UserControl
    {     
        /// <summary>
        /// path where the error report icons are stored.
        /// </summary>
        private const string _IconPath = "./images/popup/special";
        
        /// <summary>
        /// Notify to parent form that the cancel button from panel was clicked
        /// </summary>
        public event EventHandler Cancel;
        
        /// <summary>
        /// Notify to parent form that the ok button from panel was clicked
        /// </summary>
        public event EventHandler Accept;

        /// <summary>
        /// delegate used to marshal calls to the UI thread.
        /// </summary>
        private delegate void SimpleDelegate();

        #region Properties
        /// <summary>
        /// Getter/Setter of the current folder.
        /// </summary>
        public CObservedErrors CurrentFolder
        {
            get { return _PnlErrorExplorer.CurrentFolder; }
            set { _PnlErrorExplorer.CurrentFolder = value;}
        }
        #endregion

        #region Constructor
        /// <summary>
        /// ctor
        /// </summary>        
        public CPnlErrorReport()
        {
            InitializeComponent();
            if (CConfiguration.Instance != null)
            {
                int offset = CConfiguration.Instance.Platform.PanelOffset;
                Height += offset;
                Width += offset;
                _PnlErrorExplorer.ActiveItemBackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Active);
                _PnlErrorExplorer.BackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Background);
            }
        }
        #endregion

        #region event handlers

        /// <summary>
        /// Handle event as the OK button was clicked.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_EventArgs"></param>
        private void OnOk(object p_Sender, EventArgs p_EventArgs)
        {
            if (Accept != null)
                Accept(p_Sender, p_EventArgs);
        }

        /// <summary>
        /// Handle event as the Cancel button was clicked.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_EventArgs"></param>
        private void OnCancel(object p_Sender, EventArgs p_EventArgs)
        {
            if (Cancel != null)
                Cancel(p_Sender, p_EventArgs);
        }

        /// <summary>
        /// Handle event as the Prevoius button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPrevious(object sender, EventArgs e)
        {
            _PnlErrorExplorer.CurrentFolder.MovePrevItem();
            UpdateButtons();
        }

        /// <summary>
        /// Handle event as the Next button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnNext(object sender, EventArgs e)
        {
            _PnlErrorExplorer.CurrentFolder.MoveNextItem();
            UpdateButtons();
        }

        /// <summary>
        /// Handle event as the View button was clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewError(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(ShowErrorSnapshot));
        }

        /// <summary>
        /// Eventhandler for the PopUpDialog.
        /// </summary>
        /// <param name="p_State"></param>
        private void ShowErrorSnapshot(object p_State)
        {
            CMeasurementError currentError = ((CItemError)_PnlErrorExplorer.CurrentFolder.CurrentItem).MeasurementError;
            using (Bitmap img = currentError.Snapshot)
            {                
                CPopupFotoViewer dlg = new CPopupFotoViewer(this, this.ParentForm, currentError.GetShortId(), img);
                SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(dlg);
                result.Synchronize();
            }
        }

        /// <summary>
        /// handle event as the error report panel is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoad(object sender, EventArgs e)
        {
            if (CConfiguration.Instance != null)
            {
                _BtnQuit.IconImage = CImageLoader.Load(_IconPath, "errorreport0.png");
                _BtnShow.IconImage = CImageLoader.Load(_IconPath, "errorreport1.png");
                _BtnPrev.IconImage = CImageLoader.Load(_IconPath, "errorreport2.png");
                _BtnNext.IconImage = CImageLoader.Load(_IconPath, "errorreport3.png");
                _BtnQuit.Text = string.Empty;
                _BtnShow.Text = string.Empty;
                _BtnPrev.Text = string.Empty;
                _BtnNext.Text = string.Empty;
                UpdateButtons();
            }
        }
        
        /// <summary>
        /// Update the enable status of the navigation and view buttons.
        /// </summary>
        private void UpdateButtons()
        {
            if(InvokeRequired)
            {
                Invoke(new SimpleDelegate(UpdateButtons));
                return;
            }
            _BtnShow.Enabled = (_PnlErrorExplorer.CurrentFolder.CurrentItem != null);
            _BtnPrev.Enabled = (_PnlErrorExplorer.CurrentFolder.CurrentItemIndex > 0);
            _BtnNext.Enabled = (_PnlErrorExplorer.CurrentFolder.CurrentItemIndex < 
                                _PnlErrorExplorer.CurrentFolder.Items.Count - 1);                              
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// designer container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// explorer listing the errors.
        /// </summary>
        private CPnlErrorExplorer _PnlErrorExplorer;
        /// <summary>
        /// table holding the control buttons.
        /// </summary>
        private TableLayoutPanel tableLayoutPanel1;
        /// <summary>
        /// quit button.
        /// </summary>
        private CRoundedButton _BtnQuit;
        /// <summary>
        /// view button.
        /// </summary>
        private CRoundedButton _BtnShow;
        /// <summary>
        /// previous button.
        /// </summary>
        private CRoundedButton _BtnPrev;
        /// <summary>
        /// next button.
        /// </summary>
        private CRoundedButton _BtnNext;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this._BtnQuit = new CRoundedButton();
            this._BtnShow = new CRoundedButton();
            this._BtnPrev = new CRoundedButton();
            this._BtnNext = new CRoundedButton();
            this._PnlErrorExplorer = new CPnlErrorExplorer();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Right));
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._BtnQuit, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._BtnShow, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._BtnPrev, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this._BtnNext, 0, 3);
            this.tableLayoutPanel1.Location = new Point(438, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new Size(97, 326);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // _BtnQuit
            // 
            this._BtnQuit.AdditionalSymbol = null;
            this._BtnQuit.ButtonIndex = 0;
            this._BtnQuit.Dock = DockStyle.Fill;
            this._BtnQuit.IconImage = null;
            this._BtnQuit.Location = new Point(1, 1);
            this._BtnQuit.Margin = new Padding(1);
            this._BtnQuit.Name = "_BtnQuit";
            this._BtnQuit.RecessDepth = 0;
            this._BtnQuit.Size = new Size(95, 63);
            this._BtnQuit.TabIndex = 0;
            this._BtnQuit.Text = "Quit";
            this._BtnQuit.UseVisualStyleBackColor = true;
            this._BtnQuit.Click += new EventHandler(this.OnCancel);
            // 
            // _BtnShow
            // 
            this._BtnShow.AdditionalSymbol = null;
            this._BtnShow.ButtonIndex = 0;
            this._BtnShow.Dock = DockStyle.Fill;
            this._BtnShow.IconImage = null;
            this._BtnShow.Location = new Point(1, 66);
            this._BtnShow.Margin = new Padding(1);
            this._BtnShow.Name = "_BtnShow";
            this._BtnShow.RecessDepth = 0;
            this._BtnShow.Size = new Size(95, 63);
            this._BtnShow.TabIndex = 1;
            this._BtnShow.Text = "View";
            this._BtnShow.UseVisualStyleBackColor = true;
            this._BtnShow.Click += new EventHandler(this.OnPreviewError);
            // 
            // _BtnPrev
            // 
            this._BtnPrev.AdditionalSymbol = null;
            this._BtnPrev.ButtonIndex = 0;
            this._BtnPrev.Dock = DockStyle.Fill;
            this._BtnPrev.IconImage = null;
            this._BtnPrev.Location = new Point(1, 131);
            this._BtnPrev.Margin = new Padding(1);
            this._BtnPrev.Name = "_BtnPrev";
            this._BtnPrev.RecessDepth = 0;
            this._BtnPrev.Size = new Size(95, 63);
            this._BtnPrev.TabIndex = 2;
            this._BtnPrev.Text = "Previous";
            this._BtnPrev.UseVisualStyleBackColor = true;
            this._BtnPrev.Click += new EventHandler(this.OnPrevious);
            // 
            // _BtnNext
            // 
            this._BtnNext.AdditionalSymbol = null;
            this._BtnNext.ButtonIndex = 0;
            this._BtnNext.Dock = DockStyle.Fill;
            this._BtnNext.IconImage = null;
            this._BtnNext.Location = new Point(1, 196);
            this._BtnNext.Margin = new Padding(1);
            this._BtnNext.Name = "_BtnNext";
            this._BtnNext.RecessDepth = 0;
            this._BtnNext.Size = new Size(95, 63);
            this._BtnNext.TabIndex = 3;
            this._BtnNext.Text = "Next";
            this._BtnNext.UseVisualStyleBackColor = true;
            this._BtnNext.Click += new EventHandler(this.OnNext);
            // 
            // _PnlErrorExplorer
            // 
            this._PnlErrorExplorer.ActiveItemBackColor = Color.Empty;
            this._PnlErrorExplorer.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this._PnlErrorExplorer.CurrentFolder = null;
            this._PnlErrorExplorer.Location = new Point(3, 3);
            this._PnlErrorExplorer.Name = "_PnlErrorExplorer";
            this._PnlErrorExplorer.Size = new Size(432, 320);
            this._PnlErrorExplorer.TabIndex = 0;
            // 
            // CPnlErrorReport
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this._PnlErrorExplorer);
            this.Name = "CPnlErrorReport";
            this.Size = new Size(535, 326);
            this.Load += new EventHandler(this.OnLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
