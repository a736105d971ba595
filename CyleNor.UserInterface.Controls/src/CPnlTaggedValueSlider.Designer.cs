using System.Windows.Forms;

namespace CyleNor.UserInterface.Controls
{
    partial class CPnlTaggedValueSlider
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            _TrackBar = new System.Windows.Forms.TrackBar();
            _MaxIcon = new System.Windows.Forms.PictureBox();
            _MinIcon = new System.Windows.Forms.PictureBox();
            _Tag = new System.Windows.Forms.Label();
            _BtnBar = new CPnlPopupButtonBar();
            _TagIcon = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(_TrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_MaxIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_MinIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(_TagIcon)).BeginInit();
            SuspendLayout();
            // 
            // _TrackBar
            // 
            _TrackBar.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            _TrackBar.Location = new System.Drawing.Point(40, 36);
            _TrackBar.Name = "_TrackBar";
            _TrackBar.Size = new System.Drawing.Size(155, 45);
            _TrackBar.TabIndex = 0;
            _TrackBar.Scroll += new System.EventHandler(OnTrackBarScroll);
            // 
            // _MaxIcon
            // 
            _MaxIcon.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            _MaxIcon.Location = new System.Drawing.Point(200, 36);
            _MaxIcon.Name = "_MaxIcon";
            _MaxIcon.Size = new System.Drawing.Size(32, 32);
            _MaxIcon.TabIndex = 1;
            _MaxIcon.TabStop = false;
            _MaxIcon.Click += OnMaxIconClick;
            // 
            // _MinIcon
            // 
            _MinIcon.Location = new System.Drawing.Point(3, 36);
            _MinIcon.Name = "_MinIcon";
            _MinIcon.Size = new System.Drawing.Size(32, 32);
            _MinIcon.TabIndex = 2;
            _MinIcon.TabStop = false;
            _MinIcon.Click += OnMinIconClick;
            // 
            // _Tag
            // 
            _Tag.AutoSize = true;
            _Tag.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            _Tag.Location = new System.Drawing.Point(36, 3);
            _Tag.Name = "_Tag";
            _Tag.Size = new System.Drawing.Size(43, 20);
            _Tag.TabIndex = 4;
            _Tag.Text = "Value";
            _Tag.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _BtnBar
            // 
            _BtnBar.BackColor = System.Drawing.Color.Transparent;
            _BtnBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            _BtnBar.Location = new System.Drawing.Point(0, 114);
            _BtnBar.Name = "_BtnBar";
            _BtnBar.Size = new System.Drawing.Size(235, 48);
            _BtnBar.TabIndex = 3;
            // 
            // _TagIcon
            // 
            _TagIcon.Location = new System.Drawing.Point(36, 3);
            _TagIcon.Name = "pictureBox1";
            _TagIcon.Size = new System.Drawing.Size(24, 24);
            _TagIcon.TabIndex = 5;
            _TagIcon.TabStop = false;
            // 
            // CPnlTaggedValueSlider
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            Controls.Add(_TagIcon);
            Controls.Add(_MaxIcon);
            Controls.Add(_MinIcon);
            Controls.Add(_Tag);
            Controls.Add(_BtnBar);
            Controls.Add(_TrackBar);
            Name = "CPnlTaggedValueSlider";
            Size = new System.Drawing.Size(235, 162);
            ((System.ComponentModel.ISupportInitialize)(_TrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_MaxIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_MinIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(_TagIcon)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private TrackBar _TrackBar;
        private PictureBox _MaxIcon;
        private PictureBox _MinIcon;
        private CPnlPopupButtonBar _BtnBar;
        private Label _Tag;
        private PictureBox _TagIcon;
    }
}
