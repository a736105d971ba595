/*
 * Asks the user to confirm: the localized confirm text (with substitutions) and an optional
 * picture above one button per answer offered. Which answers a confirm offers the popup data says:
 * the button value of the confirm id (Confirm.csv) holds the EResultConfirm flags of its answers,
 * e.g. eOk|eCancel (130) or eYes|eNo (12). The buttons follow the order of EResultConfirm, read
 * "popups.button.<answer>" (ok, yes, no, cancel, ...) and close the popup with that answer. When
 * the terminator fires, the popup closes with eCancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Popup asking for a confirmation.
    /// </summary>
    public class CPnlPopupConfirm : CPnlPopUp
    {
        #region Private Fields

        private const string _ButtonTextPrefix = "popups.button.";

        /// <summary>
        /// The answer of each button, by the button's text key.
        /// </summary>
        private readonly Dictionary<string, EResultConfirm> _Answers;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a confirm popup.
        /// </summary>
        /// <param name="p_Caption">The localized caption.</param>
        /// <param name="p_ConfirmId">The confirm id.</param>
        /// <param name="p_Picture">The picture or null.</param>
        /// <param name="p_Substitutions">The substitutions of the confirm text or null.</param>
        /// <param name="p_Terminator">The terminator that cancels the popup or null.</param>
        public CPnlPopupConfirm(string p_Caption, uint p_ConfirmId, Image p_Picture, string[] p_Substitutions, CObservedTerminator p_Terminator)
            : base(p_Caption, p_Terminator)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/confirm.png");

            string confirmText = CLocalization.Instance.GetLocalizedConfirmText(p_ConfirmId, p_Substitutions);

            // one button for each answer the popup data offers
            EResultConfirm choices = (EResultConfirm)CLocalization.Instance.GetConfirmButtons(p_ConfirmId);
            _Answers = new Dictionary<string, EResultConfirm>();
            List<string> buttons = new List<string>();
            foreach (EResultConfirm answer in Enum.GetValues(typeof(EResultConfirm)))
            {
                if ((choices & answer) == answer)
                {
                    string textKey = _ButtonTextPrefix + answer.ToString().Substring(1).ToLowerInvariant();
                    _Answers.Add(textKey, answer);
                    buttons.Add(textKey);
                }
            }

            CPnlPopupContent pnlPopContent = new CPnlPopupContent(confirmText, p_Picture, buttons.ToArray(), OnButtonClick);

            CustomPanel.Controls.Add(pnlPopContent);
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;

            Result = new CMessageResultConfirm(EResultConfirm.eCancel);
        }

        #endregion

        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            Result = new CMessageResultConfirm(EResultConfirm.eCancel);
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Closes the popup with the answer of the button pressed.
        /// </summary>
        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            Result = new CMessageResultConfirm(_Answers[((Control)p_Sender).Name]);
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        #endregion
    }
}
