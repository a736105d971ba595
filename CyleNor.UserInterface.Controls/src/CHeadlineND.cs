/*
 * Builds a header bar from a two-column table. The left panel holds a result window, and its icon
 * clicks and value clicks are re-raised as this control's own events. The right panel lays out the
 * exit button and the application-name label starting from the right edge. The constructor reads
 * fonts, colors and a display scaling factor from the configuration when one exists; otherwise it
 * keeps the designer defaults and a factor of 1. The exit icon switches between a normal and a
 * disabled image when the button's or this control's enabled state changes, and resizing keeps the
 * button as tall as the bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Core.Imaging;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// A CHeadline control.
    /// </summary>
    public partial class CHeadlineND : UserControl
    {
        #region Private Members

        /// <summary>
        /// This image is shown only while both the exit button and this control are enabled; the
        /// disabled image is used otherwise.
        /// </summary>
        private readonly Image _ExitIcon;

        private readonly Image _ExitIconDisabled;

        #endregion

        #region Events

        public event EventHandler ExitClick;

        public event EventHandler ResultIconClick;

        public event CResultWindow.ResultValueClickedHandler ResultValueClick;

        #endregion

        #region Constructor

        public CHeadlineND()
        {
            InitializeComponent();

            // The text is cleared so the button shows only its icon.
            this._BtnExit.Text = String.Empty;

            float __ScalingFactor = 1;

            if (CConfiguration.Instance != null)
            {
                this._LblAppName.Font = CConfiguration.Instance.SystemSettings.HeadlineFont;

                this._PnlLeft.BackColor = CConfiguration.Instance.GetColor(CColorID.HeadlinePanelLeft);
                this._PnlRight.BackColor = CConfiguration.Instance.GetColor(CColorID.HeadlinePanelRight);
                this._LblAppName.ForeColor = CConfiguration.Instance.GetColor(CColorID.HeadlineFont);

                __ScalingFactor = CConfiguration.Instance.Platform.GetDisplayScalingFactor();
            }

            this._LblAppName.BackColor = Color.Transparent;
            // This is copied after the right panel's color may have been set from configuration,
            // so the button takes on the final panel color.
            this._BtnExit.BackColor = this._PnlRight.BackColor;
            
            this._ExitIcon = CImageLoader.Load("./images/app/home.png");
            _ExitIconDisabled = CImageLoader.Load("./images/app/home_disabled.png");
            this._BtnExit.IconImage = this._ExitIcon;

            // The base size of 85 by 50 is scaled and truncated, so a factor of 1.5 gives 127 by
            // 75. OnResize later replaces the height with the control's height.
            Size __BtnSize = new Size((int)(85 * __ScalingFactor), (int)(50 * __ScalingFactor));
            this._BtnExit.Size = __BtnSize;

            this._BtnExit.Click += OnExitClick;

            this._HLResultWindow.ResultIconClicked += OnResultIconClick;
            this._HLResultWindow.ResultValueClicked += OnResultValueClick;
            this._HLResultWindow.BorderStyle = BorderStyle.None;

            // Disabling the whole bar must also show the disabled icon, and ButtonExitActive alone
            // would not refresh it in that case.
            EnabledChanged += OnEnabledChanged;
        }

        #endregion

        #region Public Methods

        public int ButtonExitWidth
        {
            set { this._BtnExit.Width = value; }
        }

        public bool ButtonExitActive
        {
            set
            {
                // This property is write-only. The icon is updated straight away, but it stays
                // disabled while this control is disabled.
                _BtnExit.Enabled = value;

                UpdateExitButtonIcon();
            }
        }

        public string ApplicationName
        {
            get { return this._LblAppName.Text; }
            set { this._LblAppName.Text = value; }
        }

        public CResultWindow ResultWindow
        {
            get { return this._HLResultWindow; }
            set { this._HLResultWindow = value; }
        }

        /// <summary>
        /// Is called if the language or unit changed.
        /// </summary>
        /// <param name="p_ApplicationName"> The new application name. </param>
        public void OnLocalizationChanged(string p_ApplicationName)
        {
            // The font is set before the text so that the auto-sized label is measured with the
            // current headline font.
            _LblAppName.Font = CConfiguration.Instance.SystemSettings.HeadlineFont;

            this.ApplicationName = CLocalization.Instance.GetLocalizedText(p_ApplicationName);

            // The results are refreshed and repainted so their text follows the new language or
            // unit.
            this.ResultWindow.UpdateResults();
            this.ResultWindow.Invalidate();
        }

        #endregion

        #region Private Methods

        private void OnEnabledChanged(object p_Sender, EventArgs p_EventArgs)
        {
            UpdateExitButtonIcon();
        }

        private void OnExitClick(object p_Sender, EventArgs p_E)
        {
            // The sender passed on is the inner button, not this headline. If nobody has
            // subscribed, the click is simply dropped.
            if (ExitClick != null)
            {
                this.ExitClick(p_Sender, p_E);
            }
        }

        private void OnResultIconClick(object p_Sender, EventArgs p_E)
        {
            if (ResultIconClick != null)
            {
                this.ResultIconClick(p_Sender, p_E);
            }
        }

        private void OnResultValueClick(CObservedResult p_Result)
        {
            if (ResultValueClick != null)
            {
                this.ResultValueClick(p_Result);
            }
        }

        /// <summary>
        /// This handler is connected to this control's Resize event in InitializeComponent.
        /// </summary>
        private void OnResize(object p_Sender, EventArgs p_EventArgs)
        {
            // button height should match user control height
            this._BtnExit.Height = this.Height;
        }

        private void UpdateExitButtonIcon()
        {
            // Both checks must pass. If either one is false, the disabled image is chosen.
            if (_BtnExit.Enabled && this.Enabled)
            {
                _BtnExit.IconImage = _ExitIcon;
            }
            else
            {
                _BtnExit.IconImage = _ExitIconDisabled;
            }
        }

        #endregion
    }
}
