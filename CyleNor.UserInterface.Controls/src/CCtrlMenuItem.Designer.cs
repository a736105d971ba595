namespace CyleNor.UserInterface.Controls
{
  partial class CCtrlMenuItem
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Component Designer generated code

    private void InitializeComponent()
    {
      this._LblMenu = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // _LblMenu
      // 
      this._LblMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this._LblMenu.Font = new System.Drawing.Font("Arial Narrow", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this._LblMenu.Location = new System.Drawing.Point(3, 0);
      this._LblMenu.Name = "_LblMenu";
      this._LblMenu.Size = new System.Drawing.Size(169, 52);
      this._LblMenu.TabIndex = 0;
      this._LblMenu.Text = "Menu Item";
      this._LblMenu.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this._LblMenu.Click += new System.EventHandler(this.OnClick);
      this._LblMenu.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
      this._LblMenu.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
      // 
      // CCtrlMenuItem
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.Controls.Add(this._LblMenu);
      this.Name = "CCtrlMenuItem";
      this.Size = new System.Drawing.Size(193, 52);
      this.Click += new System.EventHandler(this.OnClick);
      this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
      this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Label _LblMenu;
  }
}
