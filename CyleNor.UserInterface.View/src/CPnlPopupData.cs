/*
 * Builds the numeric or text entry popup around a CPnlDataKeyboard. All public constructors funnel
 * into two private ones, which differ only in whether the default is text or a number with a value
 * type. Both call InitPanel first, because InitPanel creates the keyboard that SetUserInput then
 * fills. The prompt is localized data text when the id is nonzero, otherwise the supplied message
 * text. The popup closes through its CFrmPopUp host, either with the keyboard's input and validity
 * or with a null result when terminated.
 */
using System;
using System.Windows.Forms;

using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
	/// <summary>
	/// Manages the design of a popup input control.
	/// </summary>
	public class CPnlPopupData : CPnlPopUp
	{
        /// <summary>
        /// Null until InitPanel creates it, so every use must come after InitPanel.
        /// </summary>
        private CPnlDataKeyboard _PanelKeyboard;

        public CPnlPopupData(string p_Caption, uint p_DataID, string[] p_Substitutions,
            string p_DefaultValue, IValidator p_Validator)
            : this(p_Caption, p_DataID, p_Substitutions, string.Empty, string.Empty, p_DefaultValue, p_Validator)
        {
        }

        public CPnlPopupData(string p_Caption, uint p_DataID, string[] p_Substitutions,
            double p_DefaultValue, EResultValueType p_ValType, IValidator p_Validator)
            : this(p_Caption, p_DataID, p_Substitutions, string.Empty, string.Empty, p_DefaultValue, p_ValType, p_Validator)
        {
        }

        /// <summary>
        /// A zero id and no substitutions select the message-text path in InitPanel.
        /// </summary>
        public CPnlPopupData(string p_Caption, string p_MessageText,
            string p_Description, string p_DefaultValue)
            : this(p_Caption, 0, null, p_MessageText, p_Description, p_DefaultValue, null)
        {
        }

        public CPnlPopupData(string p_Caption, string p_MessageText,
            string p_Description, string p_DefaultValue, IValidator p_Validator)
            : this(p_Caption, 0, null, p_MessageText, p_Description, p_DefaultValue, p_Validator)
        {
        }

        private CPnlPopupData(string p_Caption, uint p_DataID, string[] p_Substitutions,
            string p_MessageText, string p_Description, string p_DefaultValue, IValidator p_validator)
            : base(p_Caption, null)
        {
            InitPanel(p_DataID, p_Substitutions, p_MessageText, p_validator);
            _PanelKeyboard.SetUserInput(p_DefaultValue);
        }

        private CPnlPopupData(string p_Caption, uint p_DataID, string[] p_Substitutions,
            string p_MessageText, string p_Description, double p_DefaultValue, EResultValueType p_ValType,
            IValidator p_validator)
            : base(p_Caption, null)
        {
            InitPanel(p_DataID, p_Substitutions, p_MessageText, p_validator);
            _PanelKeyboard.SetUserInput(p_DefaultValue, p_ValType);
        }

        private void InitPanel(uint p_DataID, string[] p_Substitutions, string p_MessageText, IValidator p_validator)
        {
            if (p_DataID != 0)
            {
                this.InitPanel(CLocalization.Instance.GetLocalizedDataText(p_DataID, p_Substitutions), p_validator);
            }
            else
            {
                this.InitPanel(p_MessageText, p_validator);
            }
            ImgPopUpSymbol = CImageLoader.Load("./images/popup/data.png");
        }
        
        /// <summary>
        /// Sizes the popup from the keyboard. The table spans its first column plus the custom
        /// panel, and the outer size adds the margins and the platform panel offset. Example: a
        /// 60-pixel first column, a 300x200 custom panel at top 40, 5-pixel margins and an offset
        /// of 0 give a 370x250 popup.
        /// </summary>
        private void InitPanel(string p_Description, IValidator p_Validator)
		{
		    int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

		    _PanelKeyboard = new CPnlDataKeyboard(OnButtonClick, CConfiguration.Instance != null ? CConfiguration.Instance.UserSettings.DecimalSeparator : EDecimalSeparator.Point, p_Validator);

			Caption = p_Description;
			CustomPanel.Controls.Add(_PanelKeyboard);

			Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
			Table.Height = CustomPanel.Height + CustomPanel.Top;
			
            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top ;
			
            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;
			
			Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
			Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
		}

        /// <summary>
        /// Terminating closes the popup with a null result instead of the keyboard input.
        /// </summary>
        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            ((CFrmPopUp)ParentForm).CloseAndSignal(null);
        }

        /// <summary>
        /// Only a click coming from the keyboard sets a result; any other sender closes with
        /// whatever Result already holds.
        /// </summary>
        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            CPnlDataKeyboard keyboard = p_Sender as CPnlDataKeyboard;
            if (keyboard != null)
            {
                Result = new CMessageResultData(keyboard.UserInput, keyboard.IsValid);
            }
			((CFrmPopUp)(Parent)).CloseAndSignal(Result);
        }
    }
}
