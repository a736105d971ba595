namespace CyleNor.UserInterface.Controls
{
    partial class CPnlStartupSetup1
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._LblInfo1 = new System.Windows.Forms.Label();
            this._LblInfo2 = new System.Windows.Forms.Label();
            this._LblInfo3 = new System.Windows.Forms.Label();
            this._LblInfo4 = new System.Windows.Forms.Label();
            this._BtnConPC = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnConUSB = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnConWLAN = new CyleNor.UserInterface.Controls.CRoundedButton();
            this._BtnNotCon = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.SuspendLayout();
            // 
            // _LblInfo1
            // 
            this._LblInfo1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._LblInfo1.BackColor = System.Drawing.Color.DimGray;
            this._LblInfo1.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblInfo1.Location = new System.Drawing.Point(153, 80);
            this._LblInfo1.Name = "_LblInfo1";
            this._LblInfo1.Size = new System.Drawing.Size(495, 33);
            this._LblInfo1.TabIndex = 3;
            this._LblInfo1.Text = "Info 1";
            this._LblInfo1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _LblInfo2
            // 
            this._LblInfo2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._LblInfo2.BackColor = System.Drawing.Color.DimGray;
            this._LblInfo2.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblInfo2.Location = new System.Drawing.Point(153, 135);
            this._LblInfo2.Name = "_LblInfo2";
            this._LblInfo2.Size = new System.Drawing.Size(495, 33);
            this._LblInfo2.TabIndex = 4;
            this._LblInfo2.Tag = "Text 2";
            this._LblInfo2.Text = "Info 2";
            this._LblInfo2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _LblInfo3
            // 
            this._LblInfo3.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._LblInfo3.BackColor = System.Drawing.Color.DimGray;
            this._LblInfo3.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblInfo3.Location = new System.Drawing.Point(153, 190);
            this._LblInfo3.Name = "_LblInfo3";
            this._LblInfo3.Size = new System.Drawing.Size(495, 33);
            this._LblInfo3.TabIndex = 5;
            this._LblInfo3.Text = "Info 3";
            this._LblInfo3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _LblInfo4
            // 
            this._LblInfo4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this._LblInfo4.BackColor = System.Drawing.Color.DimGray;
            this._LblInfo4.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblInfo4.Location = new System.Drawing.Point(153, 245);
            this._LblInfo4.Name = "_LblInfo4";
            this._LblInfo4.Size = new System.Drawing.Size(495, 33);
            this._LblInfo4.TabIndex = 6;
            this._LblInfo4.Text = "Info 4";
            this._LblInfo4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _BtnConPC
            // 
            this._BtnConPC.AdditionalSymbol = null;
            this._BtnConPC.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this._BtnConPC.BackColor = System.Drawing.Color.Gray;
            this._BtnConPC.ButtonIndex = 3;
            this._BtnConPC.IconImage = null;
            this._BtnConPC.Location = new System.Drawing.Point(543, 350);
            this._BtnConPC.Name = "_BtnConPC";
            this._BtnConPC.RecessDepth = 0;
            this._BtnConPC.Size = new System.Drawing.Size(105, 80);
            this._BtnConPC.TabIndex = 10;
            this._BtnConPC.Text = "conpc";
            this._BtnConPC.UseVisualStyleBackColor = false;
            this._BtnConPC.Click += new System.EventHandler(this.OnBtnConPcClick);
            // 
            // _BtnConUSB
            // 
            this._BtnConUSB.AdditionalSymbol = null;
            this._BtnConUSB.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this._BtnConUSB.BackColor = System.Drawing.Color.Gray;
            this._BtnConUSB.ButtonIndex = 1;
            this._BtnConUSB.IconImage = null;
            this._BtnConUSB.Location = new System.Drawing.Point(153, 350);
            this._BtnConUSB.Name = "_BtnConUSB";
            this._BtnConUSB.RecessDepth = 0;
            this._BtnConUSB.Size = new System.Drawing.Size(105, 80);
            this._BtnConUSB.TabIndex = 7;
            this._BtnConUSB.Text = "conusb";
            this._BtnConUSB.UseVisualStyleBackColor = false;
            this._BtnConUSB.Click += new System.EventHandler(this.OnBtnConectUsbClick);
            // 
            // _BtnConWLAN
            // 
            this._BtnConWLAN.AdditionalSymbol = null;
            this._BtnConWLAN.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this._BtnConWLAN.BackColor = System.Drawing.Color.Gray;
            this._BtnConWLAN.ButtonIndex = 2;
            this._BtnConWLAN.IconImage = null;
            this._BtnConWLAN.Location = new System.Drawing.Point(283, 350);
            this._BtnConWLAN.Name = "_BtnConWLAN";
            this._BtnConWLAN.RecessDepth = 0;
            this._BtnConWLAN.Size = new System.Drawing.Size(105, 80);
            this._BtnConWLAN.TabIndex = 8;
            this._BtnConWLAN.Text = " conwlan";
            this._BtnConWLAN.UseVisualStyleBackColor = false;
            this._BtnConWLAN.Click += new System.EventHandler(this.OnBtnConnnectWlanClick);
            // 
            // _BtnNotCon
            // 
            this._BtnNotCon.AdditionalSymbol = null;
            this._BtnNotCon.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this._BtnNotCon.BackColor = System.Drawing.Color.Gray;
            this._BtnNotCon.ButtonIndex = 3;
            this._BtnNotCon.IconImage = null;
            this._BtnNotCon.Location = new System.Drawing.Point(413, 350);
            this._BtnNotCon.Name = "_BtnNotCon";
            this._BtnNotCon.RecessDepth = 0;
            this._BtnNotCon.Size = new System.Drawing.Size(105, 80);
            this._BtnNotCon.TabIndex = 9;
            this._BtnNotCon.Text = "nocon";
            this._BtnNotCon.UseVisualStyleBackColor = false;
            this._BtnNotCon.Click += new System.EventHandler(this.OnBtnNoConClick);
            // 
            // CPnlStartupSetup1
            // 
            this.BackColor = System.Drawing.Color.DarkGray;
            this.Controls.Add(this._BtnConPC);
            this.Controls.Add(this._LblInfo4);
            this.Controls.Add(this._BtnConUSB);
            this.Controls.Add(this._LblInfo1);
            this.Controls.Add(this._BtnConWLAN);
            this.Controls.Add(this._LblInfo3);
            this.Controls.Add(this._BtnNotCon);
            this.Controls.Add(this._LblInfo2);
            this.Name = "CPnlStartupSetup1";
            this.Size = new System.Drawing.Size(784, 450);
            this.Load += new System.EventHandler(this.OnLoad);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label _LblInfo1;
        private System.Windows.Forms.Label _LblInfo2;
        private System.Windows.Forms.Label _LblInfo3;
        private System.Windows.Forms.Label _LblInfo4;
        private CRoundedButton _BtnConUSB;
        private CRoundedButton _BtnConWLAN;
        private CRoundedButton _BtnNotCon;
        private CRoundedButton _BtnConPC;


    }
}
