/*
 * A flat push button made of a label inset two pixels into the control, so the control's
 * background shows as a border whose colour BorderColor sets. Clicks and mouse presses on either
 * the label or the control go to shared handlers. These handlers darken the label while it is
 * pressed and re-raise ButtonClick, ButtonMouseDown and ButtonMouseUp with this control as sender.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public class CRectButton : UserControl
    {
        #region Private members

        private Color _ButtonColor = Color.White;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label _Label;

        #endregion

        #region Member properties

        [DefaultValue("ButtonText")]
        [Category("Appearance")]
        [Bindable(true)]
        [Description("Button text")]
        public string ButtonText
        {
            [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo")]

            get
            {
                return _Label.Text;
            }
            set
            {
                _Label.Text = value;
            }
        }

        public Color ButtonColor
        {
            get { return _ButtonColor; }
            set
            {
                _ButtonColor = value;
                // The label carries the face colour; a press darkens it and the release restores
                // this value.
                _Label.BackColor = _ButtonColor;
            }
        }

        public Color BorderColor
        {
            get { return this.BackColor; }
            set { this.BackColor = value; }
        }

        #endregion
        #region Event Handler

        public event EventHandler ButtonClick;
        public event MouseEventHandler ButtonMouseDown;
        public event MouseEventHandler ButtonMouseUp;


		#endregion 
		#region Construktion / destruction

        public CRectButton()
        {
            InitializeComponent();

            // The button takes the configured popup font only when localization and configuration
            // instances exist; otherwise the Arial Narrow default stays.
            if (CLocalization.Instance != null && CConfiguration.Instance != null)
            {
                this.Font = CConfiguration.Instance.SystemSettings.PopupButtonFont;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
		
		#endregion

		void OnClick(object p_Sender, EventArgs p_E)
		{
			// Events without subscribers are skipped, and the sender is this control even when the
			// label was clicked.
			if (this.ButtonClick != null)
			{
				this.ButtonClick(this, p_E);
			}
		}

        void OnMouseDown(object p_Sender, MouseEventArgs e)
        {
            // The darker shade comes from the stored colour, not the current label colour, so
            // repeated presses do not darken the label further.
            Color clrDarker = ControlPaint.Dark(_ButtonColor);
            _Label.BackColor = clrDarker;
            if (this.ButtonMouseDown != null)
            {
                this.ButtonMouseDown(this, e);
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            _Label.BackColor = _ButtonColor;
            if (this.ButtonMouseUp != null)
            {
                this.ButtonMouseUp(this, e);
            }
        }

        private void InitializeComponent()
        {
            this._Label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _Label
            // 
            this._Label.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._Label.BackColor = System.Drawing.Color.White;
            this._Label.Location = new System.Drawing.Point(2, 2);
            this._Label.Margin = new System.Windows.Forms.Padding(2);
            this._Label.Name = "_Label";
            this._Label.Size = new System.Drawing.Size(136, 56);
            this._Label.TabIndex = 0;
            this._Label.Text = "Button";
            this._Label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this._Label.Click += new System.EventHandler(this.OnClick);
            this._Label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this._Label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // CRectButton
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Black;
            this.Controls.Add(this._Label);
            this.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.Name = "CRectButton";
            this.Size = new System.Drawing.Size(140, 60);
            this.Click += new System.EventHandler(this.OnClick);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
        }
	}
}
