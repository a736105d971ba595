namespace CyleNor.UserInterface.Controls
{
    partial class CPnlSlider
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
            this._TrackBar = new System.Windows.Forms.TrackBar();
            this._MaxIcon = new System.Windows.Forms.PictureBox();
            this._MinIcon = new System.Windows.Forms.PictureBox();
            this._LblDescription = new System.Windows.Forms.Label();
            this._BtnBar = new CPnlPopupButtonBar();
            ((System.ComponentModel.ISupportInitialize)(this._TrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._MaxIcon)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._MinIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _TrackBar
            // 
            this._TrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._TrackBar.LargeChange = 1;
            this._TrackBar.Location = new System.Drawing.Point(40, 41);
            this._TrackBar.Name = "_TrackBar";
            this._TrackBar.Size = new System.Drawing.Size(168, 42);
            this._TrackBar.TabIndex = 0;
            // 
            // _MaxIcon
            // 
            this._MaxIcon.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._MaxIcon.Location = new System.Drawing.Point(212, 41);
            this._MaxIcon.Name = "_MaxIcon";
            this._MaxIcon.Size = new System.Drawing.Size(32, 32);
            this._MaxIcon.TabIndex = 1;
            this._MaxIcon.TabStop = false;
            // 
            // _MinIcon
            // 
            this._MinIcon.Location = new System.Drawing.Point(4, 41);
            this._MinIcon.Name = "_MinIcon";
            this._MinIcon.Size = new System.Drawing.Size(32, 32);
            this._MinIcon.TabIndex = 2;
            this._MinIcon.TabStop = false;
            // 
            // _LblDescription
            // 
            this._LblDescription.AutoSize = true;
            this._LblDescription.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblDescription.Location = new System.Drawing.Point(3, 0);
            this._LblDescription.Name = "_LblDescription";
            this._LblDescription.Size = new System.Drawing.Size(93, 25);
            this._LblDescription.TabIndex = 4;
            this._LblDescription.Text = "Enter value";
            // 
            // _BtnBar
            // 
            this._BtnBar.BackColor = System.Drawing.Color.Transparent;
            this._BtnBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._BtnBar.Location = new System.Drawing.Point(0, 94);
            this._BtnBar.Name = "_BtnBar";
            this._BtnBar.Size = new System.Drawing.Size(248, 48);
            this._BtnBar.TabIndex = 3;
            // 
            // CPnlSlider
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._MaxIcon);
            this.Controls.Add(this._MinIcon);
            this.Controls.Add(this._LblDescription);
            this.Controls.Add(this._BtnBar);
            this.Controls.Add(this._TrackBar);
            this.Name = "CPnlSlider";
            this.Size = new System.Drawing.Size(248, 142);
            ((System.ComponentModel.ISupportInitialize)(this._TrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._MaxIcon)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._MinIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.TrackBar _TrackBar;
        private System.Windows.Forms.PictureBox _MaxIcon;
        private System.Windows.Forms.PictureBox _MinIcon;
        private CPnlPopupButtonBar _BtnBar;
        private System.Windows.Forms.Label _LblDescription;
    }
}
