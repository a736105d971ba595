namespace CyleNor.UserInterface.Controls
{
    partial class CPnlSingleResult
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
            this._FlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._ImgIcon = new System.Windows.Forms.PictureBox();
            this._LblResult = new System.Windows.Forms.Label();
            this._FlowPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._ImgIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // _FlowPanel
            // 
            this._FlowPanel.Controls.Add(this._ImgIcon);
            this._FlowPanel.Controls.Add(this._LblResult);
            this._FlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._FlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this._FlowPanel.Location = new System.Drawing.Point(0, 0);
            this._FlowPanel.Margin = new System.Windows.Forms.Padding(2, 0, 3, 0);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(200, 34);
            this._FlowPanel.TabIndex = 0;
            // 
            // _ImgIcon
            // 
            this._ImgIcon.Location = new System.Drawing.Point(168, 4);
            this._ImgIcon.Margin = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this._ImgIcon.Name = "_ImgIcon";
            this._ImgIcon.Size = new System.Drawing.Size(32, 32);
            this._ImgIcon.TabIndex = 0;
            this._ImgIcon.TabStop = false;
            // 
            // _LblResult
            // 
            this._LblResult.AutoSize = true;
            this._LblResult.Font = new System.Drawing.Font("Arial Narrow", 26.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblResult.Location = new System.Drawing.Point(17, 0);
            this._LblResult.Margin = new System.Windows.Forms.Padding(0);
            this._LblResult.Name = "_LblResult";
            this._LblResult.Size = new System.Drawing.Size(151, 42);
            this._LblResult.TabIndex = 1;
            this._LblResult.Text = "125.000 m";
            this._LblResult.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // CPnlSingleResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._FlowPanel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CPnlSingleResult";
            this.Size = new System.Drawing.Size(200, 34);
            this._FlowPanel.ResumeLayout(false);
            this._FlowPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._ImgIcon)).EndInit();
            this.ResumeLayout(false);

        }

      

        private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
        private System.Windows.Forms.PictureBox _ImgIcon;
        private System.Windows.Forms.Label _LblResult;

        #endregion
    }
}
