/*
 * Shows the platform's current time in a label that fills the control, with the text formatted by
 * the localization service and the font taken from configuration. The constructor and
 * HandleLocalizationChanged both set the font first, then refresh the text through DateTimeSet.
 */
using System.Windows.Forms;
using CyleNor.Core.Localization;
using CyleNor.Core.Platform;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    public class CPnlEnvClock : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Label _LblClock;

        public CPnlEnvClock()
        {
            InitializeComponent();

            // Without a localization instance, the label keeps its initial "12:00" text and
            // default font.
            if (CLocalization.Instance != null)
            {
                _LblClock.Font = CConfiguration.Instance.SystemSettings.ClockFont;
                DateTimeSet();
            }
        }

        public void HandleLocalizationChanged()
        {
            _LblClock.Font = CConfiguration.Instance.SystemSettings.ClockFont;
            DateTimeSet();
        }

        public void DateTimeSet()
        {
            if (CLocalization.Instance != null)
            {
                _LblClock.Text = CLocalization.Instance.GetLocalizedTime(CConfiguration.Instance.Platform.GetDateTime(), true);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The label is a child control, so the base Dispose releases it along with the
            // control.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _LblClock = new Label();
            this.SuspendLayout();
            // 
            // _LblClock
            // 
            _LblClock.Dock = DockStyle.Fill;
            _LblClock.Location = new System.Drawing.Point(0, 0);
            _LblClock.Name = "_LblClock";
            _LblClock.Size = new System.Drawing.Size(70, 32);
            _LblClock.TabIndex = 0;
            _LblClock.Text = "12:00";
            _LblClock.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CPnlEnvClock
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Controls.Add(_LblClock);
            this.Margin = new Padding(0);
            this.Name = "CPnlEnvClock";
            this.Size = new System.Drawing.Size(70, 32);
            this.ResumeLayout(false);
        }
    }
}
