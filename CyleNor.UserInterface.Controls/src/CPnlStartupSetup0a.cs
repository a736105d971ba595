/*
 * Asks the operator to check the touch screen calibration. Activate starts a one-second timer, and
 * each tick lowers the seconds shown on the countdown label. When the count runs out, the
 * calibration is cleared, the CheckTouchScreen setting is turned off and saved, and the startup
 * controller closes the panel. Reset does the same at once. Repeat stops the countdown and starts
 * a new calibration. Next keeps the calibration, turns off the setting and closes. The timer,
 * _TimeElapsed and _Active are shared by the activation, visibility and tick handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core.Platform;
using CyleNor.Core.Configuration;
using CyleNor.UserInterface.Common;
using CyleNor.Core.Localization;
using GMath = CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Messaging;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Application.MainController;

namespace CyleNor.UserInterface.Controls
{
    public partial class CPnlStartupSetup0a : UserControl, IStartupSetupPanel
    {
        /// <summary>
        /// Counts timer ticks since the countdown began. Activate does not reset it, so a later
        /// activation carries on from the count already reached.
        /// </summary>
        private int _TimeElapsed; //time since popup apppeared
        /// <summary>
        /// Stays at 15 only when no configuration instance exists; otherwise the constructor
        /// replaces it with the configured CheckTouchScreenTime.
        /// </summary>
        private readonly int _MaxWaitTime = 15; //15 seconds to check calibration
        /// <summary>
        /// Ensures that only the first Activate starts the timer, and lets OnVisibleChanged pause
        /// or resume the timer only while the panel is active.
        /// </summary>
        private bool _Active;
        private readonly CStartupController _StartupController;
        public CStartupController StartupController
        {
            get { return _StartupController; }
        }


        /// <summary>
        /// Startup setup screen that shows the procedure for checking the touh screen calibration
        /// </summary>
        /// <param name="p_StrtupCtrl"></param>
        public CPnlStartupSetup0a(EventHandler p_Callback, CStartupController p_StrtupCtrl)
        {
            InitializeComponent();

            _BtnNextScreen.Text = string.Empty;
            _BtnNextScreen.IconImage = CImageLoader.Load("./images/app/setup/next.png");

            _BtnReset.Text = string.Empty;
            _BtnReset.IconImage = CImageLoader.Load("./images/app/setup/cleartouchcalibration.png");

            _BtnRepeat.Text = string.Empty;
            _BtnRepeat.IconImage = CImageLoader.Load("./images/app/setup/repeattouchcalibration.png");

            _StartupController = p_StrtupCtrl;
            SetFonts();
            
            //local
            _LblCheckTochCalibration.Text = CLocalization.Instance.GetLocalizedText("startup.touchscreen.check");
            _LblCheckTochCalibration.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            
            _LblDrawArea.Text = CLocalization.Instance.GetLocalizedText("startup.touchscreen.draw");
            _LblDrawArea.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);

            _LblResetTimer.ForeColor = CConfiguration.Instance.GetColor(CColorID.FontInfo);
            UpdateResetTimerLabel(_MaxWaitTime);

            // background
            if (CConfiguration.Instance != null)
            {
                BackColor = CConfiguration.Instance.GetColor(CColorID.DayBackground);
                _MaxWaitTime = CConfiguration.Instance.SystemSettings.CheckTouchScreenTime;
                UpdateResetTimerLabel(_MaxWaitTime);
            }
        }


        #region set startup / ruler setup screens functionality
        /// <summary>
        /// Enables this panel to receive and handle user inputs
        /// </summary>
        public void Activate()
        {
            Visible = true;
            Enabled = true;

            // Calling Activate again while already active does not restart the timer or change the
            // elapsed count.
            if (!_Active)
            {
                _Active = true;
                _TimerResetTouch.Start();
            }
        }

        /// <summary>
        /// DeAktivates this panel to receive and handle user inputs
        /// </summary>
        public void Deactivate()
        {
            _Active = false;
            _TimerResetTouch.Stop();

            Visible = false;
            Enabled = false;
        }

        /// <summary>
        /// Called by the startup setup controller, when the sensor levelling status changes.
        /// </summary>
        /// <param name="p_SensorLeveled"></param>
        public void SensorLevelChanged(bool p_SensorLeveled)
        {
        }

        /// <summary>
        /// Called by the startup setup controller, when the system time has been set
        /// </summary>
        public void DateTimeSet()
        {
        }
        #endregion

        #region language/font setup
        /// <summary>
        /// Sets every element to his language and font
        /// </summary>
        public void HandleLanguageChanged()
        {
            // Reapplies the fonts, which SetFonts reads from the current system settings, and
            // fetches the label texts again.
            SetFonts();
            _LblCheckTochCalibration.Text = CLocalization.Instance.GetLocalizedText("startup.touchscreen.check");
            _LblDrawArea.Text = CLocalization.Instance.GetLocalizedText("startup.touchscreen.draw");
            UpdateResetTimerLabel(_MaxWaitTime - _TimeElapsed);
        }

        /// <summary>
        /// Sets the fonts of elements in this panel
        /// </summary>
        private void SetFonts()
        {
            _LblCheckTochCalibration.Font = CConfiguration.Instance.SystemSettings.HeadlineFont;
            _LblDrawArea.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
            _LblResetTimer.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
        }
        #endregion


        /// <summary>
        /// Shows the seconds left until the touch screen calibration is reset
        /// </summary>
        private void UpdateResetTimerLabel(int p_SecondsLeft)
        {
            string sSecondsText = p_SecondsLeft.ToString();
            // The remaining seconds are passed as an argument to the localized "timeleft" text,
            // which places them in the message.
            _LblResetTimer.Text = CLocalization.Instance.GetLocalizedText("startup.touchscreen.timeleft", sSecondsText);
        }

        #region button events
        /// <summary>
        /// Clears the calibration before stopping the timer and closing, so the panel closes with
        /// the calibration already reset and the setting saved.
        /// </summary>
        private void OnBtnReset(object sender, EventArgs e)
        {
            ClearTouchScreenCalibration();
            _TimerResetTouch.Stop();
            _StartupController.ClosePanel();
        }

        private void ClearTouchScreenCalibration()
        {
            if (CConfiguration.Instance != null)
            {
                CConfiguration.Instance.Platform.TouchScreenReset();
                // Turns off the CheckTouchScreen setting and saves it with Save so the change is
                // stored.
                CConfiguration.Instance.SystemSettings.CheckTouchScreen = false;
                CConfiguration.Instance.SystemSettings.Save();
            }
        }

        /// <summary>
        /// The countdown stops but the panel stays open; nothing here restarts the timer once the
        /// calibration has run.
        /// </summary>
        private void OnBtnRepeat(object p_Sender, EventArgs p_EventAgrs)
        {
            _TimerResetTouch.Stop();
            if (CConfiguration.Instance != null)
            {
                CConfiguration.Instance.Platform.TouchScreenCalibrate();
            }
        }

        /// <summary>
        /// Saves the same CheckTouchScreen change as the reset path but leaves the current
        /// calibration in place.
        /// </summary>
        private void OnBtnNextScreen(object p_Sender, EventArgs p_EventAgrs)
        {
            if (CConfiguration.Instance != null)
            {
                CConfiguration.Instance.SystemSettings.CheckTouchScreen = false;
                CConfiguration.Instance.SystemSettings.Save();
            }

            _TimerResetTouch.Stop();
            _StartupController.ClosePanel();
        }
        #endregion

        #region individual events
        /// <summary>
        /// Sends a hide-ruler message and calls Synchronize on the returned object before Load
        /// returns.
        /// </summary>
        private void OnLoad(object p_Sender, EventArgs p_EventAgrs)
        {
            CMessageHideRuler _Message = new CMessageHideRuler(true);

            SyncObject<CMessageResult> _SyncHideRuler = CDispatcher.Instance.SendMessageAsync(_Message);
            _SyncHideRuler.Synchronize();
        }

        private void OnVisibleChanged(object p_Sender, EventArgs p_EventAgrs)
        {
            if (_Active)
            {
                // While active, the timer follows visibility: hiding pauses it and showing resumes
                // it, and _TimeElapsed keeps its count across the pause.
                _TimerResetTouch.Enabled = Visible;
            }
        }

        private void OnResetTouchTimer(object p_Sender, EventArgs p_EventAgrs)
        {
            // Skips any tick that arrives after the timer has been stopped.
            if (_TimerResetTouch.Enabled)
            {
                // With a wait of 15, ticks 1 to 15 show 14 down to 0. Only the 16th tick, about 16
                // seconds after the start, clears the calibration.
                if (_TimeElapsed < _MaxWaitTime)
                {
                    _TimeElapsed++;
                    UpdateResetTimerLabel(_MaxWaitTime - _TimeElapsed);
                }
                else
                {
                    // time has passed, reset touch screen
                    ClearTouchScreenCalibration();
                    // Stops the timer before ClosePanel so that no later tick clears the
                    // calibration or closes the panel a second time.
                    _TimerResetTouch.Stop();
                    _StartupController.ClosePanel();
                }
            }
        }
        #endregion
    }
}
