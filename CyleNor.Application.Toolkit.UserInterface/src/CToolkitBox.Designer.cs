namespace CyleNor.Application.Toolkit.UserInterface
{
    partial class CToolkitBox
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
            this.SuspendLayout();
            // 
            // CToolkitBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "CToolkitBox";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.Click += new System.EventHandler(this.OnClick);
            this.Resize += new System.EventHandler(this.OnResize);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
