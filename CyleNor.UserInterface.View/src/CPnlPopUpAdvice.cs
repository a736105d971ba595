/*
 * Shows an advice: a text (localized by advice id, with substitutions, or given as is) and an
 * optional picture above a single OK button. The OK button, a click on the client panel and the
 * terminator all close the popup with the current Result.
 */
using System;
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Popup showing an advice and an OK button.
    /// </summary>
    public class CPnlPopUpAdvice : CPnlPopUp
    {
        #region Constructors

        /// <summary>
        /// Creates an advice popup with the localized text of an advice id.
        /// </summary>
        /// <param name="p_Caption">The localized caption.</param>
        /// <param name="p_AdviceId">The advice id.</param>
        /// <param name="p_Substitutions">The substitutions of the advice text or null.</param>
        public CPnlPopUpAdvice(string p_Caption, uint p_AdviceId, string[] p_Substitutions)
            : this(p_Caption, CLocalization.Instance.GetLocalizedAdviceText(p_AdviceId, p_Substitutions), null)
        {
        }

        /// <summary>
        /// Creates an advice popup with a given text and picture.
        /// </summary>
        /// <param name="p_Caption">The localized caption.</param>
        /// <param name="p_AdviceText">The localized advice text.</param>
        /// <param name="p_AdviceImage">The picture or null.</param>
        public CPnlPopUpAdvice(string p_Caption, string p_AdviceText, Image p_AdviceImage)
            : base(p_Caption, null)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/advice.png");

            string[] buttons = { @"popups.button.ok" };

            CPnlPopupContent pnlPopContent = new CPnlPopupContent(p_AdviceText, p_AdviceImage, buttons, OnClose);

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
        }

        #endregion

        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnClose(p_Sender, p_Args);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Closes the popup.
        /// </summary>
        public void OnClose(object p_Sender, EventArgs p_E)
        {
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        #endregion
    }
}
