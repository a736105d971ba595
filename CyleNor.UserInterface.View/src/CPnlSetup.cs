/*
 * Covers the main panel on a cold start and shows the startup setup panels one after the other in
 * its upper panel; the environment status bar of the main panel stays visible below it. Which
 * panels are shown, and in which order, ./startupSetup.xml says: each Panel element names a class
 * (assembly-qualified) that implements IStartupSetupPanel and has a constructor
 * (EventHandler, CStartupController). The panels are made when this panel is put on the main
 * panel, because the startup controller serves the main controller behind it. The touch screen
 * check is left out unless the CheckTouchScreen setting asks for it. NextSetupPanel closes the
 * panel shown (and skips as many as asked); after the last one, and as soon as a sensor is
 * connected, this panel hides and the startup controller completes the startup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;

using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Panel hosting the startup setup panels.
    /// </summary>
    internal class CPnlSetup : Panel
    {
        #region private members
        /// <summary>
        /// The file naming the startup setup panels.
        /// </summary>
        private const string _SetupFileName = "./startupSetup.xml";

        /// <summary>
        /// Hosts the startup setup panels; the main panel sets its height.
        /// </summary>
        private readonly Panel _UpperPnl;

        /// <summary>
        /// The startup setup panels in the order they are shown.
        /// </summary>
        private readonly List<IStartupSetupPanel> _Panels;

        /// <summary>
        /// Index of the panel shown; -1 before the setup starts, the panel count after it ended.
        /// </summary>
        private int _CurrentPanel;

        private CStartupController _StartupController;
        #endregion

        #region properties
        /// <summary>
        /// The upper panel hosting the startup setup panels.
        /// </summary>
        public Panel UpperPnl
        {
            get { return _UpperPnl; }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Creates the setup panel; the startup setup panels are made when it is put on the main panel.
        /// </summary>
        public CPnlSetup()
        {
            _Panels = new List<IStartupSetupPanel>();
            _CurrentPanel = -1;

            _UpperPnl = new Panel();
            _UpperPnl.Dock = DockStyle.Top;
            Controls.Add(_UpperPnl);

            if (CConfiguration.Instance != null)
            {
                BackColor = CConfiguration.Instance.GetColor(CColorID.DayBackground);
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Closes the panel shown and shows the next one, skipping p_PanelsToSkip panels; after the
        /// last panel the startup setup ends.
        /// </summary>
        /// <param name="p_PanelsToSkip">The number of panels to skip.</param>
        public void NextSetupPanel(int p_PanelsToSkip)
        {
            if (_CurrentPanel < 0 || _CurrentPanel >= _Panels.Count)
            {
                return;
            }

            _Panels[_CurrentPanel].Deactivate();
            ShowPanel(_CurrentPanel + 1 + p_PanelsToSkip);
        }

        /// <summary>
        /// Passes the level state on to the panel shown; a connected sensor ends the startup setup.
        /// </summary>
        /// <param name="p_SensorData">The sensor data that has changed.</param>
        public void HandleSensorDataChanged(ISensorData p_SensorData)
        {
            if (_CurrentPanel < 0 || _CurrentPanel >= _Panels.Count)
            {
                return;
            }

            ESensorState state = p_SensorData.State;
            if (state != ESensorState.Undefined && state != ESensorState.Disconnected && state != ESensorState.Connecting)
            {
                _Panels[_CurrentPanel].Deactivate();
                ShowPanel(_Panels.Count);
                return;
            }

            _Panels[_CurrentPanel].SensorLevelChanged(state != ESensorState.OffLevel);
        }

        /// <summary>
        /// Lets the panels show their texts in the language set in the localization.
        /// </summary>
        /// <param name="p_Language">Not read: the caller has set the language already.</param>
        public void ChangeLanguage(string p_Language)
        {
            foreach (IStartupSetupPanel panel in _Panels)
            {
                panel.HandleLanguageChanged();
            }
        }

        /// <summary>
        /// Tells the panels that date or time have been set.
        /// </summary>
        public void DateTimeSet()
        {
            foreach (IStartupSetupPanel panel in _Panels)
            {
                panel.DateTimeSet();
            }
        }
        #endregion

        #region private methods
        /// <summary>
        /// Starts the startup setup once this panel is on the main panel.
        /// </summary>
        protected override void OnParentChanged(EventArgs p_EventArgs)
        {
            base.OnParentChanged(p_EventArgs);

            IView mainView = Parent as IView;
            if (_StartupController == null && mainView != null)
            {
                _StartupController = new CStartupController((CMainController)mainView.GetController());
                CreatePanels();
                ShowPanel(0);
            }
        }

        /// <summary>
        /// Makes the panels named in the setup file.
        /// </summary>
        private void CreatePanels()
        {
            XmlDocument document = new XmlDocument();
            document.Load(_SetupFileName);

            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Panel"))
            {
                Type type = Type.GetType(element.GetAttribute("Type"), true);

                // the touch screen check is needed only after a calibration asked for it
                if (type == typeof(CPnlStartupSetup0a) && !CConfiguration.Instance.SystemSettings.CheckTouchScreen)
                {
                    continue;
                }

                IStartupSetupPanel panel = (IStartupSetupPanel)Activator.CreateInstance(type, new object[] { null, _StartupController });
                Control control = (Control)panel;
                control.Dock = DockStyle.Fill;
                panel.Deactivate();
                _UpperPnl.Controls.Add(control);
                _Panels.Add(panel);
            }
        }

        /// <summary>
        /// Shows the panel at p_Index; past the last panel the startup setup ends.
        /// </summary>
        private void ShowPanel(int p_Index)
        {
            if (p_Index < _Panels.Count)
            {
                _CurrentPanel = p_Index;
                ((Control)_Panels[_CurrentPanel]).BringToFront();
                _Panels[_CurrentPanel].Activate();
            }
            else
            {
                _CurrentPanel = _Panels.Count;
                Visible = false;
                _StartupController.ExitStartupSetup();
            }
        }
        #endregion
    }
}
