namespace CyleNor.UserInterface.Controls
{
  partial class CPnlSecurePointSelector
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Releases the resources used by this control.
    /// </summary>
    /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
    protected override void Dispose(bool disposing)
    {
      if(disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
      this._BtnCancel = new CRoundedButton();
      this._BtnShow = new CRoundedButton();
      this._BtnPrev = new CRoundedButton();
      this._BtnNext = new CRoundedButton();
      this._BtnOk = new CRoundedButton();
      this._PnlFolderExplorer = new CPnlItemExplorer();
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
      this.tableLayoutPanel1.Controls.Add(this._BtnShow, 0, 1);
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
      // _BtnShow
      // 
      this._BtnShow.AdditionalSymbol = null;
      this._BtnShow.Dock = System.Windows.Forms.DockStyle.Fill;
      this._BtnShow.IconImage = null;
      this._BtnShow.Location = new System.Drawing.Point(1, 66);
      this._BtnShow.Margin = new System.Windows.Forms.Padding(1);
      this._BtnShow.Name = "_BtnNew";
      this._BtnShow.RecessDepth = 0;
      this._BtnShow.Size = new System.Drawing.Size(95, 63);
      this._BtnShow.TabIndex = 1;
      this._BtnShow.Text = "New";
      this._BtnShow.UseVisualStyleBackColor = true;
      this._BtnShow.Click += new System.EventHandler(this.OnPreview);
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
      // CPnlSecurePointSelector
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

    #endregion

    private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    private CRoundedButton _BtnCancel;
    private CRoundedButton _BtnShow;
    private CRoundedButton _BtnPrev;
    private CRoundedButton _BtnNext;
    private CRoundedButton _BtnOk;
    private CPnlItemExplorer _PnlFolderExplorer;
  }
}
