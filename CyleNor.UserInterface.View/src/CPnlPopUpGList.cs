/*
 * Shows the localized images for one list number as buttons and reports which one was pressed. The
 * constructor loads the caption and images from localization, drops null images, and hands the
 * rest to a horizontal button bar. It then sizes the panels outward from that bar. A button press
 * stores the button's index in a CMessageResultGList and closes through the parent CFrmPopUp;
 * Terminate closes with no result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.View
{
    public class CPnlPopUpGList : CPnlPopUp
    {
        #region Constructors

        public CPnlPopUpGList(uint p_GListId)
            : base(String.Empty, null)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            Caption = CLocalization.Instance.GetLocalizedGListText(p_GListId);

            Image[] images = CLocalization.Instance.GetGListImages(p_GListId);

            List<Image> imageList = new System.Collections.Generic.List<Image>();

            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/glist.png");

            // Null entries are skipped, so an array of four images with one null yields a bar of
            // three.
            for (int i = 0; i < images.Length; i++)
            {
                if (images[i] != null)
                {
                    imageList.Add(images[i]);
                }
            }

            CPnlPopupHorGraphBar pnlGList = new CPnlPopupHorGraphBar(Caption, imageList);
            pnlGList.ButtonClick += OnButtonClick;

            CustomPanel.Controls.Add(pnlGList);
            // Same outward sizing as the other popups: first table column plus content width, then
            // margins and platform offset.
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;
            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Ending from outside gives the caller null rather than a list result.
        /// </summary>
        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            ((CFrmPopUp)ParentForm).CloseAndSignal(null);
        }

        #endregion

        #region Private Methods

        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            // Only a CRoundedButton sender carries the index read below.
            CRoundedButton pressedButton = p_Sender as CRoundedButton;

            Result = new CMessageResultGList(pressedButton.ButtonIndex);
            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }
        #endregion

    }
}
