namespace CyleNor.UserInterface.Controls
{
    partial class CPnlInputNotValid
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
            this._LblDescription = new System.Windows.Forms.Label();
            this._BtnOk = new CRoundedButton();
            this.SuspendLayout();
            // 
            // _LblDescription
            // 
            this._LblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._LblDescription.Font = new System.Drawing.Font("Arial", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblDescription.Location = new System.Drawing.Point(3, 9);
            this._LblDescription.Name = "_LblDescription";
            this._LblDescription.Size = new System.Drawing.Size(216, 219);
            this._LblDescription.TabIndex = 2;
            this._LblDescription.Text = "Value not valid";
            this._LblDescription.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // _BtnOk
            // 
            this._BtnOk.AdditionalSymbol = null;
            this._BtnOk.BackColor = System.Drawing.Color.Silver;
            this._BtnOk.BevelDepth = 1;
            this._BtnOk.ButtonIndex = 0;
            this._BtnOk.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._BtnOk.IconImage = null;
            this._BtnOk.Location = new System.Drawing.Point(49, 268);
            this._BtnOk.Margin = new System.Windows.Forms.Padding(1);
            this._BtnOk.Name = "_BtnOk";
            this._BtnOk.RecessDepth = 0;
            this._BtnOk.Size = new System.Drawing.Size(116, 42);
            this._BtnOk.TabIndex = 4;
            this._BtnOk.Text = "Button";
            this._BtnOk.UseVisualStyleBackColor = false;
            // 
            // CPnlInputNotValid
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._BtnOk);
            this.Controls.Add(this._LblDescription);
            this.Name = "CPnlInputNotValid";
            this.Size = new System.Drawing.Size(222, 316);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label _LblDescription;
        private CRoundedButton _BtnOk;
    }
}
