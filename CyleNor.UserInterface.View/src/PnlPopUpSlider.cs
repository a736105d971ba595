/*
 * Asks the user for a number on a slider and returns the chosen value with a validity flag. One
 * constructor sets up a plain CPnlSlider over an integer range. The other two set up a
 * CPnlTaggedValueSlider over a tagged value collection: one with icons from the caller, and one
 * that loads caption and icons from localization by slider number. Both init methods add the
 * slider to the custom panel and size the table, right panel, client panel and popup outward from
 * it. Every slider reports through OnButtonClick, which builds a CMessageResultSlider and closes
 * the parent CFrmPopUp; Terminate closes with no result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;

using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.View
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unavoidable.")]
    class PnlPopUpSlider : CPnlPopUp
    {
        #region Constructors

        /// <summary>
        /// Plain integer range from p_Min to p_Max, starting at p_Default, with p_MessageText shown
        /// as the description.
        /// </summary>
        public PnlPopUpSlider(string p_Caption, string p_MessageText, int p_Default,
                                    int p_Min, int p_Max, Image p_MinIcon, Image p_MaxIcon)
            : base(p_Caption, null)
        {
            InitPanel(p_MessageText, p_Default, p_Min, p_Max, p_MinIcon, p_MaxIcon);
            // Loaded after the layout step in each constructor.
            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/slider.png");
        }

        /// <summary>
        /// Tagged value variant with icons supplied by the caller.
        /// </summary>
        public PnlPopUpSlider(string p_Caption, string p_MessageText, int p_Default,
                                    CTaggedValueCollection p_TaggedValues, Image p_MinIcon, Image p_MaxIcon)
            : base(p_Caption, null)
        {
            InitTaggedValuePanel(p_TaggedValues, p_Default, p_MinIcon, p_MaxIcon);
            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/slider.png");
        }

        /// <summary>
        /// Loads caption and icons by slider number. The icon array is read as [0] for the minimum
        /// end and [1] for the maximum end, so it needs at least two entries.
        /// </summary>
        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "CyleNor.Core.Localization.CLocalization.#GetSliderImages(System.UInt32)", Justification = "Unavoidable.")]
        [SuppressMessage("Microsoft.Portability", "CA1903:UseOnlyApiFromTargetedFramework", MessageId = "CyleNor.Core.Localization.CLocalization.#GetLocalizedSliderText(System.UInt32,System.String)", Justification = "Unavoidable.")]
        public PnlPopUpSlider(uint p_SliderId, int p_Default, CTaggedValueCollection p_TaggedValues)
            : base(String.Empty, null)
        {
            Caption = CLocalization.Instance.GetLocalizedSliderText(p_SliderId);
            Image[] images = CLocalization.Instance.GetSliderImages(p_SliderId);

            InitTaggedValuePanel(p_TaggedValues, p_Default, images[0], images[1]);

            ImgPopUpSymbol = CImageLoader.Load(@"./images/popup/slider.png");
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Ending from outside returns null instead of a slider result.
        /// </summary>
        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            ((CFrmPopUp)ParentForm).CloseAndSignal(null);
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// The tagged slider gets OnButtonClick as its callback and is later read back from the
        /// sender.
        /// </summary>
        private void InitTaggedValuePanel(CTaggedValueCollection p_TaggedValues, int p_DefaultValue, Image p_MinIcon, Image p_MaxIcon)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            CPnlTaggedValueSlider slider = new CPnlTaggedValueSlider(p_TaggedValues, p_DefaultValue, OnButtonClick, p_MinIcon, p_MaxIcon);
            CustomPanel.Controls.Add(slider);
            // Sizes grow outward: the table is the first column plus the slider panel, e.g. 60 +
            // 320 = 380. Margins and the platform offset are then added for the popup.
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
        }

        /// <summary>
        /// The slider's range, start value, description and icons are set one by one, with the
        /// large change fixed at 1.
        /// </summary>
        private void InitPanel(string p_Description, int p_Default, 
                                    int p_Min, int p_Max, Image p_MinIcon, Image p_MaxIcon)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            CPnlSlider slider = new CPnlSlider(OnButtonClick);
            slider.SliderValue = p_Default;
            slider.Description = p_Description;
            slider.SliderMinValue = p_Min;
            slider.SliderMaxValue = p_Max;
            slider.SliderLargeChange = 1;
            slider.MinIcon = p_MinIcon;
            slider.MaxIcon = p_MaxIcon;

            CustomPanel.Controls.Add(slider);
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
        }

        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            // The sender type shows which constructor path built the slider: a tagged slider is
            // read directly, and anything else is cast to CPnlSlider.
            CPnlTaggedValueSlider slider = p_Sender as CPnlTaggedValueSlider;

            if (slider != null)
            {
                // Stores the value and validity reported by the slider itself.
                Result = new CMessageResultSlider(slider.SliderValue, slider.IsValid);
            }
            else
            {
                Result = new CMessageResultSlider(((CPnlSlider)p_Sender).SliderValue, ((CPnlSlider)p_Sender).IsValid);
            }
            ((CFrmPopUp)Parent).CloseAndSignal(Result);
        }
        #endregion

    }
}
