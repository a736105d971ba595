namespace CyleNor.UserInterface.View
{
  public partial class CPnlMenu
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose( bool disposing )
    {
      if ( disposing &&(components != null) )
      {
        components.Dispose(  );
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    private void InitializeComponent(  )
    {
      this._Table = new System.Windows.Forms.TableLayoutPanel(  );
      this._PnlLeft = new System.Windows.Forms.Panel(  );
      this._PnlLine = new CyleNor.UserInterface.Controls.CPnlGradient(  );
      this._Symbol = new System.Windows.Forms.PictureBox(  );
      this._TableRight = new System.Windows.Forms.TableLayoutPanel(  );
      this._TableList = new System.Windows.Forms.TableLayoutPanel(  );
      this._Table.SuspendLayout(  );
      this._PnlLeft.SuspendLayout(  );
      (( System.ComponentModel.ISupportInitialize )( this._Symbol )).BeginInit(  );
      this._TableRight.SuspendLayout(  );
      this.SuspendLayout(  );
      // 
      // _Table
      // 
      this._Table.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
      this._Table.ColumnCount = 2;
      this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
      this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this._Table.Controls.Add(this._PnlLeft, 0, 0);
      this._Table.Controls.Add(this._TableRight, 1, 0);
      this._Table.Dock = System.Windows.Forms.DockStyle.Fill;
      this._Table.Location = new System.Drawing.Point(0, 0);
      this._Table.Name = "_Table";
      this._Table.RowCount = 1;
      this._Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this._Table.Size = new System.Drawing.Size(686, 412);
      this._Table.TabIndex = 0;
      // 
      // _PnlLeft
      // 
      this._PnlLeft.Controls.Add(this._PnlLine);
      this._PnlLeft.Controls.Add(this._Symbol);
      this._PnlLeft.Dock = System.Windows.Forms.DockStyle.Left;
      this._PnlLeft.Location = new System.Drawing.Point(0, 0);
      this._PnlLeft.Margin = new System.Windows.Forms.Padding(0);
      this._PnlLeft.Name = "_PnlLeft";
      this._PnlLeft.Size = new System.Drawing.Size(40, 412);
      this._PnlLeft.TabIndex = 0;
      // 
      // _PnlLine
      // 
      this._PnlLine.Color1 = System.Drawing.Color.White;
      this._PnlLine.Color2 = System.Drawing.Color.Black;
      this._PnlLine.Dock = System.Windows.Forms.DockStyle.Right;
      this._PnlLine.Location = new System.Drawing.Point(35, 0);
      this._PnlLine.Name = "_PnlLine";
      this._PnlLine.Size = new System.Drawing.Size(5, 412);
      this._PnlLine.TabIndex = 1;
      this._PnlLine.Vertical = false;
      // 
      // _Symbol
      // 
      this._Symbol.Location = new System.Drawing.Point(1, 3);
      this._Symbol.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this._Symbol.Name = "_Symbol";
      this._Symbol.Size = new System.Drawing.Size(32, 32);
      this._Symbol.TabIndex = 0;
      this._Symbol.TabStop = false;
      // 
      // _TableRight
      // 
      this._TableRight.BackColor = System.Drawing.SystemColors.Control;
      this._TableRight.ColumnCount = 1;
      this._TableRight.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this._TableRight.Controls.Add(this._TableList, 0, 1);
      this._TableRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this._TableRight.Location = new System.Drawing.Point(40, 0);
      this._TableRight.Margin = new System.Windows.Forms.Padding(0);
      this._TableRight.Name = "_TableRight";
      this._TableRight.RowCount = 2;
      this._TableRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 34F));
      this._TableRight.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this._TableRight.Size = new System.Drawing.Size(646, 412);
      this._TableRight.TabIndex = 1;
      // 
      // _TableList
      // 
      this._TableList.ColumnCount = 1;
      this._TableList.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this._TableList.Dock = System.Windows.Forms.DockStyle.Fill;
      this._TableList.Location = new System.Drawing.Point(0, 34);
      this._TableList.Margin = new System.Windows.Forms.Padding(0);
      this._TableList.Name = "_TableList";
      this._TableList.RowCount = 1;
      this._TableList.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this._TableList.Size = new System.Drawing.Size(646, 378);
      this._TableList.TabIndex = 0;
      // 
      // CPnlMenu
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackColor = System.Drawing.SystemColors.ActiveCaption;
      this.Controls.Add(this._Table);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "CPnlMenu";
      this.Size = new System.Drawing.Size(686, 412);
      this._Table.ResumeLayout(false);
      this._PnlLeft.ResumeLayout(false);
      (( System.ComponentModel.ISupportInitialize )( this._Symbol )).EndInit(  );
      this._TableRight.ResumeLayout(false);
      this.ResumeLayout(false);

    }
    #endregion

    private System.Windows.Forms.TableLayoutPanel _Table;
    private System.Windows.Forms.Panel _PnlLeft;
    private System.Windows.Forms.PictureBox _Symbol;
    private CyleNor.UserInterface.Controls.CPnlGradient _PnlLine;
    private System.Windows.Forms.TableLayoutPanel _TableRight;
    private System.Windows.Forms.TableLayoutPanel _TableList;

  }
}
