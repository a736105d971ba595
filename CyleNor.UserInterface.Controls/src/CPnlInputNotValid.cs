/*
 * Shows a message with one OK button and passes the button's click on to ButtonClick subscribers.
 * The constructor applies the configured popup font. SetUpPnl must run before the panel is shown,
 * because it fills in the localized OK text, the message and the button colour.
 */
using System;
using System.Windows.Forms;

using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlInputNotValid : UserControl
    {
        private const String _BtnIdOk = "popups.button.ok";

        public event EventHandler ButtonClick;

        public String Description
        {
            get
            {
                return _LblDescription.Text;
            }

            set
            {
                _LblDescription.Text = value;
            }
        }

        public CPnlInputNotValid() : 
            this(null)
        {
        }

        public CPnlInputNotValid(EventHandler p_Callback)
        {
            InitializeComponent();

            // When no localization instance exists, the designer fonts stay in place.
            if (CLocalization.Instance != null)
            {
                _LblDescription.Font = CConfiguration.Instance.SystemSettings.PopupButtonFont;
                _BtnOk.Font = CConfiguration.Instance.SystemSettings.PopupButtonFont;
            }
                    
            _BtnOk.Click += OnButtonClick;
            ButtonClick += p_Callback;
        }

        public void SetUpPnl(String p_Text)
        {
            _BtnOk.Text = CLocalization.Instance.GetLocalizedText(_BtnIdOk);
            _LblDescription.Text = p_Text;
            _BtnOk.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonText);
        }
        
        /// <summary>
        /// The sender passed on is the OK button, not the panel.
        /// </summary>
        private void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            if (ButtonClick != null)
            {
                ButtonClick(p_Sender, p_E);
            }
        }
    }
}
