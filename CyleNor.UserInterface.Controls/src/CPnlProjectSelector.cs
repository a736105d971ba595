/*
 * A touch panel that pairs an item explorer with a column of five buttons for choosing a project
 * in the explorer's current folder. Previous and Next move the folder's current item, and New asks
 * for a name on a thread-pool thread before adding a project. Ok and Cancel only raise Accept and
 * Cancel for the host. UpdateButtons recomputes which buttons are enabled after every move, item
 * change or creation. A CItemTemporaryProject at index 0 never counts as a project.
 */
using System;
using System.Windows.Forms;
using CyleNor.UserInterface.Common;
using CyleNor.Core.Configuration;
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.Imaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public class CPnlProjectSelector : UserControl
    {
        public CObservedFolderItem CurrentFolder
        {
            get { return _PnlFolderExplorer.CurrentFolder; }
            // The incoming folder's selection is set to its first project, skipping a leading
            // temporary project, before the explorer gets it; a null value throws here.
            set { value.CurrentItemIndex = value.Items.Count > 0 && value.Items[0] is CItemTemporaryProject ? 1 : 0; _PnlFolderExplorer.CurrentFolder = value; }
        }
        public event EventHandler Cancel;
        public event EventHandler Accept;

        private const string IconPath = "./images/popup/special";

        //Constructor
        public CPnlProjectSelector()
        {
            this.InitializeComponent();
            
            // Without a configuration instance, colours, scaling and the ItemChanged subscription
            // are skipped, so buttons then refresh only through this panel's own handlers.
            if (CConfiguration.Instance != null)
            {
                _PnlFolderExplorer.ActiveItemBackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Active);
                _PnlFolderExplorer.BackColor = CConfiguration.Instance.GetColor(CColorID.Selection_Background);
                this.Size = CConfiguration.Instance.Platform.GetScaledSize(this.Size);

                _PnlFolderExplorer.ItemChanged += OnItemChanged;
            }
        }

        void OnItemChanged(object p_Sender, EventArgs p_EventArgs)
        {
            UpdateButtons();
        }

        public void UpdateExplorer()
        {
            _PnlFolderExplorer.UpdateItemView();
        }
        /// <summary>
        /// The Accept and Cancel handlers receive the button as sender, not this panel.
        /// </summary>
        private void OnOk(object p_Sender, EventArgs p_EventArgs) { if (Accept != null) Accept(p_Sender, p_EventArgs); }
        private void OnCancel(object p_Sender, EventArgs p_EventArgs) { if (Cancel != null) Cancel(p_Sender, p_EventArgs); }
        private void OnPrevious(object p_Sender, EventArgs p_EventArgs)
        {
            // No bounds check here: stepping past either end is prevented only by UpdateButtons
            // disabling Previous or Next.
            _PnlFolderExplorer.CurrentFolder.MovePrevItem();
            UpdateButtons();
        }
        private void OnNext(object p_Sender, EventArgs p_EventArgs)
        {
            _PnlFolderExplorer.CurrentFolder.MoveNextItem();
            UpdateButtons();
        }
        private void OnNew(object p_Sender, EventArgs p_EventArgs)
        {
            // Queued to the pool because CreateNewFolder blocks until the prompt is answered,
            // which keeps the UI thread free.
            System.Threading.ThreadPool.QueueUserWorkItem(CreateNewFolder);
        }
        private void CreateNewFolder(object p_State)
        {

            // The cast throws unless the folder's item is a CItemRoot, which supplies the
            // suggested next project name.
            CItemRoot l_Root = (CItemRoot)CurrentFolder.FolderItem;
            CFileNameValidator l_FileValidator = new CFileNameValidator();
            CPopupData l_PopupData = new CPopupData(this,ParentForm,CPopupId.Data_NewProjectFolder, l_Root.GetNextProjectName(),l_FileValidator, true);
            SyncObject<CMessageResult> l_PopupResult = CDispatcher.Instance.SendMessageAsync(l_PopupData);
            // Blocks this worker thread until the popup returns a result.
            l_PopupResult.Synchronize();

            CMessageResultData l_Result = (CMessageResultData)l_PopupResult.Result;
            // An invalid or cancelled entry adds nothing, but the buttons are still refreshed
            // below.
            if (l_Result.IsValid)
            {
                CurrentFolder.AddNewProject(l_Result.UserInput, false);
            }

            // Runs off the UI thread, so UpdateButtons marshals itself through Invoke.
            UpdateButtons();
        }
        private void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            if (CConfiguration.Instance != null)
            {
                _BtnCancel.IconImage = CImageLoader.Load(IconPath, "projectselector0.png");
                _BtnNew.IconImage = CImageLoader.Load(IconPath, "projectselector1.png");
                _BtnPrev.IconImage = CImageLoader.Load(IconPath, "projectselector2.png");
                _BtnNext.IconImage = CImageLoader.Load(IconPath, "projectselector3.png");
                _BtnOk.IconImage = CImageLoader.Load(IconPath, "projectselector4.png");

                // Captions are cleared so only the loaded icons show.
                _BtnCancel.Text = string.Empty;
                _BtnNew.Text = string.Empty;
                _BtnPrev.Text = string.Empty;
                _BtnNext.Text = string.Empty;
                _BtnOk.Text = string.Empty;

                UpdateButtons();
                // Items [temp, A] give offset 1, count 2 and one initial item; items [temp] or an
                // empty list give zero, which opens the new-project prompt at once.
                int l_Offset = _PnlFolderExplorer.CurrentFolder.Items.Count > 0 && _PnlFolderExplorer.CurrentFolder.Items[0] is CItemTemporaryProject ? 1 : 0;
                int l_Count = _PnlFolderExplorer.CurrentFolder.Items.Count;
                int l_InitialItems = l_Count - l_Offset ;
                if (l_InitialItems == 0)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(CreateNewFolder);
                }
            }
        }
        private void UpdateButtons()
        {
            
            if (InvokeRequired)
            {
                // Invoke runs UpdateButtons synchronously on the control's thread, then this call
                // returns.
                Invoke(new SimpleDelegate(UpdateButtons));
                return;
            }

            int l_Offset = _PnlFolderExplorer.CurrentFolder.Items.Count > 0 && _PnlFolderExplorer.CurrentFolder.Items[0] is CItemTemporaryProject ? 1 : 0;
            int l_MaxIndex = _PnlFolderExplorer.CurrentFolder.Items.Count - 1;
            int l_Index = _PnlFolderExplorer.CurrentFolder.CurrentItemIndex;
            // With items [temp, A, B] and index 1, Previous is off (1 > 1 fails), Next is on (1 <
            // 2), and Ok is on; at index 0, Ok is off because 0 >= 1 fails.
            _BtnPrev.Enabled = l_Index > l_Offset;
            _BtnNext.Enabled = l_Index < l_MaxIndex;
            _BtnOk.Enabled = (l_Index >= l_Offset && l_Index <= l_MaxIndex);
        }
        #region Designer Code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out five equal 20% rows of buttons, each Click wired to its handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._BtnCancel = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnNew = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnPrev = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnNext = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnOk = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._PnlFolderExplorer = new CyleNor.UserInterface.Controls.CPnlItemExplorer();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this._BtnCancel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._BtnNew, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this._BtnPrev, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this._BtnNext, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this._BtnOk, 0, 4);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(438, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 5;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(97, 326);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // _BtnCancel
            // 
            this._BtnCancel.AdditionalSymbol = null;
            this._BtnCancel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnCancel.IconImage = null;
            this._BtnCancel.Location = new System.Drawing.Point(1, 1);
            this._BtnCancel.Margin = new System.Windows.Forms.Padding(1);
            this._BtnCancel.Name = "_BtnCancel";
            this._BtnCancel.RecessDepth = 0;
            this._BtnCancel.Size = new System.Drawing.Size(95, 63);
            this._BtnCancel.TabIndex = 0;
            this._BtnCancel.Text = "Cancel";
            this._BtnCancel.UseVisualStyleBackColor = true;
            this._BtnCancel.Click += new System.EventHandler(this.OnCancel);
            // 
            // _BtnNew
            // 
            this._BtnNew.AdditionalSymbol = null;
            this._BtnNew.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnNew.IconImage = null;
            this._BtnNew.Location = new System.Drawing.Point(1, 66);
            this._BtnNew.Margin = new System.Windows.Forms.Padding(1);
            this._BtnNew.Name = "_BtnNew";
            this._BtnNew.RecessDepth = 0;
            this._BtnNew.Size = new System.Drawing.Size(95, 63);
            this._BtnNew.TabIndex = 1;
            this._BtnNew.Text = "New";
            this._BtnNew.UseVisualStyleBackColor = true;
            this._BtnNew.Click += new System.EventHandler(this.OnNew);
            // 
            // _BtnPrev
            // 
            this._BtnPrev.AdditionalSymbol = null;
            this._BtnPrev.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnPrev.IconImage = null;
            this._BtnPrev.Location = new System.Drawing.Point(1, 131);
            this._BtnPrev.Margin = new System.Windows.Forms.Padding(1);
            this._BtnPrev.Name = "_BtnPrev";
            this._BtnPrev.RecessDepth = 0;
            this._BtnPrev.Size = new System.Drawing.Size(95, 63);
            this._BtnPrev.TabIndex = 2;
            this._BtnPrev.Text = "Previous";
            this._BtnPrev.UseVisualStyleBackColor = true;
            this._BtnPrev.Click += new System.EventHandler(this.OnPrevious);
            // 
            // _BtnNext
            // 
            this._BtnNext.AdditionalSymbol = null;
            this._BtnNext.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnNext.IconImage = null;
            this._BtnNext.Location = new System.Drawing.Point(1, 196);
            this._BtnNext.Margin = new System.Windows.Forms.Padding(1);
            this._BtnNext.Name = "_BtnNext";
            this._BtnNext.RecessDepth = 0;
            this._BtnNext.Size = new System.Drawing.Size(95, 63);
            this._BtnNext.TabIndex = 3;
            this._BtnNext.Text = "Next";
            this._BtnNext.UseVisualStyleBackColor = true;
            this._BtnNext.Click += new System.EventHandler(this.OnNext);
            // 
            // _BtnOk
            // 
            this._BtnOk.AdditionalSymbol = null;
            this._BtnOk.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnOk.IconImage = null;
            this._BtnOk.Location = new System.Drawing.Point(1, 261);
            this._BtnOk.Margin = new System.Windows.Forms.Padding(1);
            this._BtnOk.Name = "_BtnOk";
            this._BtnOk.RecessDepth = 0;
            this._BtnOk.Size = new System.Drawing.Size(95, 64);
            this._BtnOk.TabIndex = 4;
            this._BtnOk.Text = "Ok";
            this._BtnOk.UseVisualStyleBackColor = true;
            this._BtnOk.Click += new System.EventHandler(this.OnOk);
            // 
            // _PnlFolderExplorer
            // 
            this._PnlFolderExplorer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._PnlFolderExplorer.CurrentFolder = null;
            this._PnlFolderExplorer.Location = new System.Drawing.Point(3, 3);
            this._PnlFolderExplorer.Name = "_PnlFolderExplorer";
            this._PnlFolderExplorer.Size = new System.Drawing.Size(432, 320);
            this._PnlFolderExplorer.TabIndex = 0;
            // 
            // CPnlProjectSelector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this._PnlFolderExplorer);
            this.Name = "CPnlProjectSelector";
            this.Size = new System.Drawing.Size(535, 326);
            this.Load += new System.EventHandler(this.OnLoad);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        private System.ComponentModel.IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private CRoundedButton _BtnCancel;
        private CRoundedButton _BtnNew;
        private CRoundedButton _BtnPrev;
        private CRoundedButton _BtnNext;
        private CRoundedButton _BtnOk;
        private CPnlItemExplorer _PnlFolderExplorer;
        #endregion

        /// <summary>
        /// Used only to marshal UpdateButtons onto the UI thread.
        /// </summary>
        private delegate void SimpleDelegate();

    }
}
