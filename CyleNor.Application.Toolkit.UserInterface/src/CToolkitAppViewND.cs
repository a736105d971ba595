/*
 * Hosts a single toolkit box that fills the view and connects it to a toolkit controller, whose
 * model-change events trigger the box's redraws. Activation and deactivation go to the controller
 * and show or hide the view. The status panel list is built on Load, so GetAppStatusControls
 * returns null before the control has loaded.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.Application.Toolkit.UserInterface
{
    public partial class CToolkitAppViewND : UserControl, IApplicationView, IView
    {
        private CToolkitController _Controller;
        private List<UserControl>  _StatusControls;

        #region constructor
        public CToolkitAppViewND()
        {
            // The controller must exist before InitializeComponent and the subscription, and
            // _ToolkitBox exists only after InitializeComponent, so reordering these three lines
            // causes a null reference.
            CreateController();
            InitializeComponent();
            _Controller.ModelChanged += _ToolkitBox.OnModelChanged;
        }
        #endregion

        #region IView Members
        public List<UserControl> GetAppStatusControls()
        {
            return _StatusControls;
        }
        #endregion

        #region IBaseUserControlND Members
        public void CreateController()
        {
            _Controller = new CToolkitController();
        }

        public IViewController GetController()
        {
            return _Controller;
        }

        /// <summary>
        /// Only viewfinder-closed messages are handled, and only some of them reach the controller;
        /// every other message is ignored.
        /// </summary>
        public CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            if (p_Message is CMessageViewfinderClosed)
            {
                var l_Message = (CMessageViewfinderClosed)p_Message;
                if (l_Message.SensorDirection == null && l_Message.CrosshairOffset == Point.Empty)
                {
                    _Controller.ViewfinderClosed(l_Message.SensorDirection);
                }
            }
            // The result is always null, whatever message arrives.
            return null;
        }

        public void ActivateView(bool p_MeasurementApplicationChanged)
        {
            _Controller.Activate(p_MeasurementApplicationChanged);
            Visible = true;
        }

        public void DeactivateView()
        {
            _Controller.Deactivate();
            Visible = false;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Builds a one-element list holding a 362-pixel-wide placeholder panel; each Load replaces
        /// the list with a new one.
        /// </summary>
        private void InitStatusControls()
        {
            var l_StatusControl1 = new CPnlStatusPlaceholder();
            l_StatusControl1.Width = 362;
            _StatusControls = new List<UserControl>(new UserControl[] { l_StatusControl1 });
        }

        /// <summary>
        /// The cast succeeds only when the parent view's controller is a CMainController; otherwise
        /// it throws InvalidCastException.
        /// </summary>
        protected CMainController GetMainController()
        {
            return (CMainController)((IView)Parent).GetController();
        }
        #endregion

        #region event handlers
        protected virtual void OnLoad(object sender, System.EventArgs e)
        {
            InitStatusControls();
        }
        #endregion
    }
}
