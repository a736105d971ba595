namespace CyleNor.UserInterface.Controls
{
    partial class CPnlSingleResult2ND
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
            this._Pnl = new System.Windows.Forms.Panel();
            this._LblResult = new System.Windows.Forms.Label();
            this._BtnIcon = new CRoundedButton();
            this._Pnl.SuspendLayout();
            this.SuspendLayout();
            // 
            // _Pnl
            // 
            this._Pnl.Controls.Add(this._BtnIcon);
            this._Pnl.Controls.Add(this._LblResult);
            this._Pnl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Pnl.Location = new System.Drawing.Point(0, 0);
            this._Pnl.Name = "_Pnl";
            this._Pnl.Size = new System.Drawing.Size(290, 50);
            this._Pnl.TabIndex = 2;
            // 
            // _LblResult
            // 
            this._LblResult.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._LblResult.Font = new System.Drawing.Font("Arial Narrow", 35F);
            this._LblResult.Location = new System.Drawing.Point(-161, -13);
            this._LblResult.Margin = new System.Windows.Forms.Padding(0);
            this._LblResult.Name = "_LblResult";
            this._LblResult.Size = new System.Drawing.Size(403, 75);
            this._LblResult.TabIndex = 1;
            this._LblResult.Text = "-99999\'10\"13/16 ft";
            this._LblResult.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._LblResult.Click += new System.EventHandler(this.OnValueClick);
            // 
            // _BtnIcon
            // 
            this._BtnIcon.AdditionalSymbol = null;
            this._BtnIcon.BackColor = System.Drawing.Color.White;
            this._BtnIcon.Dock = System.Windows.Forms.DockStyle.Right;
            this._BtnIcon.IconImage = null;
            this._BtnIcon.Location = new System.Drawing.Point(240, 0);
            this._BtnIcon.Margin = new System.Windows.Forms.Padding(0);
            this._BtnIcon.Name = "_BtnIcon";
            this._BtnIcon.RecessDepth = 0;
            this._BtnIcon.Size = new System.Drawing.Size(50, 50);
            this._BtnIcon.TabIndex = 2;
            this._BtnIcon.Text = null;
            this._BtnIcon.UseVisualStyleBackColor = false;
            this._BtnIcon.Click += new System.EventHandler(this.OnIconClick);
            // 
            // CPnlSingleResult2ND
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._Pnl);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CPnlSingleResult2ND";
            this.Size = new System.Drawing.Size(290, 50);
            this._Pnl.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel _Pnl;
        private System.Windows.Forms.Label _LblResult;
        private CRoundedButton _BtnIcon;
    }
}
