/*
 * Creates the application views (DISTO, VIEWFINDER, ...) by application id and keeps them. The main
 * panel has the views of all known applications made at the end of its construction, so the main
 * controller knows every application's controller before it starts up (it reads them, the VIEWFINDER's
 * too, without asking whether they are there). CConfiguration's CApplicationInfo names a view's assembly
 * (<namespace>.UserInterface.dll in the exe's folder) and its class. The new view is placed in the
 * application box of the main panel, hidden, and its controller is handed to the main controller.
 * Views are added behind the other controls of the main panel, so menus, result windows and the
 * startup setup stay on top of them; only the active view is visible.
 * One view at a time is active; dispatcher messages go to every view made so far.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Common;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Factory for the application views shown in the application box of the main panel.
    /// </summary>
    internal class CApplicationViewFactory
    {
        #region private members
        /// <summary>
        /// The main panel that hosts the views; the views find the main controller through it.
        /// </summary>
        private readonly CPnlMain _MainPanel;

        /// <summary>
        /// The views made so far, by application id.
        /// </summary>
        private readonly Dictionary<string, IApplicationView> _ApplicationViews;

        /// <summary>
        /// Size and position of the application box.
        /// </summary>
        private Rectangle _Geometry;

        /// <summary>
        /// The view shown at present, or null.
        /// </summary>
        private IApplicationView _ActiveView;
        #endregion

        #region constructor
        /// <summary>
        /// Creates the factory for the given main panel.
        /// </summary>
        /// <param name="p_MainPanel">The main panel hosting the views.</param>
        /// <param name="p_Geometry">Size and position of the application box.</param>
        public CApplicationViewFactory(CPnlMain p_MainPanel, Rectangle p_Geometry)
        {
            _MainPanel = p_MainPanel;
            _Geometry = p_Geometry;
            _ApplicationViews = new Dictionary<string, IApplicationView>();
        }
        #endregion

        #region public methods
        /// <summary>
        /// Makes the views of all known applications; called once the main panel has added its own controls.
        /// </summary>
        public void CreateApplicationBoxes()
        {
            foreach (string applicationId in CLicenseManager.Instance.GetKnownApplications())
            {
                GetApplicationBox(applicationId);
            }
        }

        /// <summary>
        /// Gets the view of an application; it is created the first time.
        /// </summary>
        /// <param name="p_ApplicationId">The application id, e.g. "DISTO".</param>
        /// <returns>The view of the application.</returns>
        public IApplicationView GetApplicationBox(string p_ApplicationId)
        {
            IApplicationView view;
            if (!_ApplicationViews.TryGetValue(p_ApplicationId, out view))
            {
                CApplicationInfo appInfo = CConfiguration.Instance.GetApplicationInfo(p_ApplicationId);
                view = (IApplicationView)appInfo.CreateView();

                Control control = (Control)view;
                control.Visible = false;
                control.Bounds = _Geometry;
                _MainPanel.Controls.Add(control);
                _ApplicationViews.Add(p_ApplicationId, view);

                // the controller of the view is known to the main controller from now on
                CMainController mainController = (CMainController)_MainPanel.GetController();
                mainController.AddApplicationController(p_ApplicationId, (IAppController)view.GetController());
            }
            return view;
        }

        /// <summary>
        /// Shows the view of an application and deactivates the one shown before.
        /// </summary>
        /// <param name="p_ApplicationId">The application id.</param>
        /// <param name="p_MeasurementApplicationChanged">true, if the measurement application has changed</param>
        public void ActivateApplicationBox(string p_ApplicationId, bool p_MeasurementApplicationChanged)
        {
            IApplicationView view = GetApplicationBox(p_ApplicationId);

            if (_ActiveView != null && _ActiveView != view)
            {
                _ActiveView.DeactivateView();
            }
            _ActiveView = view;

            view.ActivateView(p_MeasurementApplicationChanged);
        }

        /// <summary>
        /// Passes a dispatcher message to every view made so far.
        /// </summary>
        /// <param name="p_Message">The message.</param>
        public void BroadcastMessage(CDispatcherMessage p_Message)
        {
            // a copy: a view handling the message may cause another view to be made
            foreach (IApplicationView view in new List<IApplicationView>(_ApplicationViews.Values))
            {
                view.OnMessage(p_Message);
            }
        }

        /// <summary>
        /// Moves and resizes all views to the new application box.
        /// </summary>
        /// <param name="p_Geometry">Size and position of the application box.</param>
        public void Resize(Rectangle p_Geometry)
        {
            _Geometry = p_Geometry;
            foreach (IApplicationView view in _ApplicationViews.Values)
            {
                ((Control)view).Bounds = _Geometry;
            }
        }
        #endregion
    }
}
