/*
 * Shows a notice popup with no buttons, holding an image and optional text. It closes when clicked
 * or, given a positive duration in seconds, when a WinForms timer fires. Two constructors fill in
 * the image and either a duration or a message, then share InitPanel for layout and timer setup.
 * The timer is created there but only started by StartTimer, so a caller must call StartTimer
 * after construction for the timed close to happen. Every close route ends in OnClose, which
 * passes the current Result to the parent CFrmPopUp.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unavoidable.")]
    [ComVisible(false)]
    public class CPnlPopupFlash : CPnlPopUp
    {
        #region Private Fields

        private string _DetailMessage;

        private Image _Image;

        /// <summary>
        /// Created in InitPanel. It ticks once, since OnTimer stops it before closing.
        /// </summary>
        private Timer _Timer;

        /// <summary>
        /// Display time in seconds; 0 or less means the popup waits for a click.
        /// </summary>
        private int _Duration;

        #endregion

        #region Constructors

        /// <summary>
        /// Chains with an empty message and no image, which leaves the duration at 0.
        /// </summary>
        public CPnlPopupFlash() :
            this(String.Empty, String.Empty, null)
        {
        }

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "CyleNor.Core.Localization.CLocalization.#GetFlashImage(System.UInt32)", Justification = "Unavoidable.")]
        public CPnlPopupFlash(string p_Caption, uint p_FlashId, int p_Duration)
            : base(p_Caption, null)
        {
            // The image comes from localization by flash number; no message text is set on this
            // path.
            _Image = CLocalization.Instance.GetFlashImage(p_FlashId);
            _Duration = p_Duration;
            InitPanel();
        }

        public CPnlPopupFlash(string p_Caption, string p_Message, Image p_Image)
            : base(p_Caption, null)
        {
            _DetailMessage = p_Message;
            _Image = p_Image;
            InitPanel();
        }

        #endregion
        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnClose(p_Sender, p_Args);
        }

        #endregion



        #region Private Methods

        private void OnClose(object p_Sender, EventArgs p_E)
        {
            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }

        #endregion

        #region Public Methods

        public void StartTimer()
        {
            // Same check as in InitPanel, where the interval is only set for a positive duration.
            if (_Duration > 0)
            {
                _Timer.Start();
            }
        }

        #endregion

        #region Private Methods

        private void InitPanel()
        {
            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/flash.png");

            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }
            // Empty button list: the content panel gets no buttons, so only a click or the timer
            // closes the popup.
            string[] buttons = {};

            CPnlPopupContent pnlPopContent = new CPnlPopupContent(_DetailMessage, _Image, buttons, OnClose);

            CustomPanel.Controls.Add(pnlPopContent);
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;

            ClientPanel.Click += OnClose;

            _Timer = new Timer();
            if (_Duration > 0)
            {
                // Seconds to milliseconds, e.g. 3 becomes 3000.
                _Timer.Interval = _Duration * 1000;
            }
            _Timer.Tick += OnTimer;
        }

        private void OnTimer(object sender, EventArgs e)
        {
            // Stopped first so the tick cannot repeat while the popup closes.
            _Timer.Stop();
            OnClose(this, null);
        }
        #endregion

    }
}
