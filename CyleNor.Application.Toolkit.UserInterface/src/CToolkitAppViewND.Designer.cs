namespace CyleNor.Application.Toolkit.UserInterface
{
    partial class CToolkitAppViewND
    {
        private System.ComponentModel.IContainer components = null;
        private CToolkitBox _ToolkitBox;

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
            this._ToolkitBox = new CToolkitBox();
            this.SuspendLayout();
            // 
            // _ToolkitBox
            // 
            this._ToolkitBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ToolkitBox.Location = new System.Drawing.Point(0, 0);
            this._ToolkitBox.Name = "_ToolkitBox";
            this._ToolkitBox.Size = new System.Drawing.Size(150, 150);
            this._ToolkitBox.TabIndex = 0;
            // 
            // CToolkitAppViewND
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._ToolkitBox);
            this.Name = "CToolkitAppViewND";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
