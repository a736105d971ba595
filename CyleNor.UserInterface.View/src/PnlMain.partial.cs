/*
 * Hosts the main screen: it holds the operation bar, headline, status bars, menu, toolboxes, setup
 * panel and result selection windows, and connects them to the main controller and to the
 * application boxes. The constructor creates the controller first, then the application view
 * factory, the status control for Dist measurement and the blink timer. Each child control is
 * attached by assigning its property, whose setter also adds it to Controls. ActivateView wires
 * the event handlers and pushes the current application into the bars. OnMessage handles
 * dispatcher messages by type and then forwards each one to every application box. All bars and
 * ResWindows must be assigned before ActivateView or the first timer tick, because those
 * dereference them without null checks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using CyleNor.GeoModel.Common;
using CyleNor.Core;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Application.Common;
using CyleNor.Application.Viewfinder.UserInterface;
using CyleNor.Application.Viewfinder;
using CyleNor.Application.MainController;
using CyleNor.UserInterface.Common;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// The main panel that contains all operation or status bars and the application box.
    /// </summary>
    internal abstract class CPnlMain : Panel, IView
    {        
        #region private members
        /// <summary>
        /// Factory for the different application boxes.
        /// </summary>
        protected readonly CApplicationViewFactory _ApplicationViews;

        /// <summary>
        /// Holds the Dist, Target and menu buttons and the viewfinder lock flag, which
        /// ApplicationChanged, OnSensorDataChanged, OnMessage and OnMainToolClicked read and reset.
        /// </summary>
        private CMainOperationBar _MainOperationBar;
        private CAppToolBox _AppToolbox;
        private CHeadlineND _HeadlineND;
        private CEnvStatusBar _EnvStatusBar;
        private CAppStatusBar _AppStatusBar;
        private CPnlGradient _BaseLine;
        /// <summary>
        /// Selection slots filled from index 0 upward by ShowSelection. The array length caps how
        /// many valid results can be listed at once.
        /// </summary>
        private CResultWindowSelection[] _ResWindows;
        private CPnlSetup _SetupPanel;
        /// <summary>
        /// Created once in the constructor and added again as the last item of the status bar's
        /// flow panel each time SetAppStatus runs.
        /// </summary>
        private readonly CPnlAppStatusDist _StatusDistMeasurement;
        private CPnlAlternativeToolbox _AlternativeToolbox;
        private CPnlMenu _PnlMenu;

        /// <summary>
        /// Created by CreateController before anything else in the constructor. Nearly every method
        /// here dereferences it.
        /// </summary>
        private CyleNor.Application.MainController.CMainController _Controller;
        /// <summary>
        /// Controller of the application box activated last. It is replaced in ApplicationChanged
        /// and stays null until the first call, yet CMessageToolsChanged reads tools from it.
        /// </summary>
        private CyleNor.Application.Common.IAppController _AppController;

        /// <summary>
        /// Flipped on each timer tick and passed to the bars, so their blinking elements alternate
        /// between two states.
        /// </summary>
        private bool _StateBlinkOn = false;
        /// <summary>
        /// True from ShowSelection until HideResultSelection. UpdateResultWindow and the
        /// localization branch of OnMessage refresh ResWindows only while it is set.
        /// </summary>
        private bool _SelectionVisible = false;

        /// <summary>
        /// Owned by _Components. It starts with 500 ms in InitializeComponent, and the constructor
        /// overrides that with the configured blink time when a configuration exists.
        /// </summary>
        private System.Windows.Forms.Timer _BlinkTimer;
        private System.ComponentModel.IContainer _Components;
        #endregion

        #region public properties
        /// <summary>
        /// The tool box.
        /// </summary>
        internal CAppToolBox AppToolbox
        {
            get
            {
                return _AppToolbox;
            }
            set
            {
                _AppToolbox = value;
                // The setter is what parents the toolbox to this panel. Assigning a new value adds
                // it to Controls without removing the previous one here.
                this.Controls.Add(_AppToolbox);
            }
        }

        /// <summary>
        /// Panel for the setup.
        /// </summary>
        internal CPnlSetup SetupPanel
        {
            get
            {
                return _SetupPanel;
            }
            set
            {
                _SetupPanel = value;
                // The setup panel also receives sensor data, startup-panel and date-time messages
                // through OnMessage and OnSensorDataChanged.
                this.Controls.Add(_SetupPanel);
            }
        }

        /// <summary>
        /// The measurement commands.
        /// </summary>
        public CPnlAlternativeToolbox AlternativeToolbox
        {
            get
            {
                return _AlternativeToolbox;
            }
            set
            {
                _AlternativeToolbox = value;
                // Starts out however the caller configured it. ShowAlternativeToolbox and
                // HideAlternativeToolbox switch its Visible and Enabled states against
                // _AppToolbox.
                this.Controls.Add(_AlternativeToolbox);
            }
        }

        /// <summary>
        /// The main operation bar.
        /// </summary>
        internal CMainOperationBar MainOperationBar
        {
            get
            {
                return _MainOperationBar;
            }
            set
            {
                _MainOperationBar = value;
                // Once added, the bar raises MainToolClicked. That event is wired to
                // OnMainToolClicked only in SetAllEventHandlers.
                this.Controls.Add(_MainOperationBar);
            }
        }

        /// <summary>
        /// The headline and notification display (Headline ND). 
        /// </summary>
        public CHeadlineND HeadlineND
        {
            get
            {
                return _HeadlineND;
            }
            set
            {
                _HeadlineND = value;
                // Several message branches check the backing field for null before using it, but
                // ApplicationChanged and the localization branch use it directly.
                this.Controls.Add(_HeadlineND);
            }
        }
        
        /// <summary>
        /// The status bar for environmental parameters.
        /// </summary>
        public CEnvStatusBar EnvStatusBar
        {
            get
            {
                return _EnvStatusBar;
            }
            set
            {
                _EnvStatusBar = value;
                this.Controls.Add(_EnvStatusBar);
            }
        }

        /// <summary>
        /// The status line for certain applications.
        /// </summary>
        public CAppStatusBar AppStatusBar
        {
            get
            {
                return _AppStatusBar;
            }
            set
            {
                _AppStatusBar = value;
                this.Controls.Add(_AppStatusBar);
            }
        }

        /// <summary>
        /// The menu panel.
        /// </summary>
        internal CPnlMenu PnlMenu
        {
            get
            {
                return _PnlMenu;
            }
            set
            {
                _PnlMenu = value;
                // ToggleMenu and CloseMenu do nothing until this is assigned. ActivateView and the
                // localization branch use it without a check.
                this.Controls.Add(_PnlMenu);
            }
        }

        /// <summary>
        /// The panel without backgroud which lies on top of all elements and forms a line  to divide the main UI.
        /// </summary>
        public CPnlGradient BaseLine
        {
            get
            {
                return _BaseLine;
            }
            set
            {
                _BaseLine = value;
                // Added like the other bars. No other member here reads it.
                this.Controls.Add(_BaseLine);
            }
        }


        /// <summary>
        /// Unlike the other properties, this setter does not add the windows to Controls. They have
        /// to be parented elsewhere. It must be set before ActivateView, whose SetAllEventHandlers
        /// iterates it.
        /// </summary>
        public CResultWindowSelection[] ResWindows
        {
            get
            {
                return _ResWindows;
            }
            set
            {
                _ResWindows = value;
            }
        }
        #endregion

        #region constructor/destructor
        /// <summary>
        /// Default ctor.
        /// </summary>
        protected CPnlMain()
        {
            // Sets the background of the whole panel before any child control is created.
            BackColor = Color.White;
            // the constructor of the main controller may cause the sensor initialization,
            // which in turn may create some dialogs. These dialogs have this panel as parent,
            // so the controller has to be created on this panel...
            CreateController();
            // GetAppBoxGeometry is virtual and is called from the base constructor. A derived
            // override therefore runs before the derived constructor body and must not depend on
            // fields set there.
            _ApplicationViews = new CApplicationViewFactory(this, GetAppBoxGeometry());
            // Created before InitializeComponent so SetAppStatus always has a control to append.
            _StatusDistMeasurement = new CPnlAppStatusDist();
            // Creates _BlinkTimer. The configured interval below can only be applied after this
            // call.
            InitializeComponent();
            // The handler attached here has an empty body, so enabling or disabling the panel has
            // no effect from this class.
            this.EnabledChanged += EnabledChangedHandler;

            // Without a configuration instance, the timer keeps the 500 ms set in
            // InitializeComponent.
            if (CConfiguration.Instance != null)
            {
                _BlinkTimer.Interval = CConfiguration.Instance.SystemSettings.TimerIconBlinkTime;
            }
        }

        /// <summary>
        /// The timer is enabled immediately, so ticks begin once the message loop runs.
        /// OnBlinkTimerTicked then needs MainOperationBar, EnvStatusBar and AppStatusBar to be
        /// assigned.
        /// </summary>
        private void InitializeComponent()
        {
            _Components = new System.ComponentModel.Container();
            _BlinkTimer = new System.Windows.Forms.Timer(_Components);
            SuspendLayout();
            _BlinkTimer.Enabled = true;
            _BlinkTimer.Interval = 500;
            _BlinkTimer.Tick += OnBlinkTimerTicked;
            ResumeLayout(false);
        }
        #endregion

        #region Event Handler
        private void EnabledChangedHandler(object p_Sender, EventArgs p_EventArgs)
        {
        }
        #endregion

        #region protected methods
        /// <summary>
        /// opens or closes the menu
        /// </summary>
        public void ToggleMenu()
        {
            // The menu only opens or closes when a menu panel has been assigned and the current
            // application has an application box.
            if (_PnlMenu != null)
            {
                // opens the menu only if an application is active
                IView applicationView = _ApplicationViews.GetApplicationBox(_Controller.CurrentApplication.ApplicationID);
                // A null box means the factory knows no view for the current application id, and
                // then nothing happens.
                if (applicationView != null)
                {
                    // If the menu is already visible, CloseMenu hides it, re-enables the toolbox
                    // and reopens the live window.
                    if (_PnlMenu.Visible == true)
                    {
                        CloseMenu(this);
                    }
                    else
                    {
                        // Opening collapses the menu to its top level, raises it above the
                        // application box and disables the toolbox so the toolbox takes no input
                        // while the menu is open.
                        _PnlMenu.CollapseAll();
                        _PnlMenu.BringToFront();
                        _AppToolbox.Enabled = false;

                        // The menu content is fetched from the controller on each opening, so it
                        // reflects the current application.
                        _PnlMenu.Menu = _Controller.GetMenu();
                        _PnlMenu.Visible = true;
                        // This flag mirrors the menu's visibility for the controller. CloseMenu
                        // clears it again.
                        _Controller.IsMenuOpen = true;
                    }
                }
            }
        }

        /// <summary>
        /// Fills and shows the result selection.
        /// </summary>
        public void ShowSelection()
        {
            // Counts filled slots. For results [a, NaN, b]: slot 0 shows index 0; slot 1 is hidden
            // at i=1, then reused for index 2 at i=2. Later slots are hidden in the second loop.
            int activeResults = 0;
            // Each observed result is tested in order; the slot it takes depends only on how many
            // valid results came before it.
            for (int i = 0; i < _Controller.ObservedResults.Count; i++)
            {
                // Null results and results whose value is NaN get no slot.
                if (_Controller.ObservedResults[i] != null && !double.IsNaN(_Controller.ObservedResults[i].Value))
                {
                    // Every window receives the whole list plus an index, so each one displays a
                    // single entry of the shared list.
                    _ResWindows[activeResults].Results = _Controller.ObservedResults;
                    _ResWindows[activeResults].IndexDisplayedResult = i;
                    _ResWindows[activeResults].Visible = true;
                    _ResWindows[activeResults].BringToFront();
                    _ResWindows[activeResults].UpdateResults();
                    // Removing the handler before adding it keeps repeated ShowSelection calls
                    // from attaching it twice.
                    _ResWindows[activeResults].ResultIconClicked -= OnResultSelectionIconClicked;
                    _ResWindows[activeResults].ResultIconClicked += OnResultSelectionIconClicked;
                    activeResults++;
                }
                else
                {
                    // Hides the slot the next valid result would take. That slot is shown again if
                    // such a result follows.
                    _ResWindows[activeResults].Visible = false;
                }
            }

            // Hides every slot beyond the last filled one, including slots left over from a longer
            // earlier list.
            for (int i = activeResults; i < _ResWindows.Length; i++)
            {
                _ResWindows[i].Visible = false;
            }

            _SelectionVisible = true;
        }

        /// <summary>
        /// Hides every slot. Most user actions call this first, so any other interaction closes the
        /// selection.
        /// </summary>
        public void HideResultSelection()
        {
            for (int i = 0; i < _ResWindows.Length; i++)
            {
                _ResWindows[i].Visible = false;
            }
            _SelectionVisible = false;
        }

        /// <summary>
        /// closes the menu
        /// </summary>
        public void CloseMenu(object p_Sender)
        {
            // Without a menu panel this does nothing at all, so the live window is not reopened
            // either.
            if (_PnlMenu != null)
            {
                if (_PnlMenu.Visible)
                {
                    // Only a visible menu is sent behind the other controls before it is hidden.
                    _PnlMenu.SendToBack();
                }
                _PnlMenu.Visible = false;
                // Re-enables the toolbox that ToggleMenu disabled.
                _AppToolbox.Enabled = true;
                _Controller.IsMenuOpen = false;

                // Runs on every call while a menu panel exists, even when the menu was already
                // closed. The Dist and Target clicks call CloseMenu unconditionally, so they also
                // trigger this.
                CConfiguration.Instance.Platform.OpenLiveWindow(); 
            }
        }

        /// <summary>
        /// gets the size and position of the application box
        /// </summary>
        /// <returns>the geometry</returns>
        virtual internal Rectangle GetAppBoxGeometry()
        {
            // Base geometry as x, y, width, height. Derived panels override it to fit their
            // screen. It is read once, in the constructor, for the view factory.
            return new Rectangle(0, 0, 100, 50);
        }

        /// <summary>
        /// gets the size and position of the tool box
        /// </summary>
        /// <returns>the geometry</returns>
        virtual internal Rectangle GetToolboxGeometry()
        {
            // Base toolbox rectangle of 20 by 80 at (80, 10). Derived panels override it.
            return new Rectangle(80, 10, 20, 80);
        }

        /// <summary>
        /// gets the size and position of the result window
        /// </summary>
        /// <returns>the geometry</returns>
        virtual internal Rectangle GetResWindowGeometry(int p_Index)
        {
            // The base version ignores p_Index, so every selection window gets the same rectangle
            // unless a derived panel overrides it.
            return new Rectangle(110, 50, 294, 50);
        }

        /// <summary>
        /// Creates the main controller
        /// </summary>
        public void CreateController()
        {
            // Replaces _Controller. Handlers attached earlier by SetAllEventHandlers or the
            // sensor-created message stay attached to the previous instance.
            _Controller = new CyleNor.Application.MainController.CMainController();
        }

        /// <summary>
        /// Returns the main controller.
        /// </summary>
        /// <returns>The main controller.</returns>
        public IViewController GetController()
        {
            // Returns the same controller instance this panel uses, exposed through
            // IViewController.
            return _Controller;
        }

        /// <summary>
        /// Activates the GUI and initializes all bars.
        /// </summary>
        public void ActivateView(bool p_MeasurementApplicationChanged)
        {
            // The panel is made visible before any bar is updated.
            Visible = true;
            // The handlers are removed and added again, so calling ActivateView repeatedly does
            // not stack subscriptions.
            SetAllEventHandlers();

            // Refreshes the menu content before the application change is applied.
            _PnlMenu.Menu = _Controller.GetMenu();
            // Pushes the current application into the headline, the toolbox, the status bar and
            // the application box.
            ApplicationChanged(_Controller.CurrentApplication.ApplicationID, p_MeasurementApplicationChanged);
            SetApplicationName();
            // A null sender takes the reset branch and shows the Dist and viewfinder buttons as
            // disabled and the sensor as disconnected. A later real sensor event restores the
            // actual state.
            OnSensorDataChanged(null, default(ESensorState));

            // Turns the right-click emulator off while this view is active. DeactivateView turns
            // it back on.
            CConfiguration.Instance.Platform.SetRightClickEmulator(false, FindForm());
        }

        /// <summary>
        /// Deactivates this view which is invisible afterwards.
        /// </summary>
        public void DeactivateView()
        {
            // The emulator is turned back on before the panel is hidden.
            CConfiguration.Instance.Platform.SetRightClickEmulator(true, FindForm());
            Visible = false;
        }

        private void ApplicationChanged(string p_NewApplicationId, bool p_MeasurementApplicationChanged)
        {
            // Logs the id of every application switch at debug level.
            _Controller.Logger.Debug("PnlMain.ApplicationChanged new=" + p_NewApplicationId);

            // update application name in the headline
            string localized = _Controller.GetApplicationName(p_NewApplicationId);
            // The localized measurement application name is passed along with the application name
            // text to build the headline.
            string measurement = CLocalization.Instance.GetLocalizedText(_Controller.CurrentMeasurementApplication.ApplicationName);
            _HeadlineND.ApplicationName = CLocalization.Instance.GetLocalizedText(localized, measurement);


            // The viewfinder lock is cleared whenever the new application is not the viewfinder,
            // so a lock never carries over to another application.
            if (p_NewApplicationId != "VIEWFINDER")
            {
                _MainOperationBar.ButtonViewfinderLocked = false;
            }

            _ApplicationViews.ActivateApplicationBox(p_NewApplicationId, p_MeasurementApplicationChanged);

            // we assume the application view is changed when this method is called
            if (_HeadlineND != null)
            {
                // Rebinds the headline result window to the controller's current result list.
                _HeadlineND.ResultWindow.Results = _Controller.ObservedResults;

                if (p_MeasurementApplicationChanged)
                {
                    // An empty preferred result lets UpdateResultWindow choose the first non-NaN
                    // result again.
                    _HeadlineND.ResultWindow.PreferredResult = string.Empty;
                }
                
                // Always starts the display at the first result, whatever was shown before.
                _HeadlineND.ResultWindow.IndexDisplayedResult = 0;
            }

            // The box's controller must implement IAppController, otherwise the cast throws
            // InvalidCastException.
            _AppController = (IAppController)_ApplicationViews.GetApplicationBox(p_NewApplicationId).GetController();
            // Hands the main controller's measurement file to the new application controller
            // before its tools are read.
            _AppController.MeasurementFile = _Controller.MeasurementFile;
            // Replaces the toolbox contents with the tools of the new application.
            AppToolbox.Tools = _AppController.GetAppTools();
            // Rebuilds the status bar from the controls the new box supplies.
            SetAppStatus((_ApplicationViews.GetApplicationBox(p_NewApplicationId)).GetAppStatusControls());

            SetApplicationName();
            // Recomputes the Dist and viewfinder button states for the new application.
            SetSensorAccessibilty(_Controller.IsSensorAccessible, _Controller.IsDistEnabled, _Controller.Sensor);
            HideResultSelection();
            // Starting the reference height is the last step of every application change.
            _Controller.StartReferenceHeight();
        }

        private void SetSensorAccessibilty(bool p_SensorAccessible, bool p_DistEnabled, ISensor p_Sensor)
        {
            // A missing sensor is treated as disconnected.
            ESensorState state = (p_Sensor == null) ? ESensorState.Disconnected : p_Sensor.SensorData.State;
            // Only an accessible sensor in Ready state counts as connected. For example,
            // accessible with state OffLevel gives false, and both buttons are disabled.
            bool sensorConnected = p_SensorAccessible && (state == ESensorState.Ready);

            // Dist additionally requires the controller's Dist flag.
            bool enableDist = sensorConnected && p_DistEnabled;
            _MainOperationBar.ButtonDistEnabled = enableDist;
            _MainOperationBar.ButtonViewfinderEnabled = sensorConnected;
        }

        private void SetAppStatus(List<UserControl> p_Controls)
        {
            // A null list leaves the current status bar contents unchanged.
            if (p_Controls != null)
            {
                // Layout is suspended while the controls are cleared and re-added, so it is
                // computed once at ResumeLayout.
                _AppStatusBar.FlowPanel.SuspendLayout();
                _AppStatusBar.FlowPanel.Controls.Clear();

                foreach (UserControl control in p_Controls)
                {
                    // Each control is made at least as tall as the bar minus its own vertical
                    // margins. For example, a 40-pixel bar with margins 3 and 3 gives 34.
                    control.MinimumSize = new Size(control.Width, _AppStatusBar.Height - control.Margin.Bottom - control.Margin.Top);
                    _AppStatusBar.FlowPanel.Controls.Add(control);
                }

                // The Dist status control always comes last, and its minimum height is the full
                // bar height with no margin deducted.
                _StatusDistMeasurement.MinimumSize = new Size(_StatusDistMeasurement.Width, _AppStatusBar.Height);
                _AppStatusBar.FlowPanel.Controls.Add(_StatusDistMeasurement);

                _AppStatusBar.FlowPanel.ResumeLayout();
            }
        }

        private void SetApplicationName()
        {
        }


        /// <summary>
        /// May be raised on a non-UI thread by the sensor's SensorDataChanged event, which is
        /// subscribed in OnMessage.
        /// </summary>
        public void OnSensorDataChanged(object p_Sender, ESensorState p_NewState)
        {
            // Calls from other threads are re-posted asynchronously to the UI thread with
            // BeginInvoke, so the sensor thread does not wait.
            if (InvokeRequired)
            {
                SensorDataChangedHandler sensorDataChanged = OnSensorDataChanged;
                BeginInvoke(sensorDataChanged, new object[] { p_Sender, p_NewState });
            }
            else
            {
                // A null sender is the reset path that ActivateView uses. All buttons are disabled
                // and the viewfinder lock is cleared.
                if (p_Sender == null)
                {
                    _MainOperationBar.ButtonViewfinderLocked = false;
                    _MainOperationBar.ButtonDistEnabled = false;
                    _MainOperationBar.ButtonViewfinderEnabled = false;
                    _MainOperationBar.CompensatorIconState = ECompensatorIconState.SensorDisconnected;
                }
                else
                {
                    // A non-null sender must implement ISensorData, otherwise the cast throws.
                    ISensorData sensorData = (ISensorData)p_Sender;

                    // The controller is updated first so the accessibility check below reads fresh
                    // values.
                    _Controller.HandleSensorDataChanged(p_NewState);
                    SetSensorAccessibilty(_Controller.IsSensorAccessible, _Controller.IsDistEnabled, _Controller.Sensor);
                    // Disconnected shows SensorDisconnected. Otherwise, a disabled level mode
                    // shows CompensatorOff, the OffLevel state shows CompensatorOffRange, and any
                    // other state shows CompensatorInRange.
                    switch (sensorData.State)
                    {
                        case ESensorState.Disconnected:
                            _MainOperationBar.CompensatorIconState = ECompensatorIconState.SensorDisconnected;
                            break;
                        default:
                            if (sensorData.LevelMode == ELevelMode.Disabled)
                            {
                                _MainOperationBar.CompensatorIconState = ECompensatorIconState.CompensatorOff;
                            }
                            else
                            {
                                _MainOperationBar.CompensatorIconState = (sensorData.State != ESensorState.OffLevel ? ECompensatorIconState.CompensatorInRange : ECompensatorIconState.CompensatorOffRange);
                            }
                            break;
                    }

                    // A disconnected sensor also releases the viewfinder lock.
                    if (sensorData.State == ESensorState.Disconnected)
                    {
                        _MainOperationBar.ButtonViewfinderLocked = false;
                    }

                    // The environment status bar and the license manager are notified only when
                    // they exist.
                    if (_EnvStatusBar != null)
                    {
                        _EnvStatusBar.OnSensorDataChanged(p_Sender, p_NewState);
                    }

                    if (CLicenseManager.Instance != null)
                    {
                        CLicenseManager.Instance.OnSensorDataChanged(p_Sender);
                    }

                    // The setup panel receives the data last, after the bars.
                    SetupPanel.HandleSensorDataChanged(sensorData);
                }
            }
        }

        public CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            // The current application is captured before dispatch, so the localization branch uses
            // the application active on entry.
            IApplication curApp = _Controller.CurrentApplication;
            // Stays null for every message except CMessageGetCurrentApplication.
            CMessageResult result = null;

            // The type tests run in order and the first match wins, so a message that matches
            // several types is handled only by the earliest one.
            if (p_Message is CMessageApplicationChanged)
            {
                // The result selection is closed before the switch so it never shows results of
                // the previous application.
                HideResultSelection();
                CMessageApplicationChanged appChanged = (CMessageApplicationChanged)p_Message;
                ApplicationChanged(appChanged.NewApplicationId, appChanged.MeasurementApplicationChanged);
            }
            else if (p_Message is CMessageMeasurementFileChanged)
            {
                CMessageMeasurementFileChanged fileChanged = (CMessageMeasurementFileChanged)p_Message;
                _Controller.HandleCurrentMeasurementFileChanged(fileChanged);
            }
            else if (p_Message is CMessageActiveItemsChanged)
            {
                // A change of active items refreshes the result window and the exit button state.
                if (_HeadlineND != null)
                {
                    UpdateResultWindow();
                    HeadlineND.ButtonExitActive = _Controller.GetEnableClose();
                }
            }
            else if (p_Message is CMessageObservedResultsChanged)
            {
                if (_HeadlineND != null)
                {
                    _HeadlineND.ResultWindow.Results = _Controller.ObservedResults;
                } 
            }
            else if (p_Message is CMessageCloseApplication)
            {
                CMessageCloseApplication closeMsg = (CMessageCloseApplication)p_Message;
                // An empty or null id closes whatever application is current.
                if (String.IsNullOrEmpty(closeMsg.ApplicationId))
                {
                    _Controller.Close(closeMsg.ForceClose);
                }
                else if (closeMsg.ApplicationId == _Controller.CurrentApplication.ApplicationID)
                {
                    // A locked viewfinder stays open unless the close is forced.
                    if (closeMsg.ApplicationId == "VIEWFINDER")
                    {
                        if (closeMsg.ForceClose || !_MainOperationBar.ButtonViewfinderLocked)
                        {
                            _Controller.Close(closeMsg.ForceClose);
                        }
                    }
                    else
                    {
                        _Controller.Close(closeMsg.ForceClose);
                    }
                }
                else
                {
                    // Requests for an application that is not current are only logged.
                    _Controller.Logger.Warn("Requested to close non open application " + closeMsg.ApplicationId);
                }
            }
            else if (p_Message is CMessageCloseStartupPanel)
            {
                CMessageCloseStartupPanel closeMsg = (CMessageCloseStartupPanel)p_Message;
                // Advances the setup panel sequence, skipping the number of panels the message
                // gives.
                SetupPanel.NextSetupPanel(closeMsg.PanelsToSkip);
            }
            else if (p_Message is CMessageCloseGsiApplication)
            {
                _Controller.CloseGsiApplication();
            }
            else if (p_Message is CMessageUpdateStartupPanel)
            {
                // Only repaints the setup panel.
                _SetupPanel.Invalidate();
            }
            else if (p_Message is CMessageSensorCreated)
            {
                // Subscribes once per sensor-created message. The handler marshals itself to the
                // UI thread.
                _Controller.Sensor.SensorData.SensorDataChanged += OnSensorDataChanged;
            }
            else if (p_Message is CCloseMenuMessage)
            {
                CloseMenu(this);
            }
            else if (p_Message is CMessageLicensingChanged)
            {
                _Controller.HandleLicensingChanged(((CMessageLicensingChanged)p_Message).LicensesChangedReason);
            }
            else if (p_Message is CMessageDemoTimeWarning)
            {
                _Controller.HandleDemoTimeWarning(((CMessageDemoTimeWarning)p_Message).WarningLevel);
            }
            else if (p_Message is CMessageLoadMeasurementFile)
            {
                CMessageLoadMeasurementFile loadMsg = (CMessageLoadMeasurementFile)p_Message;
                _Controller.HandleLoadMeasurementFile(loadMsg.MeasurementFile);

                if (_HeadlineND != null)
                {
                    _HeadlineND.ResultWindow.Results = _Controller.ObservedResults;
                    UpdateResultWindow();
                }
            }
            else if (p_Message is CMessageLocalizationChanged)
            {
                // The language is set from the user settings first, so every control below reloads
                // its texts in the new language.
                CLocalization.Instance.SetLanguage(CConfiguration.Instance.UserSettings.Language);
                _PnlMenu.OnLocalizationChanged();
                _EnvStatusBar.HandleLocalizationChanged();
                _SetupPanel.ChangeLanguage(string.Empty);

                // Headline texts and result fonts are refreshed only when an application was
                // current on entry.
                if (curApp != null)
                {
                    _HeadlineND.OnLocalizationChanged(curApp.ApplicationName);
                    foreach (CResultWindowSelection resWindow in _ResWindows)
                    {
                        resWindow.ResultFont = CConfiguration.Instance.SystemSettings.ResultWindowFont;
                    }
                    // Open selection windows are redrawn at once so their text matches the new
                    // language.
                    if (_SelectionVisible)
                    {
                        for (int i = 0; i < _ResWindows.Length; i++)
                        {
                            _ResWindows[i].UpdateResults();
                        }
                    }
                }
            }
            else if (p_Message is CShowAlternativeToolbox)
            {
                CShowAlternativeToolbox showMessage = (CShowAlternativeToolbox)p_Message;
                // Shows the alternative toolbox with the given tools and the requested parts
                // disabled.
                ShowAlternativeToolbox(showMessage.Tools, showMessage.DisableMainOperations, showMessage.DisableHeadline);
            }
            else if (p_Message is CHideAlternativeToolbox)
            {
                HideAlternativeToolbox();
            }
            else if (p_Message is CMessageOpenViewfinder)
            {
                // Ignored when there is no sensor or it is disconnected.
                if (_Controller.Sensor != null && _Controller.Sensor.SensorData.State != ESensorState.Disconnected)
                {
                    CMessageOpenViewfinder request = (CMessageOpenViewfinder)p_Message;
                    // The viewfinder box must be a CViewfinderAppView. The reference point and
                    // control configuration are set before it becomes current.
                    CViewfinderAppView app = (CViewfinderAppView)_ApplicationViews.GetApplicationBox("VIEWFINDER");
                    app.ReferencePoint = request.ReferencePoint;
                    app.ControlConfiguration = request.Configuration;

                    // Switches only if the viewfinder is not already current. False marks this as
                    // no measurement application change.
                    if (_Controller.CurrentApplication.ApplicationID != "VIEWFINDER")
                    {
                        _Controller.SetCurrentApplication("VIEWFINDER", false);
                    }

                    // The lock is kept in two places: on the button and in the viewfinder
                    // controller.
                    _MainOperationBar.ButtonViewfinderLocked = request.OpenLocked;
                    _Controller.GetViewfinderController().UserLocked = request.OpenLocked;

                    // Stores the application to follow once the viewfinder closes.
                    _Controller.NextApplicationIdAfterViewfinder = request.NextApplicationId;
                }
            }
            else if (p_Message is CMessageOpenApplication)
            {
                CMessageOpenApplication request = (CMessageOpenApplication)p_Message;
                // True marks a measurement application change. The new application's controller
                // then gets the measurement file.
                _Controller.SetCurrentApplication(request.ApplicationId, true);
                _Controller.GetCurrentApplicationController().MeasurementFile = _Controller.MeasurementFile;
                if (_HeadlineND != null)
                {
                    _HeadlineND.ResultWindow.Results = _Controller.ObservedResults;
                }
            }
            else if (p_Message is CMessageGetCurrentApplication)
            {
                // The only branch that returns a result: the current application id as text.
                result = new CMessageResultText(_Controller.CurrentApplication.ApplicationID);
            }
            else if (p_Message is CMessageSetDistMeasurementState)
            {
                CMessageSetDistMeasurementState distMeasurementStateMessage = (CMessageSetDistMeasurementState)p_Message;
                // Changes only the images of the Dist status control.
                _StatusDistMeasurement.Set(distMeasurementStateMessage.OnImage, distMeasurementStateMessage.OffImage);
            }
            else if (p_Message is CMessageResetDistMeasurementState)
            {
                _StatusDistMeasurement.Reset();
            }
            else if (p_Message is CMessageToolsChanged)
            {
                // Refreshes the tools only when the toolbox already holds tools.
                if (AppToolbox.Tools != null)
                {
                    AppToolbox.Tools = _AppController.GetAppTools();
                }
            }
            else if (p_Message is CMessageSensorAccessibiltyChanged)
            {
                // Recomputes the button states from the controller's current values.
                SetSensorAccessibilty(_Controller.IsSensorAccessible, _Controller.IsDistEnabled, _Controller.Sensor);
            }
            else if (p_Message is CMessageDateTimeSet)
            {
                _EnvStatusBar.DateTimeSet();
                _SetupPanel.DateTimeSet();
                // Stopping and starting the timer restarts its interval from now after the clock
                // has been set.
                _BlinkTimer.Stop();
                _BlinkTimer.Start();
            }
            else if (p_Message is CMessageHideResultSelection)
            {
                HideResultSelection();
            }
            
            // last of all: broadcast the message to all application boxes
            _ApplicationViews.BroadcastMessage(p_Message);

            return result;
        }

        private void UpdateResultWindow()
        {
            CResultWindow resultWindow = _HeadlineND.ResultWindow;
            // The result window redraws before a displayed index may be chosen.
            resultWindow.UpdateResults();

            // Without a preferred result, the first non-NaN entry is displayed. For [NaN, 2.5,
            // 3.0] the index becomes 1. If all entries are NaN, the index is left unchanged.
            if (String.IsNullOrEmpty(resultWindow.PreferredResult) && resultWindow.Results != null)
            {
                for (int i = 0; i < resultWindow.Results.Count; i++)
                {
                    if (!double.IsNaN(resultWindow.Results[i].Value))
                    {
                        resultWindow.IndexDisplayedResult = i;
                        break;
                    }
                }
            }

            // While the selection is open, it is refreshed and then rebuilt, because the set of
            // valid results may have changed.
            if (_SelectionVisible)
            {
                for (int i = 0; i < _ResWindows.Length; i++)
                {
                    _ResWindows[i].UpdateResults();
                }
                ShowSelection();
            }
        }

        /// <summary>
        /// Handles the event when a tool from the toolbox is clicked
        /// </summary>
        /// <param name="p_Sender">The sender</param>
        /// <param name="p_EventArgs">The event arguments</param>
        public void OnMainToolClicked(object p_Sender, CGuiToolClickedEventArgs p_EventArgs)
        {
            // Any tool click closes the result selection first.
            HideResultSelection();
            switch (p_EventArgs.Operation)
            {
                case EMainOperation.None:
                    break;
                case EMainOperation.Menu:
                    ToggleMenu();
                    break;
                case EMainOperation.Dist:
                    {
                        // if the menu is opened, close it
                        CloseMenu(this);

                        // Dist is started, and then an open viewfinder is closed unless the button
                        // lock or the controller's application lock holds it.
                        _Controller.StartDist();

                        if ((_Controller.CurrentApplication.ApplicationID == "VIEWFINDER")
                            && !(_MainOperationBar.ButtonViewfinderLocked || _Controller.IsCurrentApplicationLocked))
                        {
                            _Controller.CloseViewfinder();
                        }
                        break;
                    }
                case EMainOperation.Target:
                    {
                        // if the menu is opened, close it
                        CloseMenu(this);

                        // In the viewfinder, Target toggles the lock, and unlocking closes the
                        // viewfinder. From any other application it opens the viewfinder with the
                        // stored configuration and the current application's id.
                        if (_Controller.CurrentApplication.ApplicationID == "VIEWFINDER")
                        {
                            _MainOperationBar.ButtonViewfinderLocked = !_MainOperationBar.ButtonViewfinderLocked;
                            _Controller.GetViewfinderController().UserLocked = _MainOperationBar.ButtonViewfinderLocked;

                            if (!_MainOperationBar.ButtonViewfinderLocked)
                            {
                                _Controller.CloseViewfinder();
                            }
                        }
                        else
                        {
                            _Controller.OpenViewfinder(_Controller.ViewfinderControlConfiguration, _Controller.CurrentApplication.ApplicationID);
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Exit of the current application
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_E"></param>
        public void OnExitClicked(object p_Sender, EventArgs p_E)
        {
            HideResultSelection();
            // While the menu is open, Exit only closes the menu. Otherwise it asks the controller
            // to close the current application without forcing.
            if (_PnlMenu.Visible)
            {
                CloseMenu(this);
            }
            else
            {
                _Controller.Close(false);
            }
		}

		private void OnResultWindowValueClicked(CObservedResult p_Result)
		{
            // Clicking a result value closes the selection and starts the calculator with that
            // result.
            HideResultSelection();
			_Controller.StartCalculator(p_Result);
		}

        private void OnResultWindowIconClicked(object p_Sender, EventArgs p_E)
        {
            // The result icon toggles the selection open or closed.
            if (_SelectionVisible == false)
            {
                ShowSelection();
            }
            else
            {
                HideResultSelection();
            }
        }

        private void OnResultSelectionIconClicked(object p_Sender, EventArgs p_E)
        {
            CResultWindowSelection resWindow = (CResultWindowSelection)p_Sender;
            // The selected window's result id becomes the headline's preferred result, and then
            // the selection closes.
            _HeadlineND.ResultWindow.PreferredResult = resWindow.IDDisplayedResult;
            HideResultSelection();
        }

        private void OnResultSelectionValueClicked(object p_Sender, EventArgs p_E)
        {
            // Clicking a value in a selection window only closes the selection.
            HideResultSelection();
        }

        private void OnBlinkTimerTicked(object p_Sender, EventArgs p_EventArgs)
        {
            // Each tick flips the blink state for the three bars and also runs the controller's
            // memory check, so the check runs at the blink interval.
            _StateBlinkOn = !_StateBlinkOn;
            MainOperationBar.Blink(_StateBlinkOn);
            EnvStatusBar.Blink(_StateBlinkOn);
            AppStatusBar.Blink(_StateBlinkOn);
            _Controller.CheckMemory();
        }

        private void OnButtonExitChanged(object p_Sender, EventArgs p_EventArgs)
        {
            // Unlike OnSensorDataChanged, this uses synchronous Invoke, so the raising thread
            // waits until the exit button state has been updated.
            if (InvokeRequired)
            {
                EventHandler buttonChanged = OnButtonExitChanged;
                Invoke(buttonChanged, new object[] { p_Sender, p_EventArgs });
            }
            else
            {
                HeadlineND.ButtonExitActive = _Controller.GetEnableClose();
            }
        }
        #endregion

        #region private methods
        private void SetAllEventHandlers()
        {
            // Each subscription is removed and then added, so repeated activation leaves exactly
            // one handler per event.
            MainOperationBar.MainToolClicked -= OnMainToolClicked;
            MainOperationBar.MainToolClicked += OnMainToolClicked;

            HeadlineND.ExitClick -= OnExitClicked;
            HeadlineND.ExitClick += OnExitClicked;
            HeadlineND.ResultIconClick -= OnResultWindowIconClicked;
            HeadlineND.ResultIconClick += OnResultWindowIconClicked;
            HeadlineND.ResultValueClick -= OnResultWindowValueClicked;
            HeadlineND.ResultValueClick += OnResultWindowValueClicked;

            // Iterates ResWindows, which must be assigned and must not contain nulls.
            for (int i = 0; i < ResWindows.Length; i++)
            {
                ResWindows[i].ResultValueClicked -= OnResultSelectionValueClicked;
                ResWindows[i].ResultValueClicked += OnResultSelectionValueClicked;
            }

            // The controller's exit-button change event is also attached to this panel.
            _Controller.ButtonExitChange -= OnButtonExitChanged;
            _Controller.ButtonExitChange += OnButtonExitChanged;
        }

        public void CloseApplicationView()
        {
            // Deactivates the box of the current application. The application itself is not closed
            // here.
            IApplicationView applicationView = (_ApplicationViews.GetApplicationBox(_Controller.CurrentApplication.ApplicationID));
            applicationView.DeactivateView();
        }

        private void ShowAlternativeToolbox(CToolCase p_Tools, bool p_DisableMainOperations, bool p_DisableHeadline)
        {
            // suspend input events of standard tool box
            _MainOperationBar.Enabled = !p_DisableMainOperations;
            // The headline and both status bars share the same flag, so they are disabled or
            // enabled together.
            _HeadlineND.Enabled = !p_DisableHeadline;
            _AppStatusBar.Enabled = !p_DisableHeadline;
            _EnvStatusBar.Enabled = !p_DisableHeadline;
            // The main toolbox is disabled and hidden while the alternative toolbox is shown with
            // the given tools.
            _AppToolbox.Enabled = false;

            // alternative toolbox
            AlternativeToolbox.Enabled = true;
            AlternativeToolbox.Visible = true;
            AlternativeToolbox.ObservedTools = p_Tools;

            _AppToolbox.Visible = false;
        }

        private void HideAlternativeToolbox()
        {
            // resume input events of standard tool box
            _MainOperationBar.Enabled = true;
            // Re-enables all parts unconditionally, whatever their state was before the
            // alternative toolbox was shown.
            _HeadlineND.Enabled = true;
            _AppStatusBar.Enabled = true;
            _EnvStatusBar.Enabled = true;

            AlternativeToolbox.Enabled = false;
            // The main toolbox returns enabled and visible, and the alternative toolbox is
            // disabled and hidden.
            _AppToolbox.Enabled = true;
            _AppToolbox.Visible = true;
            AlternativeToolbox.Visible = false;
        }
        #endregion
    }
}
