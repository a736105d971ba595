/*
 * Hosts status icons in a flow panel and gives them one shared blink state, so they blink in step.
 * Blink passes the same on/off value to every child that implements IStatusControl. The
 * constructor applies the configured status bar background after InitializeComponent, replacing
 * the Transparent set there.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    public class CAppStatusBar : System.Windows.Forms.UserControl, IStatusControl
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
        private System.Windows.Forms.PictureBox pictureBox1;

        public System.Windows.Forms.FlowLayoutPanel FlowPanel
        {
          get { return _FlowPanel; }
        } 

        public CAppStatusBar()
        {
            InitializeComponent();
            this.BackColor = CConfiguration.Instance.GetColor(CColorID.FRAMEWORK_STATUS_BAR_BACKGROUND_COLOR);
        } // constructor

        public void Blink(bool p_StateBlinkOn)
        {
            foreach (Control ctrl in _FlowPanel.Controls)
            {
                // Children that don't implement IStatusControl, such as the picture box added in
                // InitializeComponent, are skipped rather than causing an error.
                IStatusControl statusCtrl = ctrl as IStatusControl;
                if (statusCtrl != null)
                {
                    statusCtrl.Blink(p_StateBlinkOn);
                }
            }
        } // Blink

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        } // Dispose

        private void InitializeComponent()
        {
            this._FlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this._FlowPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // _FlowPanel
            // 
            this._FlowPanel.AutoSize = true;
            this._FlowPanel.BackColor = System.Drawing.Color.Transparent;
            this._FlowPanel.Controls.Add(this.pictureBox1);
            this._FlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._FlowPanel.Location = new System.Drawing.Point(0, 0);
            this._FlowPanel.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(294, 34);
            this._FlowPanel.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(3, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(24, 24);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // CAppStatusBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._FlowPanel);
            this.Name = "CAppStatusBar";
            this.Size = new System.Drawing.Size(294, 34);
            this._FlowPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        } // InitializeComponent

    } // CAppStatusBar
} // CyleNor.UserInterface.Controls
