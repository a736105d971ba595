/*
 * Builds the startup panel where the user picks how to begin: connect to the sensor by USB or
 * WLAN, connect to a PC, or continue with no sensor. Each button click goes straight to the
 * startup controller passed into the constructor, so that controller must be set before any button
 * is clicked. The four info labels show the user's free texts: the constructor sets them once, and
 * every repaint refreshes them. Button icons, and whether the PC button is enabled, depend on the
 * configured platform name. On load, the panel asks the main controller to hide the rulers and
 * waits until that request has been handled.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.UserInterface.Common;
using log4net;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlStartupSetup1 : UserControl, IStartupSetupPanel
    {
        #region Private members

        /// <summary>
        /// Target of every button handler; a null value makes any button click throw.
        /// </summary>
        private Application.MainController.CStartupController _Controller;
        #endregion
        #region Properties



        public Application.MainController.CStartupController StartupController
        {

            get { return _Controller; }
            set { _Controller = value; }

        }
        #endregion

        /// <summary>
        /// Constructor from interface implementation
        /// </summary>
        /// <param name="p_Callback">Not used: Called when the button is clicked</param>
        /// <param name="p_StrtupCtrl">Reference to startup controller</param>
        public CPnlStartupSetup1(EventHandler p_Callback, Application.MainController.CStartupController p_StrtupCtrl)
        {
            InitializeComponent();

            _Controller = p_StrtupCtrl;

            Color l_Color = CConfiguration.Instance.GetColor(CColorID.DayBackground);
            Color l_TextColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);

            BackColor = l_Color;

            _BtnConUSB.Text = String.Empty;
            _BtnConWLAN.Text = String.Empty;
            _BtnNotCon.Text = String.Empty;
            _BtnConPC.Text = String.Empty;

            _BtnConUSB.BackColor = l_Color;
            _BtnConWLAN.BackColor = l_Color;
            _BtnNotCon.BackColor = l_Color;
            _BtnConPC.BackColor = l_Color;

            // The platform name selects which icon set is loaded and, further down, whether the PC
            // button is usable.
            if (CConfiguration.Instance.Platform.Name == "Archos5")
            {
                _BtnConUSB.IconImage = CImageLoader.Load("./images/app/setup/usb.png");
                _BtnConWLAN.IconImage = CImageLoader.Load("./images/app/setup/wlan.png");
                _BtnNotCon.IconImage = CImageLoader.Load("./images/app/setup/no_sensor.png");
            }
            else
            // load the images fo the 3rd generation
            {
                _BtnConUSB.IconImage = CImageLoader.Load("./images/app/setup/usb_3rd.png");
                _BtnConWLAN.IconImage = CImageLoader.Load("./images/app/setup/wlan_3rd.png");
                _BtnNotCon.IconImage = CImageLoader.Load("./images/app/setup/no_sensor_3rd.png");
            }

            _BtnConPC.IconImage = CImageLoader.Load("./images/app/setup/pc.png");
            // The PC button accepts clicks only on the same platform that uses the first icon set;
            // on every other platform it is shown but disabled.
            _BtnConPC.Enabled = CConfiguration.Instance.Platform.Name == "Archos5";


            // set infotext1 in the list:
            _LblInfo1.Text = CConfiguration.Instance.UserSettings.FreeText[0] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[0] : String.Empty;

            // set infotext2 in the list:
            _LblInfo2.Text = CConfiguration.Instance.UserSettings.FreeText[1] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[1] : String.Empty;

            // set infotext3 in the list:
            _LblInfo3.Text = CConfiguration.Instance.UserSettings.FreeText[2] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[2] : String.Empty;

            // set infotext4 in the list:
            _LblInfo4.Text = CConfiguration.Instance.UserSettings.FreeText[3] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[3] : String.Empty;

            // Resize the labels and center them
            ResizeAndCenter(_LblInfo1);
            // Each label is scaled first and then centred on the panel's current width. For
            // example, a 784-wide panel and a label scaling to 495 give Left = (784 - 495) / 2 =
            // 144.
            ResizeAndCenter(_LblInfo2);
            ResizeAndCenter(_LblInfo3);
            ResizeAndCenter(_LblInfo4);

            // Fonts are assigned after resizing, so they do not affect the scaled label size.
            SetFont();

            _LblInfo1.ForeColor = l_TextColor;
            _LblInfo2.ForeColor = l_TextColor;
            _LblInfo3.ForeColor = l_TextColor;
            _LblInfo4.ForeColor = l_TextColor;

            _LblInfo1.BackColor = l_Color;
            _LblInfo2.BackColor = l_Color;
            _LblInfo3.BackColor = l_Color;
            _LblInfo4.BackColor = l_Color;

        }

        /// <summary>
        /// Centring uses this panel's Width at call time, so it is only correct if the panel
        /// already has its final width.
        /// </summary>
        private void ResizeAndCenter(Control p_Control)
        {
            p_Control.Size = CConfiguration.Instance.Platform.GetScaledSize(p_Control.Size);
            p_Control.Left = (Width - p_Control.Width) / 2;
        }

        #region IStartupSetupPanel

        /// <summary>
        /// Shows the panel and makes it accept input again; Deactivate reverses both steps.
        /// </summary>
        public void Activate()
        {
            Visible = true;
            Enabled = true;
        }

        public void Deactivate()
        {
            Enabled = false;
            Visible = false;
        }

        public void SensorLevelChanged(bool p_SensorLeveled)
        {
        }

        public void DateTimeSet()
        {
        }

        #endregion


        /// <summary>
        /// Only the info-label fonts are refreshed here; label texts and button texts are not
        /// touched.
        /// </summary>
        public void HandleLanguageChanged()
        {
            SetFont();
        }

        /// <summary>
        /// All four labels share the one configured font, and so must be changed together.
        /// </summary>
        private void SetFont()
        {
            _LblInfo1.Font = CConfiguration.Instance.SystemSettings.SetupPanel2Font;
            _LblInfo2.Font = CConfiguration.Instance.SystemSettings.SetupPanel2Font;
            _LblInfo3.Font = CConfiguration.Instance.SystemSettings.SetupPanel2Font;
            _LblInfo4.Font = CConfiguration.Instance.SystemSettings.SetupPanel2Font;
        }


        private void OnBtnConectUsbClick(object p_Sender, EventArgs p_EventArgs)
        {
            _Controller.ConnectToSensor(ENetworkAccess.Usb);
        }

        private void OnBtnConnnectWlanClick(object p_Sender, EventArgs p_EventArgs)
        {
            _Controller.ConnectToSensor(ENetworkAccess.Wlan);
        }


        private void OnBtnNoConClick(object p_Sender, EventArgs p_EventArgs)
        {
            // The no-sensor choice does not connect to anything; it closes the panel.
            _Controller.ClosePanel();
        }

        private void OnBtnConPcClick(object p_Sender, EventArgs p_EventArgs)
        {
            _Controller.ConnectToPc();
        }

        /// <summary>
        /// Runs on every repaint and reads FreeText[0] to FreeText[3], so the list needs at least
        /// four entries or an IndexOutOfRangeException is thrown. A non-empty text replaces the
        /// label; an empty one keeps what the label already shows. The labels are not resized again
        /// here.
        /// </summary>
        private void OnPaint(object p_Sender, PaintEventArgs p_EventArgs)
        {
            _LblInfo1.Text = CConfiguration.Instance.UserSettings.FreeText[0] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[0] : _LblInfo1.Text;
            _LblInfo2.Text = CConfiguration.Instance.UserSettings.FreeText[1] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[1] : _LblInfo2.Text;
            _LblInfo3.Text = CConfiguration.Instance.UserSettings.FreeText[2] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[2] : _LblInfo3.Text;
            _LblInfo4.Text = CConfiguration.Instance.UserSettings.FreeText[3] != String.Empty ? CConfiguration.Instance.UserSettings.FreeText[3] : _LblInfo4.Text;
        }

        private void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            // Send a message to the main controller to hide the left and the right ruler
            Application.Common.CMessageHideRuler l_MessageRulerHide = new Application.Common.CMessageHideRuler(true);
            // The ruler-hide request goes through the dispatcher; the Synchronize call below keeps
            // this Load handler from returning until the result is available.
            SyncObject<CMessageResult> l_ResultHide =
            CDispatcher.Instance.SendMessageAsync(l_MessageRulerHide);
            // Wait for the message to be asynchronous handled to ensure that all rulers are hidden
            l_ResultHide.Synchronize();

        }
    }
}
