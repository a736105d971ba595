/*
 * Builds a modal error popup from an error number and a raw message. The constructor turns them
 * into a localized title and body, puts the body in a content panel with a single OK button, and
 * sizes the nested panels outward from that content. The OK button, a click on the client panel
 * and Terminate all end in OnClose. OnClose hands the current Result to the parent CFrmPopUp.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;


using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using System.Runtime.InteropServices;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Popup panel for one error. It is shown inside a CFrmPopUp, which OnClose casts its Parent
    /// to.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unavoidable.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Unavoidable.")]
    [ComVisible(false)]
    class CPnlPopUpError : CPnlPopUp
    {
        #region Private Fields

        private string _DetailMessage;

        private Image _Image;

        #endregion

        #region Constructors

        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "CyleNor.Core.Localization.CLocalization.#GetLocalizedText(System.String,System.String,System.String)", Justification = "Unavoidable.")]
        public CPnlPopUpError(string p_Caption, uint p_ErrorID, string p_Message)
            : base(p_Caption, null)
        {
            // Extra pixels added to both outer dimensions; it stays 0 when no configuration
            // instance exists.
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            Caption = CLocalization.Instance.GetLocalizedText("popups.errormessage.title", p_ErrorID.ToString());
            _DetailMessage = p_Message;
            _Image = null;

            // Numbers 100 to 999 pass the caller's message into the localized error text. Any
            // other number, such as 42 or 1000, gets the localized text with the message appended
            // on a new line.
            if ((p_ErrorID > 99u) && (p_ErrorID < 1000u))
            {
                _DetailMessage = CLocalization.Instance.GetLocalizedErrorText(p_ErrorID, p_Message);
            }
            else
            {
                _DetailMessage = CLocalization.Instance.GetLocalizedErrorText(p_ErrorID) + Environment.NewLine + p_Message;
            }

            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/error.png");

            string[] buttons = { @"popups.button.ok" };

            CPnlPopupContent pnlPopContent = new CPnlPopupContent(_DetailMessage, _Image, buttons, OnClose);

            CustomPanel.Controls.Add(pnlPopContent);
            // Sizes grow from the content outward: the table is the first column plus the content,
            // e.g. 60 + 300 = 360 wide, and the client panel copies the table.
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            // The outer size adds margins and the platform offset, so 360 wide with 5-pixel
            // margins and an offset of 2 becomes 372.
            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;

            // A click anywhere on the client panel closes the popup the same way as OK.
            ClientPanel.Click += OnClose;
        }

        #endregion

        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnClose(p_Sender, p_Args);
        }

        #endregion

        #region Public Methods

        public void OnClose(object p_Sender, EventArgs p_E)
        {
            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }

        #endregion

    }
}
