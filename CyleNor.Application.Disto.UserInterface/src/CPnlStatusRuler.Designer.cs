namespace CyleNor.Application.Disto.UserInterface
{
  partial class CPnlStatusRuler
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
      _Button = new CyleNor.UserInterface.Controls.CRoundedButton();
      SuspendLayout();
      // 
      // _Button
      // 
      _Button.AdditionalSymbol = null;
      _Button.BackColor = System.Drawing.Color.LightGray;
      _Button.BevelDepth = 1;
      _Button.ButtonIndex = 0;
      _Button.Dock = System.Windows.Forms.DockStyle.Fill;
      _Button.IconImage = null;
      _Button.Location = new System.Drawing.Point(0, 0);
      _Button.Name = "_Button";
      _Button.RecessDepth = 0;
      _Button.Size = new System.Drawing.Size(133, 40);
      _Button.TabIndex = 0;
      _Button.Text = "1 m";
      _Button.UseVisualStyleBackColor = false;
      _Button.Click += new System.EventHandler(OnButtonClick);
      // 
      // CPnlStatusRuler
      // 
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      BackColor = System.Drawing.Color.White;
      Controls.Add(_Button);
      Margin = new System.Windows.Forms.Padding(3, 1, 3, 1);
      Name = "CPnlStatusRuler";
      Size = new System.Drawing.Size(133, 40);
      ResumeLayout(false);
    }
    #endregion

    private CyleNor.UserInterface.Controls.CRoundedButton _Button;
  }
}
