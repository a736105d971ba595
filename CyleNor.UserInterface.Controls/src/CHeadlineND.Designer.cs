namespace CyleNor.UserInterface.Controls
{
    partial class CHeadlineND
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this._PnlLeft = new System.Windows.Forms.Panel();
            this._PnlRight = new System.Windows.Forms.Panel();
            this._FlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._LblAppName = new System.Windows.Forms.Label();
            this._HLResultWindow = new CyleNor.UserInterface.Controls.CResultWindow();
            this._BtnExit = new CyleNor.UserInterface.Controls.CRoundedButton();
            this.tableLayoutPanel1.SuspendLayout();
            this._PnlLeft.SuspendLayout();
            this._PnlRight.SuspendLayout();
            this._FlowPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 42.86F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 57.14F));
            this.tableLayoutPanel1.Controls.Add(this._PnlLeft, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this._PnlRight, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(686, 50);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // _PnlLeft
            // 
            this._PnlLeft.BackColor = System.Drawing.Color.White;
            this._PnlLeft.Controls.Add(this._HLResultWindow);
            this._PnlLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlLeft.Location = new System.Drawing.Point(0, 0);
            this._PnlLeft.Margin = new System.Windows.Forms.Padding(0);
            this._PnlLeft.Name = "_PnlLeft";
            this._PnlLeft.Size = new System.Drawing.Size(294, 50);
            this._PnlLeft.TabIndex = 0;
            // 
            // _PnlRight
            // 
            this._PnlRight.BackColor = System.Drawing.Color.Red;
            this._PnlRight.Controls.Add(this._FlowPanel);
            this._PnlRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlRight.Location = new System.Drawing.Point(294, 0);
            this._PnlRight.Margin = new System.Windows.Forms.Padding(0);
            this._PnlRight.Name = "_PnlRight";
            this._PnlRight.Size = new System.Drawing.Size(392, 50);
            this._PnlRight.TabIndex = 1;
            // 
            // _FlowPanel
            // 
            this._FlowPanel.Controls.Add(this._BtnExit);
            this._FlowPanel.Controls.Add(this._LblAppName);
            this._FlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._FlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this._FlowPanel.Location = new System.Drawing.Point(0, 0);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(392, 50);
            this._FlowPanel.TabIndex = 0;
            // 
            // _LblAppName
            // 
            this._LblAppName.Anchor = System.Windows.Forms.AnchorStyles.None;
            this._LblAppName.AutoSize = true;
            this._LblAppName.BackColor = System.Drawing.Color.Transparent;
            this._LblAppName.Font = new System.Drawing.Font("Arial Narrow", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblAppName.ForeColor = System.Drawing.Color.White;
            this._LblAppName.Location = new System.Drawing.Point(200, 9);
            this._LblAppName.Name = "_LblAppName";
            this._LblAppName.Size = new System.Drawing.Size(104, 32);
            this._LblAppName.TabIndex = 2;
            this._LblAppName.Text = "AppName";
            this._LblAppName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // _HLResultWindow
            // 
            this._HLResultWindow.Dock = System.Windows.Forms.DockStyle.Fill;
            this._HLResultWindow.IndexDisplayedResult = 0;
            this._HLResultWindow.Location = new System.Drawing.Point(0, 0);
            this._HLResultWindow.Margin = new System.Windows.Forms.Padding(0);
            this._HLResultWindow.Name = "_HLResultWindow";
            this._HLResultWindow.Results = null;
            this._HLResultWindow.Size = new System.Drawing.Size(294, 50);
            this._HLResultWindow.TabIndex = 2;
            // 
            // _BtnExit
            // 
            this._BtnExit.AdditionalSymbol = null;
            this._BtnExit.ButtonIndex = 0;
            this._BtnExit.IconImage = null;
            this._BtnExit.Location = new System.Drawing.Point(307, 0);
            this._BtnExit.Margin = new System.Windows.Forms.Padding(0);
            this._BtnExit.Name = "_BtnExit";
            this._BtnExit.RecessDepth = 0;
            this._BtnExit.Size = new System.Drawing.Size(85, 50);
            this._BtnExit.TabIndex = 4;
            this._BtnExit.Text = null;
            this._BtnExit.UseVisualStyleBackColor = true;
            // 
            // CHeadlineND
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "CHeadlineND";
            this.Size = new System.Drawing.Size(686, 50);
            this.Resize += new System.EventHandler(this.OnResize);
            this.tableLayoutPanel1.ResumeLayout(false);
            this._PnlLeft.ResumeLayout(false);
            this._PnlRight.ResumeLayout(false);
            this._FlowPanel.ResumeLayout(false);
            this._FlowPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel _PnlLeft;
        private System.Windows.Forms.Panel _PnlRight;
        private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
        private System.Windows.Forms.Label _LblAppName;
        private CRoundedButton _BtnExit;
        private CResultWindow _HLResultWindow;
    }
}
