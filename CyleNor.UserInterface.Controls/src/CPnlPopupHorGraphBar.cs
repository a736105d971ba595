/*
 * Builds a single row of up to four image buttons and records which one the user taps. The
 * constructor fills the table through SetButtons and then scales the resulting size for the
 * platform. A tap greys the button, stores its index as the Result and then raises ButtonClick, so
 * handlers can read Result straight away.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlPopupHorGraphBar : UserControl
    {
        private const int _DefaultButtonWidth = 100;
        private const int _DefaultButtonHeight = 100;

        public event System.EventHandler ButtonClick;

        /// <summary>
        /// This variable limits the maximum number of buttons visible in the dialog. 
        /// If more buttons are passed then none will be shown.
        /// </summary>
        private int _MaxButtonCount = 4;

        /// <summary>
        /// Stays null until a button has been tapped, unless it is set from outside.
        /// </summary>
        private CMessageResult _Result;

        /// <summary>
        /// Returns the selected item/s in the dialog
        /// </summary>
        public CMessageResult Result
        {
            get
            {
                return _Result;
            }

            set
            {
                _Result = value;
            }
        }

        public CPnlPopupHorGraphBar(String p_Caption, List<Image> p_Images)
        {
            InitializeComponent();

            SetButtons(p_Images);

            if (CConfiguration.Instance != null)
            {
                this.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonBackground);
                // Scaling runs after SetButtons, so it applies to the width and height that
                // SetButtons computed from the image count.
                this.Size = CConfiguration.Instance.Platform.GetScaledSize(this.Size);
            }
        }

        /// <summary>
        /// Creates custom buttons based on the given images in the list
        /// </summary>
        /// <param name="p_Images">The images for the buttons</param>
        public void SetButtons(List<Image> p_Images)
        {
            int l_ButtonCounter = 0;
            // Clearing first removes the designer's placeholder button and its four 25 percent
            // columns, so only the new buttons remain. With more than four images the table is
            // left empty.
            for (int l_Index = _Table.Controls.Count - 1; l_Index >= 0; l_Index--)
            {
                _Table.Controls[l_Index].Dispose();
            }
            _Table.Controls.Clear();
            _Table.ColumnStyles.Clear();

            if (p_Images != null)
            {
                if (p_Images.Count <= _MaxButtonCount)
                {
                    // Each column gets an equal share of the width. For example, three images give
                    // 1/3 * 100 ≈ 33.3 percent per column.
                    float l_StyleWidth = 1f / p_Images.Count * 100;

                    // Each button slot is 100 pixels plus 4 pixels of spacing, so three images
                    // give a width of 312 and a height of 104.
                    this.Width = p_Images.Count * (_DefaultButtonWidth + 4);
                    this.Height = _DefaultButtonHeight + 4;

                    for (int i = 0; i < p_Images.Count; i++)
                    {
                        CRoundedButton l_Button = new CRoundedButton();
                        l_Button.IconImage = p_Images[i];
                        l_Button.ButtonIndex = i;
                        l_Button.Name = "_Btn" + i;
                        l_Button.Left = 2;
                        l_Button.Top = 2;
                        l_Button.Size = CConfiguration.Instance.Platform.GetScaledSize(new Size(_DefaultButtonWidth, _DefaultButtonHeight));
                        l_Button.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonText);

                        l_Button.Click += OnButtonClick;
                        if (String.IsNullOrEmpty(l_Button.Name))
                        {
                            l_Button.Visible = false;
                        }
                        _Table.Controls.Add(l_Button, i, 0);
                        _Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, l_StyleWidth));
                        l_ButtonCounter++;
                    }
                }
            }
        }

        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            CRoundedButton l_Button = p_Sender as CRoundedButton;
            l_Button.BackColor = CConfiguration.Instance.GetColor(CColorID.DeactivatedStyle);
            // The stored index is the image's position in the list passed to SetButtons.
            _Result = new CMessageResultGList(l_Button.ButtonIndex);

            if (ButtonClick != null)
            {
                ButtonClick(p_Sender, p_E);
            }
        }
    }
}
