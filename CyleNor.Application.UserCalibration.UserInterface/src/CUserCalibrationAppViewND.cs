/*
 * Wraps a user calibration controller in a Windows Forms panel and relays view calls to it. The
 * constructor creates the controller, lays out the panel and applies a configured background
 * colour. After that, the dispatcher reaches the controller through OnMessage, while ActivateView
 * and DeactivateView forward to it before changing visibility. InitStatusControls runs from the
 * Load event that the designer file wires up.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Application.MainController;
using CyleNor.Application.UserCalibration;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;
using CyleNor.Application.Common;

namespace CyleNor.Application.UserCalibration.UserInterface
{
    public partial class CUserCalibrationAppViewND : UserControl, IApplicationView, IView
    {
        private CUserCalibrationController _Controller;
        #region Constructor

        public CUserCalibrationAppViewND()
        {
            // Created before InitializeComponent, so _Controller already exists before the panel
            // can be shown or receive messages.
            CreateController();

            InitializeComponent();

            // Without a configuration instance the designer's default background colour stays in
            // place.
            if (CConfiguration.Instance != null)
            {
                this.BackColor = CConfiguration.Instance.GetColor(120);
            }
        }
        #endregion

        #region Provisorisch

        /// <summary>
        /// Handed out by reference from GetAppStatusControls, not copied, so callers share this
        /// list with the panel.
        /// </summary>
        List<UserControl> _StatusControls;

        public List<UserControl> GetAppStatusControls()
        {
            return _StatusControls;
        }
        #endregion

        #region IView members

        /// <summary>
        /// Create the UserCalibration Application Controller.
        /// </summary>
        public void CreateController()
        {
            _Controller = new CUserCalibrationController();
        }

        /// <summary>
        /// Returns the associated UserCalibration Application Controller.
        /// </summary>
        /// <returns>UserCalibration Application Controller.</returns>
        public IViewController GetController()
        {
            return _Controller;
        }

        /// <summary>
        /// This method is called when the UserCalibrationAppViewND gets a message from the MessageDispatcher.
        /// </summary>
        /// <param name="p_Message">Message</param>
        /// <returns>Message result or null</returns>
        public CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            // Only viewfinder-closed messages are handled; every message, handled or not, gets a
            // null result.
            if (p_Message is CMessageViewfinderClosed)
            {
                CMessageViewfinderClosed l_Message = (CMessageViewfinderClosed)p_Message;
                _Controller.ViewfinderClosed(l_Message.CrosshairOffset);
            }
            return null;
        }

        /// <summary>
        /// This method activates the appropriate part of the User Interface.
        /// </summary>
        /// <param name="p_MeasurementApplicationChanged">BLUE CURSOR changed to YELLOW CURSOR => must be TRUE</param>
        public void ActivateView(
            bool p_MeasurementApplicationChanged
            )
        {
            // The controller is activated before the panel becomes visible, and DeactivateView
            // keeps the same order when hiding.
            _Controller.Activate(p_MeasurementApplicationChanged);
            this.Visible = true;
        }


        /// <summary>
        /// This method deactivates the appropriate part of the User Interface.
        /// </summary>
        public void DeactivateView()
        {
            _Controller.Deactivate();
            this.Visible = false;
        }

        #endregion
        protected CMainController GetMainController()
        {
            // Requires Parent to implement IView and its controller to be a CMainController;
            // otherwise the cast throws.
            return (CMainController)((IView)Parent).GetController();
        }

        /// <summary>
        /// The application has no status of its own: one placeholder fills the status bar.
        /// </summary>
        private void InitStatusControls()
        {
            var l_StatusControl1 = new CPnlStatusPlaceholder();
            l_StatusControl1.Width = 362;
            _StatusControls = new List<UserControl>(new UserControl[] { l_StatusControl1 });
        }

        #region Initialize Control
        /// <summary>
        /// Wired to Load in InitializeComponent, so InitStatusControls runs before the control is
        /// first displayed.
        /// </summary>
        protected virtual void OnLoad(Object sender, EventArgs e)
        {
            InitStatusControls();
        }
        #endregion
    }
}
