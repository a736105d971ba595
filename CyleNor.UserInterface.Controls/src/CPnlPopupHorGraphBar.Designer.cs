namespace CyleNor.UserInterface.Controls
{
    partial class CPnlPopupHorGraphBar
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

        private void InitializeComponent()
        {
            this._Table = new System.Windows.Forms.TableLayoutPanel();
            this._button = new CRoundedButton();
            this._Table.SuspendLayout();
            this.SuspendLayout();
            // 
            // _Table
            // 
            this._Table.ColumnCount = 4;
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this._Table.Controls.Add(this._button, 0, 0);
            this._Table.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Table.GrowStyle = System.Windows.Forms.TableLayoutPanelGrowStyle.AddColumns;
            this._Table.Location = new System.Drawing.Point(0, 0);
            this._Table.Name = "_Table";
            this._Table.RowCount = 1;
            this._Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this._Table.Size = new System.Drawing.Size(647, 140);
            this._Table.TabIndex = 0;
            // 
            // _button
            // 
            this._button.AdditionalSymbol = null;
            this._button.BackColor = System.Drawing.Color.DarkGray;
            this._button.ButtonIndex = 0;
            this._button.ForeColor = System.Drawing.Color.Black;
            this._button.IconImage = null;
            this._button.Location = new System.Drawing.Point(0, 0);
            this._button.Margin = new System.Windows.Forms.Padding(0);
            this._button.Name = "_button";
            this._button.RecessDepth = 0;
            this._button.Size = new System.Drawing.Size(161, 138);
            this._button.TabIndex = 0;
            this._button.UseVisualStyleBackColor = false;
            // 
            // CPnlPopupHorGraphBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._Table);
            this.Name = "CPnlPopupHorGraphBar";
            this.Size = new System.Drawing.Size(647, 140);
            this._Table.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel _Table;
        private CRoundedButton _button;
    }
}
