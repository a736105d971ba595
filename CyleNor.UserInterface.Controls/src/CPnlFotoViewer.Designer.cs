namespace CyleNor.UserInterface.Controls
{
    partial class CPnlFotoViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.TableLayoutPanel _TableLayoutPanel;
        private CRoundedButton _BtnCancel;
        private CRoundedButton _BtnZoomIn;
        private CRoundedButton _BtnZoomOut;
        private System.Windows.Forms.PictureBox _PictureBox1;

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this._TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this._BtnCancel = new CRoundedButton();
            this._BtnZoomIn = new CRoundedButton();
            this._BtnZoomOut = new CRoundedButton();
            this._PictureBox1 = new System.Windows.Forms.PictureBox();
            this._TableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _TableLayoutPanel
            // 
            this._TableLayoutPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._TableLayoutPanel.ColumnCount = 1;
            this._TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._TableLayoutPanel.Controls.Add(this._BtnCancel, 0, 0);
            this._TableLayoutPanel.Controls.Add(this._BtnZoomIn, 0, 1);
            this._TableLayoutPanel.Controls.Add(this._BtnZoomOut, 0, 2);
            this._TableLayoutPanel.Location = new System.Drawing.Point(438, 0);
            this._TableLayoutPanel.Name = "tableLayoutPanel1";
            this._TableLayoutPanel.RowCount = 5;
            this._TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this._TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this._TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this._TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this._TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this._TableLayoutPanel.Size = new System.Drawing.Size(97, 326);
            this._TableLayoutPanel.TabIndex = 1;
            // 
            // _BtnCancel
            // 
            this._BtnCancel.AdditionalSymbol = null;
            this._BtnCancel.ButtonIndex = 0;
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
            // 
            // _BtnZoomIn
            // 
            this._BtnZoomIn.AdditionalSymbol = null;
            this._BtnZoomIn.ButtonIndex = 0;
            this._BtnZoomIn.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnZoomIn.IconImage = null;
            this._BtnZoomIn.Location = new System.Drawing.Point(1, 66);
            this._BtnZoomIn.Margin = new System.Windows.Forms.Padding(1);
            this._BtnZoomIn.Name = "_BtnZoomIn";
            this._BtnZoomIn.RecessDepth = 0;
            this._BtnZoomIn.Size = new System.Drawing.Size(95, 63);
            this._BtnZoomIn.TabIndex = 1;
            this._BtnZoomIn.Text = "Zoom in";
            this._BtnZoomIn.UseVisualStyleBackColor = true;
            this._BtnZoomIn.Click += new System.EventHandler(this._BtnZoomIn_Click);
            // 
            // _BtnZoomOut
            // 
            this._BtnZoomOut.AdditionalSymbol = null;
            this._BtnZoomOut.ButtonIndex = 0;
            this._BtnZoomOut.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BtnZoomOut.IconImage = null;
            this._BtnZoomOut.Location = new System.Drawing.Point(1, 131);
            this._BtnZoomOut.Margin = new System.Windows.Forms.Padding(1);
            this._BtnZoomOut.Name = "_BtnZoomOut";
            this._BtnZoomOut.RecessDepth = 0;
            this._BtnZoomOut.Size = new System.Drawing.Size(95, 63);
            this._BtnZoomOut.TabIndex = 2;
            this._BtnZoomOut.Text = "Zoom out";
            this._BtnZoomOut.UseVisualStyleBackColor = true;
            this._BtnZoomOut.Click += new System.EventHandler(this._BtnZoomOut_Click);
            // 
            // _PictureBox1
            // 
            this._PictureBox1.Location = new System.Drawing.Point(5, 3);
            this._PictureBox1.Name = "_PictureBox1";
            this._PictureBox1.Size = new System.Drawing.Size(427, 320);
            this._PictureBox1.TabIndex = 4;
            this._PictureBox1.TabStop = false;
            this._PictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this._PictureBox1_MouseMove);
            this._PictureBox1.MouseDown += new System.Windows.Forms.MouseEventHandler(this._PictureBox1_MouseDown);
            this._PictureBox1.Paint += new System.Windows.Forms.PaintEventHandler(this._PictureBox1_Paint);
            this._PictureBox1.MouseUp += new System.Windows.Forms.MouseEventHandler(this._PictureBox1_MouseUp);
            // 
            // CPnlFotoViewer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._PictureBox1);
            this.Controls.Add(this._TableLayoutPanel);
            this.Name = "CPnlFotoViewer";
            this.Size = new System.Drawing.Size(535, 326);
            this.Load += new System.EventHandler(this.OnLoad);
            this._TableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._PictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
