/*
 * Coordinates the application layer: it loads the licensed applications, keeps their controllers
 * by application ID, tracks both the currently shown application and the last measurement
 * application, and switches between them while telling listeners through synchronous dispatcher
 * messages. Most user actions are queued on one work-item queue and run there one after another as
 * blocking popups (SendMessageAsync followed by Synchronize), so dialogs, saves and sensor calls
 * do not overlap. It owns the sensor and point-finder lifetime: connecting with retries, hooking
 * sensor events, reacting to state changes and tearing both down on exit. A distance measurement
 * is routed first to the viewfinder, then to a waiting special controller (reference height,
 * stationing), then to the measurement application controller. The active measurement file lives
 * in the temporary project and is saved, replaced or reloaded from here.
 */
using System;

using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.IO;
using System.Threading;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Configuration;
using CyleNor.Core.Platform;
using CyleNor.Core.Tools;
using CyleNor.Core.LicenseManager;
using CyleNor.Core.GeoMath;

using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;

using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;

using CyleNor.Gsi.CommandInterface;

using CyleNor.Application.Common;

using log4net;

using CyleNor.Targeting.PointFinder;
using CyleNor.Application.Viewfinder;

namespace CyleNor.Application.MainController
{
	/// <summary>
	/// This level controls the different applications.
	/// It administrates the current application (state of view).
	/// It provides methods for the different applications to access the application independed functions.
	/// Beyond that this level also runs the reference-height measurement loop.
	/// </summary>
	public class CMainController : IViewController
	{
		/// <summary>
		/// Number of maximal connection tries.
		/// </summary>
		private const int _MaxConnectionTryCount = 3;

        /// <summary>
        /// Helper to convert bytes to kilo-bytes.
        /// </summary>
        private const long _Kilo = 1024;

        /// <summary>
        /// event is raised if eighther software lock or sensor connect or calibration state has changed
        /// controllers that provides a exit- button should register to that event
        /// </summary>
        public event EventHandler ButtonExitChange;
		
		/// <summary>
		/// Created in the constructor with this controller; GetMenu builds menus from it and
		/// ChangeInfoText queues its welcome-text handlers.
		/// </summary>
		private readonly CMenuController _MenuController;
		/// <summary>
		/// Receives inclination and system-message sensor events once a sensor exists, and is reset
		/// whenever the sensor reports Disconnected.
		/// </summary>
		private readonly CCompensatorController _Compensator;
		/// <summary>
		/// Handles remote-control key events from the sensor; its permissions are reset on every
		/// Disconnected state.
		/// </summary>
		private readonly CRemoteController _Remote;
        /// <summary>
        /// Registered with the special-controller manager in the constructor, so the
        /// ReferenceHeightController property returns this same instance by name.
        /// </summary>
        private readonly CReferenceHeightController _ReferenceHeightController;
        /// <summary>
        /// Stays null when the platform or the GSI setting rules it out, or when its construction
        /// throws; TryExitInstance checks for null before calling ExitInstance.
        /// </summary>
        private readonly CGsiActivatorController _GsiActivator;

		/// <summary>
		/// The three stationing controllers are created on first start and reused after that, so
		/// each is added to the special-controller manager once; GetIsStationingRunning treats a
		/// null field as not running.
		/// </summary>
		private CSecureStationController	_SecureStationController;
		private CStationCheckController		_StationCheckController;
		private CStationRelocationController _StationRelocationController;

		/// <summary>
		/// Runs deferred work one item at a time; an exception thrown by an item goes to
		/// OnWorkItemError. It is shut down at the end of a successful TryExitInstance.
		/// </summary>
		private readonly IWorkItemQueue		_WorkItemQueue;
		/// <summary>
		/// Finds special controllers by name and reports the one waiting for a measurement or a
		/// delayed command; AbortAll is called when an application is closed or a new temporary
		/// file is opened.
		/// </summary>
		private readonly CSpecialControllerManager _SpecialControllerManager;

		/// <summary>
		/// Set in TryExitInstance after its early returns; it suppresses the connection-lost popup
		/// and is passed to the quit message.
		/// </summary>
		private bool _ShuttingDown;
		/// <summary>
		/// Read by GetEnableSave and GetEnableClose, so changing it through IsMenuOpen also
		/// refreshes the exit button.
		/// </summary>
		private bool _IsMenuOpen;

		/// <summary>
		/// Keyed by application ID and filled by AddApplicationController; for a duplicate ID the
		/// first controller stays registered.
		/// </summary>
		private readonly Dictionary<string, IAppController> _ApplicationControllers;
		/// <summary>
		/// Built by LoadApplications from the licensed application IDs; entries are only added, so
		/// a later licence reload keeps applications already created.
		/// </summary>
		private Dictionary<string, IApplication> _Applications;
		/// <summary>
		/// The application on screen, which can be a non-measurement one such as the viewfinder or
		/// the toolkit.
		/// </summary>
		private IApplication _CurrentApplication;
		/// <summary>
		/// Changes only when SetCurrentApplication switches to an application whose
		/// IsMeasurementApplication is true, so it remembers where ReturnToMeasurementApplication
		/// goes back to.
		/// </summary>
		private IApplication _CurrentMeasurementApplication;
        /// <summary>
        /// When set, CloseViewfinder switches to this ID instead of the measurement application and
        /// clears it; GetIsToolkitRunning also reads it while the viewfinder is open.
        /// </summary>
        private string _NextApplicationIdAfterViewfinder;

		/// <summary>
		/// Null until the first TryConnect creates it, and null again after
		/// ShutdownSensorSubsystem, which lets the next TryExitInstance finish.
		/// </summary>
		private CSensorInterface _Sensor;
        /// <summary>
        /// Created once in CreatePointFinder with the first sensor and released in
        /// DeletePointFinder during sensor shutdown.
        /// </summary>
        private CPointFinderInterface _PointFinder;
		/// <summary>
		/// Filled by ShowSoftwareVersion when the sensor answers, written to the statistics and
		/// cleared when the sensor disconnects.
		/// </summary>
		private string _SensorSoftwareVersion;

        /// <summary>
        /// Set when the sensor reaches Ready; a later Disconnected only counts as a lost
        /// connection, with popup, if this was true. It is reset on every Disconnected.
        /// </summary>
        private bool _HasSensorBeenReady;

        /// <summary>
        /// Guards UnregisterSensorEvents so handlers are removed only after RegisterSensorEvents
        /// added them.
        /// </summary>
        private bool _SensorEventsRegistered;

        /// <summary>
        /// Shared with every application controller and the stationing controllers, so a
        /// replacement through SliderValues reaches only controllers set up afterwards.
        /// </summary>
        private CCommonSliderValues _SliderValues;

		/// <summary>
		/// Root of the project folders, built from the configured project path; its temporary
		/// project holds the measurement file in use.
		/// </summary>
		private readonly CItemRoot		_ProjectRootFolder;
		private readonly CItemTemporaryProject _TemporaryProject;

        /// <summary>
        /// Logger for the application package, used by every method here and handed to the
        /// stationing controllers.
        /// </summary>
        private readonly ILog _Logger;

        /// <summary>
        /// Each progress object and its popup sync object form a pair: Show creates both, Hide
        /// completes the progress, waits for the popup to close and clears both. A second Show
        /// before Hide replaces the stored pair.
        /// </summary>
        private CObservedProgress _Busy;
        private SyncObject<CMessageResult> _BusySyncObj;
        /// <summary>
        /// Set by the busy popup's cancel callback and read between connection attempts, both under
        /// lock (this).
        /// </summary>
        private bool _ConnectCancelled;
        /// <summary>
        /// Percentage progress passed to long file operations such as loading, saving and clearing
        /// the temporary project.
        /// </summary>
        private CObservedProgress _Progress;
        private SyncObject<CMessageResult> _ProgressSyncObj;

        /// <summary>
        /// get the subsystem workitemqueu instance
        /// </summary>
        public IWorkItemQueue WorkItemQueue
        {
            get { return _WorkItemQueue; }
        }

        /// <summary>
        /// access to current application ID
        /// </summary>
        public IApplication CurrentApplication
        {
            get { return _CurrentApplication; }
        }

        /// <summary>
        /// retrieving the corresponding object for the current measurement application
        /// </summary>
        public IApplication CurrentMeasurementApplication
        {
            get { return _CurrentMeasurementApplication; }
        }

        /// <summary>
        /// checking if is current Application is locked,
        /// used for button management
        /// </summary>
        public bool IsCurrentApplicationLocked
        {
            // Any lock state other than Unlocked counts as locked; the current application must
            // have a registered controller.
            get { return (GetCurrentApplicationController().IsLocked != EApplicationLock.Unlocked); }
        }

        /// <summary>
        /// checking if the current measurement application is locked,
        /// used for button management
        /// </summary>
        public bool IsCurrentMeasurementApplicationLocked
        {
            get
            {
                // Returns false instead of failing when no controller is registered for the
                // measurement application.
                IMeasurementAppController appController = GetCurrentMeasurementApplicationController();
                
                return (null != appController) && (EApplicationLock.Unlocked != appController.IsLocked);
            }
        }

		/// <summary>
		/// checking if the toolkit is locked
		/// </summary>
		public bool IsToolkitLocked
		{
			get
			{
				IAppController controller;
				// False when no toolkit controller is registered; otherwise any lock state other
				// than Unlocked counts as locked.
				if (_ApplicationControllers.TryGetValue("TOOLKIT", out controller))
				{
					return (EApplicationLock.Unlocked != controller.IsLocked);
				}

				return false;
			}
		}

        /// <summary>
        /// Access to view finder configuration used by the viewfinder instance
        /// </summary>
        public EViewfinderControlConfiguration ViewfinderControlConfiguration
        {
            // Reads the configuration from the current application's controller, not from the
            // viewfinder controller.
            get { return GetCurrentApplicationController().ViewfinderControlConfiguration; }
        }

        /// <summary>
        /// get the current sensor object
        /// </summary>
        public CSensorInterface Sensor
        {
            get { return _Sensor; }
        }

        /// <summary>
        /// set the current sensor object and propagates it to the application controllers
        /// </summary>
        internal CSensorInterface AccessibleSensor
        {
            get { return _Sensor; }
            set
            {
                // Events are hooked on the new sensor before controllers see it; TryConnect
                // creates the point finder before assigning here, so both interfaces reach the
                // controllers together.
                _Sensor = value;
                
                // register events
                RegisterSensorEvents();
                
                // set sensor interfaces in all application controllers
                foreach (IAppController controller in _ApplicationControllers.Values)
                {
                    controller.Sensor = _Sensor;
                    controller.PointFinder = _PointFinder;
                }
            }
        }

        /// <summary>
        /// access to current measurement file object
        /// </summary>
        public CMeasurementFile MeasurementFile
        {
            // Whatever file the temporary project holds at the moment; several callers check it
            // for null before use.
            get { return _TemporaryProject.MeasurementFile; }
        }

		/// <summary>
		/// access to project root folder object
		/// </summary>
		public CItemRoot ProjectRootFolder
		{
			get { return _ProjectRootFolder; }
		}

        /// <summary>
        /// get current measurement of the current measurement application
        /// </summary>
        public CMeasurement ActiveMeasurement
        {
            get
            {
                // Null when no measurement application has been chosen yet or when it has no
                // registered controller; the cast assumes measurement application controllers
                // implement IMeasurementAppController.
                if (null == _CurrentMeasurementApplication)
                {
                    return null;
                }

                IAppController controller;
                if (!_ApplicationControllers.TryGetValue(_CurrentMeasurementApplication.ApplicationID, out controller))
                {
                    return null;
                }

                return ((IMeasurementAppController)controller).ActiveMeasurement;
            }
        }

        public CPoint ActivePoint
        {
            get
            {
                // Same lookup as ActiveMeasurement, returning the controller's active point
                // instead.
                if (null == _CurrentMeasurementApplication)
                {
                    return null;
                }

                IAppController controller;
                if (!_ApplicationControllers.TryGetValue(_CurrentMeasurementApplication.ApplicationID, out controller))
                {
                    return null;
                }

                return ((IMeasurementAppController)controller).ActivePoint;
            }
        }

		public List<CObservedResult> ObservedResults
		{
			// Results of the current application's controller, whichever application that is.
			get { return GetCurrentApplicationController().Results; }
		}

        /// <summary>
        /// get reference height controller instance
        /// </summary>
        public CReferenceHeightController ReferenceHeightController
        {
            // Looked up by name in the special-controller manager, which holds the instance
            // registered in the constructor.
            get { return (CReferenceHeightController)_SpecialControllerManager.GetController("REFERENCEHEIGHT"); }
        }

        /// <summary>
        /// access to current Gsi object, may be null
        /// </summary>
        public CGsiCommandInterface GsiInterface
        {
            get { return _GsiActivator.GsiInterface; }
        }

		public CCommonSliderValues SliderValues
		{
			get { return _SliderValues; }
			set { _SliderValues = value; }
		}

        public string NextApplicationIdAfterViewfinder
        {
            get { return _NextApplicationIdAfterViewfinder; }
            set { _NextApplicationIdAfterViewfinder = value; }
        }

		/// <summary>
        /// checking if any delayed command is pending,
        /// used for delayed command management
        /// </summary>
        public bool DelayedCommandActive
        {
            // True while any special controller waits for a delayed command; ProcessDelayedCommand
            // hands the command to that controller.
            get { return null != _SpecialControllerManager.GetControllerWaitingForDelayedCommand(); }
        }

		/// <summary>
		/// checking if the current application needs to access the sensor
		/// </summary>
		public bool IsSensorAccessible
		{
			get
			{
				// Access needs a controller, a sensor and a state other than Disconnected; after
				// that the controller decides, so states such as PinRequired still reach the
				// controller's answer.
				IAppController controller = GetCurrentApplicationController();

				// only allow the access if have the request and if the set connection is working
                if ((null == controller) || (null == _Sensor))
				{
					return false;
				}
                if (_Sensor.SensorData.State == ESensorState.Disconnected) 
                {
                    return false;                    
                }

				return controller.IsSensorAccessible;
			}
		}

        /// <summary>
        /// checking if the current application needs to measure dist
        /// </summary>
        public bool IsDistEnabled
        {
            get
            {
                // Same gate as IsSensorAccessible, but asks the controller whether distance
                // measurement is enabled.
                IAppController controller = GetCurrentApplicationController();

                // only allow the access if have the request and if the set connection is working
                if ((null == controller) || (null == _Sensor))
                {
                    return false;
                }
                if (_Sensor.SensorData.State == ESensorState.Disconnected)
                {
                    return false;
                }

                return controller.IsDistEnabled;
            }
        }

        /// <summary>
        /// Access the compensator controller
        /// </summary>
        public CCompensatorController Compensator
        {
            get { return _Compensator; }
        }

        public CRemoteController Remote
        {
			get { return _Remote; }
        }

        public ILog Logger
        {
            get { return _Logger; }
        }

		/// <summary>
		/// flag if the menu is open
		/// </summary>
		public bool IsMenuOpen
		{
			get { return _IsMenuOpen; }
			set
			{
				// Save and close enablement depend on the menu state, so the exit-button event is
				// raised on every assignment.
				_IsMenuOpen = value;
				UpdateExitButton();	// notify it
			}
		}

		public bool ShuttingDown
		{
			get { return _ShuttingDown; }
		}

		public CMainController()
		{
            // The error table is registered first so that messages for exceptions thrown during
            // the rest of start-up can be resolved.
            CExceptionManager.Instance.RegisterTable(CyleNor.Application.Common.CInternalErrorMessageTable.Instance);
            
            _Logger = LogManager.GetLogger(EPackages.Application.ToString());
			// The queue gets OnWorkItemError so failures inside queued items are logged and shown
			// instead of being lost.
			_WorkItemQueue = new CWorkItemQueue("MainController", OnWorkItemError, _Logger);

			_Logger.Warn("3D Disto " + CConfiguration.Instance.Version + 
				" Application started on Platform: " + CConfiguration.Instance.Platform.Name + 
				" [" + CConfiguration.Instance.Platform.GetPlatformVersion() + "]" );

            _SliderValues = new CCommonSliderValues();

            // Sets the model's first point from the saved user settings before any controller uses
            // the model.
            InitFirstModelPoint();
            
            _MenuController = new CMenuController(this);

			// create special controllers
			_Compensator = new CCompensatorController(this);
 			_Remote      = new CRemoteController(this);
            // The GSI activator is created only off one named platform and only when GSI is
            // enabled in the system settings.
            if (CConfiguration.Instance.Platform.Name != "Archos5" && CConfiguration.Instance.SystemSettings.GsiEnabled)
            {
                // the gsi activator is special:
                // it monitors the communication on the RS232 and will start ths gsi userinterface 
                // only after beeing triggered by a gsi request
                // control flow after constructing the object will be returned after the port
                // has been opened.
                try
                {
                    _GsiActivator = new CGsiActivatorController(this);
                }
                catch (Exception e)
                {
                    // A failed activator is logged with all serial port settings and left null, so
                    // start-up continues without GSI.
                    _Logger.Error(string.Format("failed to create GSI controller (settings: port={0} baud-rate={1} parity={2} data-bits={3} stop-bits={4} handshake={5})",
                        CConfiguration.Instance.SystemSettings.GsiPortName,
                        CConfiguration.Instance.SystemSettings.GsiBaudRate,
                        CConfiguration.Instance.SystemSettings.GsiParity,
                        CConfiguration.Instance.SystemSettings.GsiDataBits,
                        CConfiguration.Instance.SystemSettings.GsiStopBits,
                        CConfiguration.Instance.SystemSettings.GsiHandshake
                        ), e);
                    
                    _GsiActivator = null;
                }
            }

			// At start-up licences are read without the mass-storage location and without a result
			// popup.
			if (CConfiguration.Instance.Platform.CheckLicansesAtStartup)
			{
				// we ignore Mass-Storage at startup
				CheckNewLicenses(false, true);
			}
			// Licences are applied before LoadApplications so the licensed application list is up
			// to date.
			CLicenseManager.Instance.SetLicenses();
            LoadApplications();
            // Must exist before SetCurrentApplication below, since application switching looks up
            // controllers here.
            _ApplicationControllers = new Dictionary<string, IAppController>();

            _SpecialControllerManager = new CSpecialControllerManager();

            // The root is created with an empty name and no parent over the configured project
            // path; the temporary project comes from it.
            _ProjectRootFolder = new CItemRoot(string.Empty, null, CConfiguration.Instance.UserSettings.ProjectRootPath);
			_TemporaryProject = _ProjectRootFolder.TemporaryProject;

            // create special Controllers
            _ReferenceHeightController = new CReferenceHeightController(this);
            _SpecialControllerManager.AddController(_ReferenceHeightController);

            // With no current application yet, nothing is deactivated or closed; if the DISTO
            // application was not loaded from the licences, SetCurrentApplication throws
            // SystemException.
            SetCurrentApplication("DISTO", true);
		}

        /// <summary>
        /// initializes the first measured point
        /// </summary>
        private void InitFirstModelPoint()
        {
            // Copies east, north and height from the user settings into the model's first point.
            CModelPoint.SetFirstPoint(CConfiguration.Instance.UserSettings.FirstPointEast,
                                      CConfiguration.Instance.UserSettings.FirstPointNorth,
                                      CConfiguration.Instance.UserSettings.FirstPointHeight);
        }

		public void Startup()
        {
			// Queues the start-up work so the progress popup and file update run on the work-item
			// queue.
			_WorkItemQueue.QueueWorkItem("Startup", Startup, null);
		}

		private void Startup(object p_State)
        {
			// The progress popup is hidden in the finally block even when the update throws; the
			// exception then reaches OnWorkItemError.
			ShowProgress();
			
            try
			{
				// Refreshes the temporary file with no source file and an empty application ID,
				// then NotifyMeasurementFileChanged(false) switches to the file's application.
				ProjectRootFolder.TemporaryProject.UpdateTemporaryFile(null, "", _Progress);
				NotifyMeasurementFileChanged(false);
			}
			finally
			{
				HideProgress();
			}
		}

        public void StartDist()
        {
			// The empty object array is queue state that PerformMeasureDist does not read.
			_WorkItemQueue.QueueWorkItem("DIST", PerformMeasureDist, new object[] { });
		}

        public void StartReferenceHeight()
        {
            CReferenceHeightController controller = ReferenceHeightController;

            // Nothing to do while the reference-height controller already waits for its
            // measurement.
            if (controller.State == EReferenceHeightControllerState.eWaitingForReferenceMeasurement)
                return;

            IAppController appController = GetCurrentApplicationController();

            // Only measurement applications that require a reference height trigger the check;
            // UpdateState refreshes the state, and the data popup is queued only if the reference
            // is still missing.
            if ((appController is IMeasurementAppController) &&
                ((IMeasurementAppController)appController).IsReferenceHeightRequired)
            {
                controller.UpdateState();
                if (controller.State == EReferenceHeightControllerState.eMissingReference)
                {
                    _WorkItemQueue.QueueWorkItem("ReferenceHeight", controller.PopupReferenceHeightData, null);
                }
            }
        }

        public void StartCalculator(object p_Result)
        {
            // The calculator popup runs on the queue; p_Result may be any object and
            // InvokeCalculator opens with 0 unless it is a CObservedResult.
            _WorkItemQueue.QueueWorkItem("Calculator", InvokeCalculator, p_Result);
        }


        /// <summary>
        /// start the shutdown process for the Skywalker
        /// </summary>
        /// <param name="p_ExitInstanceCallback">
        /// garantees all components of the Skywalker has been shutdown properly,
        /// or null if the Skywalker should not be closed (logoff)
        /// </param>
        public bool TryExitInstance(System.Threading.WaitOrTimerCallback p_ExitInstanceCallback) 
        {
            // Returning false means the exit is deferred and the callback is invoked later. With
            // the viewfinder open, the viewfinder is closed on the queue and _ShuttingDown stays
            // false.
            if (_CurrentApplication.ApplicationID == "VIEWFINDER")
            {
                _WorkItemQueue.QueueWorkItem("Close Viewfinder", CloseViewfinder, p_ExitInstanceCallback);
                return false;
            }

			// While live image is enabled the callback runs right away, after a 500 ms pause, and
			// nothing is shut down.
			if ((_Sensor != null) && (_Sensor.SensorData.ImageMode == EImageMode.LiveImageEnabled))
			{
				CallExitInstanceCallback(p_ExitInstanceCallback);
				return  false;
			}

			// From here on the exit is under way: statistics are saved and the connection-lost
			// popup is suppressed.
			_ShuttingDown = true;

            _Logger.Info("Save statistics");
            CConfiguration.Instance.Statistics.Save();

            // A sensor still present is shut down on the queue and the callback runs once that is
            // done; once _Sensor is null, a later call gets past this point to the cleanup below.
            if (_Sensor != null)
            {
                //cleanup of sensor subsystem
                UnregisterSensorEvents();
                _WorkItemQueue.QueueWorkItem("ShutdownSensorSubsystem", ShutdownSensorSubsystem, p_ExitInstanceCallback);
                return false;
            }

            // cleanup of application subsystem
            foreach (IAppController controller in _ApplicationControllers.Values)
            {
                // Every registered application controller gets ExitInstance before the GSI
                // activator, the error table and the queue are shut down.
                controller.ExitInstance();
            }

            // cleanup of gsi controller if present
            if (_GsiActivator != null)
            {
                _GsiActivator.ExitInstance();
            }

            CExceptionManager.Instance.UnregisterTable(CyleNor.Application.Common.CInternalErrorMessageTable.Instance);
            // The queue is shut down last, after the cleanup above has run on the calling thread.
            _WorkItemQueue.Shutdown();

            return true;
        }

        private void CallExitInstanceCallback(object p_WaitOrTimerCallback)
        {
            // Blocks the calling thread for 500 ms, then invokes the callback with null state and
            // timedOut false.
            Thread.Sleep(500);
            
            if (null != p_WaitOrTimerCallback)
            {
                ((WaitOrTimerCallback)p_WaitOrTimerCallback)(null, false);
            }
        }

        private void CloseViewfinder(object p_WaitOrTimerCallback)
        {
            // Queue adapter: closes the viewfinder, then reports completion through the callback
            // given to TryExitInstance.
            CloseViewfinder();
            
            //inform the caller about completion of the closing process
            if (p_WaitOrTimerCallback != null)
            {
                ((WaitOrTimerCallback)p_WaitOrTimerCallback)(null, false);
            }
        }

        internal void CancelMeasurementApplicationStart()
        {
            // Switches back to DISTO and closes the application that was about to be replaced.
            SetCurrentApplication("DISTO", true);
        }

        internal void StartMeasurementApplication(string p_ApplicationID, bool p_Interactive)
        {
            // Interactive switches ask about clearing, saving and keeping the sketch; silent
            // switches open an empty temporary file for the new application at once.
            if (p_Interactive)
            {
                _WorkItemQueue.QueueWorkItem("ChangeMeasurementApplication", ChangeMeasurementApplication, p_ApplicationID);
            }
            else
            {
                _WorkItemQueue.QueueWorkItem("ChangeMeasurementApplicationSilently", ChangeMeasurementApplicationSilently, p_ApplicationID);
            }
        }

        internal void StartGsiApplication(bool p_Interactive)
        {
            // GSI is started through the same path as any other measurement application.
            StartMeasurementApplication("GSI", p_Interactive);
        }

        public void CloseGsiApplication()
        {
            //the gsi application may not called by startup, autostart wiht current implementation
            //close all apps "above" gsi app, no need try closing the GSI app, because it logout sometimes 
            while (_CurrentApplication != _CurrentMeasurementApplication)
            {
                // Each pass sends a forced close for the application on top and waits for it,
                // repeating until the current application is the measurement application again.
                CMessageCloseApplication msg = new CMessageCloseApplication(this, true);
                CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
            }

            // finally try close it (maybe locked)
            if (_CurrentApplication.ApplicationID == "GSI")
            {
                // The GSI application itself gets a non-forced close, so a locked GSI application
                // may stay open.
                CMessageCloseApplication msg = new CMessageCloseApplication(this, false);
                CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
            }
        }

        public string GetApplicationName(string p_ApplicationId)
        {
            // Returns an empty string for an ID not loaded in _Applications.
            string name = string.Empty;
            IApplication application;
            
            if (_Applications.TryGetValue(p_ApplicationId, out application))
            {
                name = application.ApplicationName;
            }
            
            return name;
        }

		public void SetCurrentApplication(string p_ApplicationID, bool p_ClosePreviousApp)
        {
			// The whole switch runs under lock (this), the same lock that guards the
			// connect-cancel flag; the change message is sent and waited for while the lock is
			// held.
			lock (this)
            {
				// Switching to the application already shown does nothing except refresh the exit
				// button.
				if ((null == _CurrentApplication) || (p_ApplicationID != _CurrentApplication.ApplicationID))
                {
					IApplication application;
					if (_Applications.TryGetValue(p_ApplicationID, out application))
                    {
						// close the current application before switching to the new one
                        if (null != _CurrentApplication)
                        {
                            IAppController controller = GetCurrentApplicationController();
                            _Logger.Debug(string.Format("SetCurrentApplication... deactivate {0}", controller.ApplicationID));
                            
                            // The previous application is always deactivated; with
                            // p_ClosePreviousApp it is also closed, loses its measurement file,
                            // the undo history is reset and every special controller is aborted.
                            controller.Deactivate();
                            if (p_ClosePreviousApp)
                            {
                                controller.Close();
                                controller.MeasurementFile = null;
                                MeasurementFile.ResetUndo();    //reset only undo
                                _SpecialControllerManager.AbortAll();
                            }
                        }

						// set new current application instance
                        _Logger.Debug("  ...set current app = " + application.ApplicationID);
                        _CurrentApplication = application;
                        
                        //set the new current measurement application instance
                        bool notify = false;
                        // The measurement application changes only for a measurement application
                        // different from the last one; only then is the change flagged to
                        // listeners and counted in the statistics.
                        if (_CurrentApplication.IsMeasurementApplication && (_CurrentMeasurementApplication != application))
                        {
                            _CurrentMeasurementApplication = application;
                            notify = true;

                            //statistics
                            CConfiguration.Instance.Statistics.CounterAppStartAdd(application.ApplicationID);
                        }
                        
						// fire event to notify any interested listeners on this change
                        _Logger.Debug("  ...send message application changed");
                        // Listeners get the new ID and whether the measurement application
                        // changed, for example false when returning from the viewfinder to the
                        // same measurement application.
                        CDispatcherMessage message = new CMessageApplicationChanged(this, _CurrentApplication.ApplicationID, notify);
						CDispatcher.Instance.SendMessageAsync(message).Synchronize();
					}
					else
                    {
						// no application with given ID found => error
						throw new SystemException("There is no Application with ID = " + p_ApplicationID);
					}
				}
			}
			
            // notify the controller so that the exit button is uptodate
            UpdateExitButton();
		}

		/// <summary>
		/// Queued so the save prompt and loading progress run on the work-item queue.
		/// </summary>
		public void HandleLoadMeasurementFile(CItemMeasurementFile p_MeasurementFile)
		{
            _WorkItemQueue.QueueWorkItem("Load Measurement File", LoadMeasurementFile, p_MeasurementFile);
        }

        public void HandleCurrentMeasurementFileChanged(CMessageMeasurementFileChanged p_Message)
		{
			// Always applies the temporary project's current file; the message only decides
			// whether the current application is kept.
			SetCurrentMeasurementFile(_TemporaryProject.MeasurementFile, p_Message.KeepApplication);
		}

		/// <summary>
		/// handles changes of the sensor state
		/// </summary>
		public void HandleSensorDataChanged(ESensorState p_NewState)
		{
            // Nothing is handled without a sensor, which is the case after
            // ShutdownSensorSubsystem.
            if (null != _Sensor) // within Shutdown etc general-appl may change when sensor exist is NULL
            {
                if (p_NewState == ESensorState.Ready)
                {
                    _HasSensorBeenReady = true;
                }

                // A disconnect resets the remote and compensator requests; a special controller
                // waiting for a measurement is told of the lost connection only if the sensor had
                // reached Ready since the last disconnect.
                if (p_NewState == ESensorState.Disconnected)
                {
                    // reset the remote control permissions
                    _Remote.Reset();

                    // reset all open requests of the compensator controller
                    _Compensator.Reset();

                    ISpecialController controller = _SpecialControllerManager.GetControllerWaitingForMeasurement();
                
                    if (_HasSensorBeenReady && (null != controller))
                    {
                        //inform the controller about connection loss
                        controller.HandleConnectionLost();
                    
                        //error popup while sensor disconnect during measurement
                        if (!_ShuttingDown)
                        {
                            CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SensorConnectionLost);
                        }
                    }

                    _HasSensorBeenReady = false;

                    //statistics
                    CConfiguration.Instance.Statistics.SetSnsVersion(_SensorSoftwareVersion);
                    _SensorSoftwareVersion = null;
                    return;
                }

                // PIN, PUK and locked states queue their blocking dialogs on the work-item queue
                // instead of showing them inside this handler.
                if (p_NewState == ESensorState.PinRequired)
                {
                    _WorkItemQueue.QueueWorkItem("UserEnterPin", UserEnterPinPuk, CPinPukValidator.ECodeType.Pin);
                    return;
                }
                if (p_NewState == ESensorState.PukRequired)
                {
                    _WorkItemQueue.QueueWorkItem("UserEnterPuk", UserEnterPinPuk, CPinPukValidator.ECodeType.Puk);
                    return;
                }
                if (p_NewState == ESensorState.Locked)
                {
                    _WorkItemQueue.QueueWorkItem("Locked", UserLocked, null);
                    return;
                }
            }
		}

        internal bool EnablePin()
        {
            bool success = false;
            
            CPinPukValidator validator = new CPinPukValidator(CPinPukValidator.ECodeType.Pin);
            CPopupData message = new CPopupData(this, CPopupId.Data_EnterPin, string.Empty, validator);

            // Blocks until the user confirms or cancels the PIN dialog.
            SyncObject<CMessageResult> messageResult = CDispatcher.Instance.SendMessageAsync(message);
            messageResult.Synchronize();

            CMessageResultData result = (CMessageResultData)messageResult.Result;
            if (result.IsValid)
            {
                // int.Parse runs outside the try, so only failures of the sensor call are caught
                // and logged.
                int pin = int.Parse(result.UserInput);
                try
                {
                    SyncObject setting = _Sensor.Pin(EPinAction.Set, pin);
                    setting.Synchronize();

                    // A successfully sent PIN counts only if it is positive: entering 0 still
                    // sends 0, which DisablePin also uses, but returns false.
                    success = (0 < pin);
                }
                catch (Exception e)
                {
                    _Logger.Error("pin set failed", e);
                }
            }
            
            return success;
        }

        internal bool DisablePin()
        {
            bool success = false;

            try
            {
                // Setting PIN 0 on the sensor; success is true only if the call completes without
                // an exception.
                SyncObject setting = _Sensor.Pin(EPinAction.Set, 0);
                setting.Synchronize();

                success = true;
            }
            catch (Exception e)
            {
                _Logger.Error(string.Format("pin s {0} failed", 0), e);
            }

            return success;
        }

        private string UserEnterFileName(string p_Default, List<string> p_FileNamesToExclude)
        {
            string result = null;

            bool cancel = false;
            IValidator validator = new CFileNameValidator();
            // Repeats until a valid name not in the exclusion list is entered, or the user
            // cancels, which returns null.
            while ((!cancel) && (null == result))
            {
                //no need for member, because it's a popup dialog data, and not a measurement file access ...
                CPopupData message = new CPopupData(this, CPopupId.Data_EnterFileName, p_Default, validator, true);

                SyncObject<CMessageResult> messageResult = CDispatcher.Instance.SendMessageAsync(message);
                messageResult.Synchronize();

                CMessageResultData data = (CMessageResultData)messageResult.Result;
                if (data.IsValid)
                {
                    result = data.UserInput;
                }
                else
                {
                    cancel = true;
                }

                // A cancelled dialog leaves result null, which normally matches nothing here. An
                // excluded name shows the already-exists advice and the dialog reopens with the
                // same default, e.g. typing an existing name in the project shows the advice and
                // asks again.
                if (p_FileNamesToExclude.Contains(result))
                {
                    //this errormessage is popup up, then result stays null, and popup is shown again
                    CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_SaveFailedFileAlreadyExits, new string[] { result });
                    result = null;
                }
            }

            return result;
        }

		private void UserEnterPinPuk(object p_State)
		{
			CPinPukValidator.ECodeType type = (CPinPukValidator.ECodeType)p_State;
			CPinPukValidator validator = new CPinPukValidator(type);
			// The same method serves both codes; the type chooses the popup and whether the sensor
			// checks a PIN or a PUK.
			uint popupId = (type == CPinPukValidator.ECodeType.Pin) ? CPopupId.Data_EnterPin : CPopupId.Data_EnterPuk;
			CPopupData message = new CPopupData(this, popupId, string.Empty, validator);

			SyncObject<CMessageResult> messageResult = CDispatcher.Instance.SendMessageAsync(message);
			messageResult.Synchronize();

			CMessageResultData result = (CMessageResultData)messageResult.Result;
			if (result.IsValid)
			{
				int pinPuk = int.Parse(result.UserInput);
				try
				{
					// The check is only sent; its failure is logged, and the outcome is left to
					// the sensor's next state change.
					SyncObject setting = (type == CPinPukValidator.ECodeType.Pin) ?
						(SyncObject)_Sensor.Pin(EPinAction.Check, pinPuk) :
						(SyncObject)_Sensor.Puk(EPukAction.Check, pinPuk);

					setting.Synchronize();
				}
				catch (Exception exception)
				{
					_Logger.Error("pin/puk check failed", exception);
				}
			}
			else
			{
				//disconnect on cancel of pin/puk dialog
				DisconnectSensor(null);
			}
		}

		private void UserLocked(object p_State)
		{
			// Shows the maximum-failures flash and then disconnects the sensor.
			CPopupHelper.ShowFlashSync(this, CPopupId.Flash_PUKMaxFailures);
			DisconnectSensor(null);
		}

        private void RegisterSensorEvents()
        {
            // Four handlers are hooked: compensator inclination and system messages, battery state
            // and remote-control keys; the flag allows a matching unregister.
            _Sensor.InclinationPlaneChanged += _Compensator.OnInclinationPlaneChanged;
            _Sensor.SystemMessageReceived   += _Compensator.OnSystemMessage;
            _Sensor.BatteryStateChanged     += CCommonSensorCommands.OnSensorBatteryStateChanged;
            _Sensor.RemoteControlKeyPressed += _Remote.OnRemoteControlKeyPressed;
            _SensorEventsRegistered = true;
        }

        private void UnregisterSensorEvents()
        {
            // Without the flag set, no handler is removed, so calling this before any sensor was
            // registered does nothing.
            if (_SensorEventsRegistered)
            {
                _Sensor.InclinationPlaneChanged -= _Compensator.OnInclinationPlaneChanged;
                _Sensor.SystemMessageReceived   -= _Compensator.OnSystemMessage;
                _Sensor.BatteryStateChanged     -= CCommonSensorCommands.OnSensorBatteryStateChanged;
                _Sensor.RemoteControlKeyPressed -= _Remote.OnRemoteControlKeyPressed;
                _SensorEventsRegistered = false;    
            }
        }

        public void HandleLicensingChanged(CMessageLicensingChanged.EChangedReason p_LicensesChangedReason)
        {
            // Reloading adds applications that became licensed; existing entries stay.
            LoadApplications();

            //show info about license changes only if evaluation licenses added
            if (p_LicensesChangedReason == CMessageLicensingChanged.EChangedReason.DemoEnded)
            {
                // Level 8 is the level ShowDemoMessage turns into the demo-ended advice.
                _WorkItemQueue.QueueWorkItem("Show demo info", ShowDemoMessage, 8);
            }
        }

        public void HandleDemoTimeWarning(int p_WarningLevel)
        {
            _WorkItemQueue.QueueWorkItem("Show demo info", ShowDemoMessage, p_WarningLevel);
        }

		private void ShowDemoMessage(object p_State)
        {
            int warningLevel = (int)p_State;
			// Levels below 3 show the general demo advice; 3 to 7 show the remaining minutes, two
			// fewer per level, e.g. level 5 shows 6; 8 shows the end advice; higher levels show
			// nothing.
			if (warningLevel < 3)
            {
                CPopupAdvice message = new CPopupAdvice(this, string.Empty, CPopupId.Advice_DemoMode);
				CDispatcher.Instance.SendMessageAsync(message).Synchronize();
			}
			else if (warningLevel <= 7)
            {
				int minutes = 0;
                switch (warningLevel)
                {
                case 3:
                    minutes = 10;
                    break;
                case 4:
                    minutes = 8;
                    break;
                case 5:
                    minutes = 6;
                    break;
                case 6:
                    minutes = 4;
                    break;
                case 7:
                    minutes = 2;
                    break;
                }

                CPopupAdvice message = new CPopupAdvice(this, string.Empty, CPopupId.Advice_DemoModeWarning, new string[] { minutes.ToString(CultureInfo.InvariantCulture) });
				CDispatcher.Instance.SendMessageAsync(message).Synchronize();
			}
			else if (warningLevel == 8)
            {
                CPopupAdvice message = new CPopupAdvice(this, string.Empty, CPopupId.Advice_DemoModeEnd);
				CDispatcher.Instance.SendMessageAsync(message).Synchronize();
			}
		}
        
        internal void ShowSoftwareVersion()
        {
            // get software settings
			string softwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			string platform = CConfiguration.Instance.Platform.GetPlatformVersion();
			if (!string.IsNullOrEmpty(platform))
			{
				softwareVersion += " [" + platform + "]";
			}

            // The hardware text stays "?" unless the sensor is Ready and answers the
            // software-version query without error.
            string hardwareVersion = "?";
			if ((_Sensor != null) && (_Sensor.SensorData.State == ESensorState.Ready))
            {
                SyncObject<IResponse> responseResult = _Sensor.GetValue(EDataIdentifier.SwVers);
                responseResult.Synchronize();
                IResponse response = responseResult.Result;
                
                if (!response.IsError)
                {
					// The answer is cached for the statistics written on disconnect, and the
					// equipment number is appended for display.
					_SensorSoftwareVersion = (string)response.Result;
                    hardwareVersion = _SensorSoftwareVersion + " [EQ:" + _Sensor.SensorData.EquipmentNumber.ToString(CultureInfo.InvariantCulture) + "]";
                }
            }

            //show software versions
            string[] variables = new string[] { softwareVersion, hardwareVersion };
			CPopupAdvice message = new CPopupAdvice(this, string.Empty, CPopupId.Advice_SoftwareVersion, variables);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

		public void ReturnToMeasurementApplication()
        {
            // Going back from the viewfinder only deactivates it; from any other application the
            // previous one is closed as well.
            SetCurrentApplication(_CurrentMeasurementApplication.ApplicationID, (_CurrentApplication.ApplicationID != "VIEWFINDER"));
        }

        public void OpenViewfinder(EViewfinderControlConfiguration p_Config, string p_NextApplicationId)
        {
            // Sends the open request with the control configuration and the application to show
            // after the viewfinder, and waits for it.
            CMessageOpenViewfinder message = new CMessageOpenViewfinder(this, false, p_Config, p_NextApplicationId);
            SyncObject syncObject = CDispatcher.Instance.SendMessageAsync(message);
            syncObject.Synchronize();
        }

        /// <summary>
        /// close the viewfinder:
		/// switch back to current measurement-application.
        /// </summary>
        public void CloseViewfinder()
        {
            // check the state first
            if (CurrentApplication.ApplicationID == "VIEWFINDER")
            {
                // The viewfinder is closed explicitly here, because the switch below passes
                // p_ClosePreviousApp false while the viewfinder is still current and so only
                // deactivates it.
                CViewfinderController vfController = (CViewfinderController)GetCurrentApplicationController();
				vfController.Close();

                if (string.IsNullOrEmpty(_NextApplicationIdAfterViewfinder))
                {
                    // Without a stored follow-up ID this goes back to the measurement application;
                    // otherwise the stored ID is used once and cleared.
                    ReturnToMeasurementApplication();
                }
                else
                {
                    SetCurrentApplication(_NextApplicationIdAfterViewfinder, (_CurrentApplication.ApplicationID != "VIEWFINDER"));
                    _NextApplicationIdAfterViewfinder = null;
                }
            }
        }

		/// <summary>
		/// close the history application, return to distmeter
		/// or show the views
		/// or close the viewfinder
		/// </summary>
		public void Close(bool p_Force)
		{
			// For a measurement application, a running operation or stationing is unlocked first;
			// an empty or missing file starts a new DISTO file through the unlock path; anything
			// else goes to the save-or-close dialog.
			if (_CurrentApplication.IsMeasurementApplication)
			{
				// check if clicked while application is locked
				if (IsLockedByOperation())
				{
					_WorkItemQueue.QueueWorkItem("Unlock application", UnlockApplication, p_Force);
				}
                // check if sketch is new (not saved since measurement application start)
                else if ((null == MeasurementFile) || MeasurementFile.IsEmpty)
                {
					// The array holds the file (none), keep-application false and the target
					// application ID, in the order OpenNewTempFile(object) unpacks them.
					_WorkItemQueue.QueueWorkItem("OpenNewTempFile", OpenNewTempFile, new object[] { null, false, "DISTO" });
				}
                else
                {
					_WorkItemQueue.QueueWorkItem("SaveOrCloseMeasurementFile (save)", SaveOrCloseMeasurementFile, p_Force);
				}
			}
			else if(_CurrentApplication.ApplicationID == "VIEWFINDER")
			{
				CloseViewfinder();
			}
			else
			{
				ReturnToMeasurementApplication();
			}
		}

		internal void ExitSkywalker(object p_State)
		{
			bool interactive = (bool)p_State;
			// Sends the quit message with the interactive flag from the queue state and whether
			// shutdown has begun.
			CDispatcherMessage message = new CQuitSkywalkerMessage(this, interactive, _ShuttingDown);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}

		/// <summary>
		/// requesting user confirmation for exiting the skywalker
		/// </summary>
		private bool UserConfirmExit(bool p_PowerOff)
		{
			// p_PowerOff picks the power-off confirmation instead of the quit confirmation.
			uint popupId = (p_PowerOff)? CPopupId.Confirm_PowerOff : CPopupId.Confirm_Quit;

            CPopupConfirm message = new CPopupConfirm(this, popupId);
			SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(message);
			syncResult.Synchronize();

            EResultConfirm confirmation = ((CMessageResultConfirm)syncResult.Result).Result;

			// user may click on yes or on timeout
			return (confirmation == EResultConfirm.eOk) || (confirmation == EResultConfirm.eYes);
		}

        internal void StartSecureStation()
        {
			// Created and registered on first use only; later calls restart the same controller.
			if (_SecureStationController == null)
            {
                _SecureStationController = new CSecureStationController(_Logger);
                _SpecialControllerManager.AddController(_SecureStationController);
            }

            _SecureStationController.Start();
        }

        /// <summary>
        /// start the stationing controller
        /// </summary>
        internal void StartRelocateStation()
        {
            if (_StationRelocationController == null)
            {
                // The relocation controller is created once, but its main controller, project root
                // and sensor are set on every start, so a sensor replaced since then is picked up.
                _StationRelocationController = new CStationRelocationController(_WorkItemQueue, _SliderValues, _Logger);
                _SpecialControllerManager.AddController(_StationRelocationController);
            }

            _StationRelocationController.MainController = this;
			_StationRelocationController.ProjectRoot = _ProjectRootFolder;
            _StationRelocationController.Sensor = _Sensor;
            _StationRelocationController.Start();
        }

        /// <summary>
        /// start the stationing controller
        /// </summary>
        internal void StartStationCheck()
        {
			// The check needs a current sensor location and at least one secure point in the file;
			// otherwise it returns without closing the viewfinder. MeasurementFile must not be
			// null here.
			if (null == MeasurementFile.CurrentSensorLocation)
            {
                return; // Nothing to check
            }

			if (null == MeasurementFile.GetFirstMeasurement<CSecurePoint>())
            {
                return; // Nothing to check
            }

            // The viewfinder is closed before the check starts; CloseViewfinder does nothing if it
            // is not open.
            CloseViewfinder();

            if (_StationCheckController == null)
            {
                _StationCheckController = new CStationCheckController(_WorkItemQueue, _SliderValues, _Logger);
                _SpecialControllerManager.AddController(_StationCheckController);
            }

            // As with relocation, the dependencies are assigned on each start, here including the
            // temporary project as current folder.
            _StationCheckController.MainController = this;
            _StationCheckController.ProjectRoot = _ProjectRootFolder; 
			_StationCheckController.CurrentProjectFolder = _TemporaryProject;
            _StationCheckController.Sensor = _Sensor;
            _StationCheckController.Start();
        }

		internal void StartCalibrateSensor()
		{
			// Calibration is an application of its own; the current application is closed when
			// switching to it.
			SetCurrentApplication("USERCALIBRATION", true);
		}

        internal bool SetLevelMode(ETiltSensorMode p_NewMode)
		{
			bool cancel = false;

            // Turning the compensator off asks first; only eNo cancels, and a failed disable is
            // logged but still returns true.
            if (p_NewMode == ETiltSensorMode.Disabled)
			{
                CPopupConfirm message = new CPopupConfirm(this, CPopupId.Confirm_CompensatorOff);
				SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(message);
				syncResult.Synchronize();
				CMessageResultConfirm result = (CMessageResultConfirm)syncResult.Result;
				if (result.Result == EResultConfirm.eNo)
				{
					// user canceled warning 'Deactivate Compensator in Level Mode'
					cancel = true;
				}
                else
                {
                    try
                    {
                        // compensator is deactivated when level mode is set
                        _Compensator.TiltSensorMode = ETiltSensorMode.Disabled;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("failed to disabled tilt sensor", e);
                    }
                }
			}
			else
			{
				try
				{
					// Any other mode is applied directly; an exception counts as cancelled and
					// returns false.
					_Compensator.TiltSensorMode = p_NewMode;
				}
				catch (Exception e)
				{
                    _Logger.Warn("enabling tilt sensor cancelled", e);
					cancel = true;
				}
			}
			return !cancel;
		}
        
        internal void ShowBusy()
        {
            // A busy popup with no caption and no cancel button callback.
            ShowBusy(string.Empty, null);
        }

        internal void ShowBusy(string p_Caption, EventHandler p_CancelCallback)
        {
            // The popup is sent but not waited for, so the caller carries on while it is shown;
            // the cancel callback is only hooked when given.
            _Busy = new CObservedProgress(EProgressType.Busy);
            if (null != p_CancelCallback)
            {
                _Busy.Cancelled += p_CancelCallback;
            }
            CPopupProgress message = new CPopupProgress(this, p_Caption, string.Empty, _Busy);
            _BusySyncObj = CDispatcher.Instance.SendMessageAsync(message);
        }

        internal void HideBusy()
        {
            //may call multiple times
            if (null != _BusySyncObj && !_BusySyncObj.IsSignalled)
            {
                _Busy.NotifyCompleted();
                _BusySyncObj.Synchronize();

                _Busy = null;
                _BusySyncObj = null;
            }
        }

		internal void ShowProgress()
		{
			// Percentage progress for long file operations; callers pass _Progress into those
			// operations.
			_Progress = new CObservedProgress(EProgressType.CompletedPercentage);
            CPopupProgress message = new CPopupProgress(this, string.Empty, string.Empty, _Progress);
			_ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(message);
		}

		internal void HideProgress()
		{
			//may call multiple times
			if (null != _ProgressSyncObj && !_ProgressSyncObj.IsSignalled)
			{
				_Progress.NotifyCompleted();
				_ProgressSyncObj.Synchronize();

				_Progress = null;
				_ProgressSyncObj = null;
			}
		}

		internal void SetTime(object p_Sender)
        {
			CTimeValidator validator = new CTimeValidator();
			// The default is the platform's current time, localized without seconds formatting
			// decided by the localization.
			string defaultTime = CLocalization.Instance.GetLocalizedTime(CConfiguration.Instance.Platform.GetDateTime(), false);
			CPopupData dataMessage = new CPopupData(this, CPopupId.Data_SetTime, defaultTime, validator);
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(dataMessage);
            syncResult.Synchronize();
			CMessageResultData result = (CMessageResultData)syncResult.Result;
            if (result.IsValid)
            {
                // The entry is parsed with invariant format and only its time of day is kept,
                // added to today's UTC date; e.g. 14:30 becomes today at 14:30:00.
                DateTime timeValue = Convert.ToDateTime(DateTime.Parse(result.UserInput, DateTimeFormatInfo.InvariantInfo));
                DateTime newTime = DateTime.UtcNow.Date + timeValue.TimeOfDay;
                
				_Logger.Debug(newTime.Hour.ToString(CultureInfo.InvariantCulture) + ":" + newTime.Minute.ToString(CultureInfo.InvariantCulture));
				SetDateTime(newTime);
			}
		}

        internal void SetDate(object p_Sender)
        {
			// The default is today's UTC date, localized for display.
			string defaultDate = CLocalization.Instance.GetLocalizedDate(DateTime.UtcNow);
			CDateValidator validator = new CDateValidator();
            CPopupData dataMessage = new CPopupData(this, CPopupId.Data_SetDate, defaultDate, validator);
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(dataMessage);
            syncResult.Synchronize();

			CMessageResultData result = (CMessageResultData)syncResult.Result;
			if (result.IsValid)
			{
				// The parsed date starts at midnight and the current UTC time of day is added, so
				// only the date changes.
				DateTime dateValue = Convert.ToDateTime(DateTime.Parse(result.UserInput, DateTimeFormatInfo.InvariantInfo) + DateTime.UtcNow.TimeOfDay);
				SetDateTime(dateValue);
			}
		}

		private void SetDateTime(DateTime p_DateTime)
		{
			try
            {
				// A failed platform call is logged and shown, but the date-time-set message below
				// is still sent so listeners refresh.
				CConfiguration.Instance.Platform.SetDateTime(p_DateTime);
			}
            catch (Exception e)
            {
				_Logger.Error("Error setting date", e);
				CDispatcher.Instance.SendErrorMessage(0U, e.Message);
			}
			CMessageDateTimeSet message = new CMessageDateTimeSet(this);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
		}
        
        internal void SetWelcomeText(int p_TxtNr)
        {
			CTextValidator validator = new CTextValidator();
			// p_TxtNr indexes the free-text entries; the new text is saved to the user settings
			// only when the dialog result is valid.
			CPopupData message = new CPopupData(this, CPopupId.Data_WelcomeText, CConfiguration.Instance.UserSettings.FreeText[p_TxtNr], validator, true);
			SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(message);
            syncResult.Synchronize();

            CMessageResultData result = (CMessageResultData)syncResult.Result;
            if (result.IsValid)
            {
                CConfiguration.Instance.UserSettings.FreeText[p_TxtNr] = result.UserInput;
				CConfiguration.Instance.UserSettings.Save();
            }
        }

		public void AddApplicationController(string p_ApplicationID, IAppController p_Controller)
        {
			// Only the viewfinder gets the measurement file right away; other controllers get
			// theirs through SetCurrentMeasurementFile.
			if (p_Controller.ApplicationID == "VIEWFINDER")
            {
				p_Controller.MeasurementFile = MeasurementFile;
			}
			// The shared dependencies are assigned even when the ID is already registered, but the
			// dictionary keeps the first controller for that ID.
			p_Controller.Sensor = _Sensor;
            p_Controller.PointFinder = _PointFinder;
			p_Controller.CommonSliderValues = _SliderValues;
			p_Controller.SpecialControllerManager = _SpecialControllerManager;
			if (!_ApplicationControllers.ContainsKey(p_ApplicationID))
            {
				_ApplicationControllers.Add(p_ApplicationID, p_Controller);
			}
		}

		public CMenu GetMenu()
		{
			// The menu controller receives the work-item queue, so menu actions can queue their
			// work.
			return _MenuController.GetMenu(_WorkItemQueue);
		}

        public void ChangeInfoText(int p_InfoTextNr)
        {
            // Numbers 1 to 4 queue the matching welcome-text editor; any other number queues
            // nothing.
            switch (p_InfoTextNr)
            {
                case 1:
                    _WorkItemQueue.QueueWorkItem("ChangeText1", _MenuController.MenuSetWelcomeText1, null);
                    break;
                case 2:
                    _WorkItemQueue.QueueWorkItem("ChangeText2", _MenuController.MenuSetWelcomeText2, null);    
                    break;
                case 3:
                    _WorkItemQueue.QueueWorkItem("ChangeText3", _MenuController.MenuSetWelcomeText3, null);
                    break;
                case 4:
                    _WorkItemQueue.QueueWorkItem("ChangeText4", _MenuController.MenuSetWelcomeText4, null);
                    break;
            }

            // The start-up panel update is sent and waited for right away, independent of the
            // queued edit.
            CDispatcherMessage msg = new CMessageUpdateStartupPanel(this);
            CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
        }

        private void ChangeMeasurementApplication(object p_State)
		{
            string applicationID = (string)p_State;
			// The viewfinder is closed first so the prompts and the switch act on the measurement
			// application.
			CloseViewfinder();

			try
			{
                // A file counts as empty with no real measurements and as unsaved only when it is
                // not empty, so an empty unsaved file never triggers a save prompt.
                bool measurementFileEmpty = (null == MeasurementFile) || (0 == MeasurementFile.Measurements.RealMeasurementCount);
                bool measurementFileUnsaved = (!measurementFileEmpty) && (MeasurementFile.IsUnsaved);

                bool measurementFileOpenAllowed = CanOpenMeasurementFile(applicationID, MeasurementFile);
                bool saveCancelled = false;
                // If the target application cannot take the current sketch, the user is warned it
                // will be cleared; cancel stops the switch.
                if ((!measurementFileOpenAllowed) && (!measurementFileEmpty))
                {
                    CMessageResultConfirm userConfirm = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_SketchWillClear);
                    saveCancelled = (userConfirm.Result == EResultConfirm.eCancel);
                }

                if ((!saveCancelled) && measurementFileUnsaved)
                {
                    // SaveMeasurementFile returns true when the user cancelled, which also stops
                    // the switch.
                    saveCancelled = SaveMeasurementFile(false, true);
                }

                CMeasurementFile measurementFile = null;
                // If the target can take the sketch, the user may keep it; yes clones the file so
                // it is carried into the new temporary file. E.g. a saved file with 3 measurements
                // and a compatible target asks only about keeping it.
                if ((!saveCancelled) && (!measurementFileEmpty) && measurementFileOpenAllowed)
                {
                     CMessageResultConfirm userConfirm = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_KeepSketch);
                     if (userConfirm.Result == EResultConfirm.eYes)
                     {
                         measurementFile = MeasurementFile.Clone();
                     }
                }
                 
                if (!saveCancelled)
                {
                    // Opens the new temporary file for the target application with the clone or
                    // nothing, and notifies listeners, which switches to that application.
                    OpenNewTempFile(measurementFile, false, applicationID, true);
                }
			}
            catch (ExceptionCore e)
            {
				// Core exceptions show their own error ID; any other exception shows a generic
				// error popup.
				_Logger.Error("error in change measurement application!", e);
                CDispatcher.Instance.SendErrorMessage(e.ExceptionID, e.Message).Synchronize();
			}
            catch (Exception e)
            {
				_Logger.Error("error in change measurement application!", e);
                CDispatcher.Instance.SendMessageAsync(new CPopupError(this, "Unknown Error", 1U, e.Message)).Synchronize();
			}
		}

        private void ChangeMeasurementApplicationSilently(object p_State)
        {
            string applicationId = (string)p_State;
            // No prompts: the current sketch is replaced with an empty file for the given
            // application.
            OpenNewTempFile(null, false, applicationId, true);
        }

        private void LoadMeasurementFile(object p_State)
        {
			CItemMeasurementFile itemMeasurementFile = (CItemMeasurementFile)p_State;
			// The measurement application is shown again before the save prompt and the load.
			ReturnToMeasurementApplication();

			try
			{
				bool saveCancelled = false;
				if ((null != MeasurementFile) && MeasurementFile.IsUnsaved)
				{
					// An unsaved file is offered for saving first; if the user cancels, nothing is
					// loaded.
					saveCancelled = SaveMeasurementFile(false, false);
				}

				if (!saveCancelled)
				{
					ShowProgress();

                    try
                    {
                        // The file is loaded by name from its parent project folder, then
                        // NotifyMeasurementFileChanged(false) switches to the application stored
                        // in the file.
                        _TemporaryProject.LoadFileFromProjectFolder((CItemProjectFolder)itemMeasurementFile.Parent, itemMeasurementFile.Name, _Progress);
                        NotifyMeasurementFileChanged(false);

                    }
                    finally
                    {
                        HideProgress();
                    }
				}
			}
			catch (Exception e)
			{
				// Any failure during saving or loading shows an error and falls back to a new
				// empty DISTO file.
				_Logger.Error("Error loading Measurement File", e);
				CDispatcher.Instance.SendErrorMessage(0U, "Error loading Measurement File" + e.Message).Synchronize();

				// on a loading error create a new, empty measurement
				OpenNewTempFile(null, false, "DISTO", true);
			}
		}

        private bool CanOpenMeasurementFile(string p_ApplicationId, CMeasurementFile p_MeasurementFile)
        {
            IApplication application;
			// The application must be loaded in _Applications; the lookup result itself is not
			// checked.
			_Applications.TryGetValue(p_ApplicationId, out application);

            return application.IsMeasurementFileOpenAllowed(p_MeasurementFile);
        }

		/// <summary>
		/// for current view-button 'save' management
		/// </summary>
		public bool GetEnableSave()
		{
            //distdata is not save-ready
            if (!_CurrentApplication.IsMeasurementApplication)
            {
                return false;
            }

			// disabled while menu is open
			if (_IsMenuOpen)
			{
				return false;
			}

			// no measurement file => disable, no data yet
			CMeasurementFile measurementFile = MeasurementFile;
			if (null == measurementFile)
			{
				return false;
			}

			//no data to save => disabled
			if (measurementFile.IsEmpty)
			{
				return false;
			}

			// Save should leave Save-As-Mode if there is a modification of an already saved file
			return (measurementFile.IsUnsaved || (string.IsNullOrEmpty(measurementFile.ProjectName) || (!_ProjectRootFolder.Exists(measurementFile.ProjectName))));
		}

        /// <summary>
        /// for current view-button 'close' management
        /// </summary>
        public bool GetEnableClose()
        {
            // Only DISTO with no file or an empty file and a closed menu ties Close to running
            // stationing; every other case returns true.
            if (CurrentApplication.ApplicationID == "DISTO")
            {
                //with an empty measurement file close is only enabled while stationing is running
                if (null == MeasurementFile || MeasurementFile.IsEmpty)
                {
                    //only when menu is closed
                    if (!_IsMenuOpen)
                    {
                        return GetIsStationingRunning();
                    }
                }
            }

            //evaluate it "any time", maybe needed for other applications, e.g. gsi
            return true;
        }

        public bool GetEnableShutDown()
		{
            // show shutdown only as long as the user has had no possibility to draw
            return (CurrentApplication.ApplicationID == "DISTO" && !GetEnableSave() && !IsCurrentMeasurementApplicationLocked);
		}

		internal bool GetIsStationingRunning()
		{
			// True when any of the three stationing controllers exists and reports started.
			bool enabled = (_SecureStationController != null && _SecureStationController.IsStarted);
			enabled |= (_StationCheckController != null && _StationCheckController.IsStarted);
			enabled |= (_StationRelocationController != null && _StationRelocationController.IsStarted);
			return enabled;
		}

	    internal bool TryGetRelocationController(out CStationRelocationController p_RelocationController)
	    {
	        // Returns the relocation controller only if it was ever started; a null field gives
	        // false.
	        p_RelocationController = _StationRelocationController;
	        return null != p_RelocationController;
	    }

		internal bool GetIsToolkitRunning()
		{
			// While the viewfinder is open, the toolkit counts as running if the viewfinder
			// returns to it.
			if (_CurrentApplication.ApplicationID == "VIEWFINDER")
			{
				return (_NextApplicationIdAfterViewfinder == "TOOLKIT");
			}

			return (_CurrentApplication.ApplicationID == "TOOLKIT");
		}


    	private bool GetEnableStationing()
    	{
    		// disabled while stationing is running
    		if (GetIsStationingRunning())
    		{
    			return false;
    		}

			// disabled if no sensor contact is given
			if ((_Sensor == null) || (_Sensor.SensorData.State != ESensorState.Ready))
			{
				return false;
			}

    		//disabled at toolkit
    		return !GetIsToolkitRunning() && _CurrentApplication.ApplicationID != "PROJECTMANAGER";
    	}

        /// <summary>
        /// check if the station check button shall be enabled
        /// </summary>
        public bool GetEnableStationCheck()
        {
			// disabled if no secure point is the given
			bool securePointGiven = false;
			// Station check also needs a secure point in the file; without a file it is disabled.
			if (null != MeasurementFile)
			{
				securePointGiven = (null != MeasurementFile.GetFirstMeasurement<CSecurePoint>());
			}

			// until stationing is not running
			return GetEnableStationing() && securePointGiven;
        }

        public bool GetEnableStationRelocate()
        {
            return GetEnableStationing();
        }

	    public bool GetEnableStationSecure()
	    {
            return GetEnableStationing();
	    }
	    
        /// <summary>
        /// save sketch on disk
		/// when is project name null or empty, use ask the user where to place the data, otherwise saves in the project
		/// which is given by projectname of the temporary file
		/// </summary>
        private bool SaveMeasurementFile(bool p_ForceClose, bool p_KeepMeasurementFile)
		{
			// Returns true when the user cancelled. Without p_ForceClose and with at least one
			// real measurement the save list popup is shown; otherwise nothing is saved and false
			// is returned.
			bool cancel = false;

			// ask the user which action he wants to perform with this collection
			bool firstSave = string.IsNullOrEmpty(MeasurementFile.ProjectName);
			// The popup receives whether the reference-height controller is not waiting for its
			// measurement.
			bool preventSave = !_ReferenceHeightController.IsWaitingForMeasurement;

			// don't ask the user when the collection is empty or has been forced
            if (!p_ForceClose && MeasurementFile.Measurements.RealMeasurementCount > 0)
            {
				//interactive controllers
				ISpecialController stationCheckController = _SpecialControllerManager.GetController("STATIONCHECK");
				bool stationCheckCollecting = (null != stationCheckController) && stationCheckController.IsWaitingForMeasurement;
				ISpecialController stationRelocationController = _SpecialControllerManager.GetController("STATIONRELOCATION");
				bool relocCollecting = (null != stationRelocationController)  && stationRelocationController.IsWaitingForMeasurement;
				ISpecialController secureStationController =_SpecialControllerManager.GetController("SECURESTATION");
				bool secureStationCollecting = (null != secureStationController)  && secureStationController.IsWaitingForMeasurement;

				CSavePopup popupMessage = new CSavePopup(this, "popups.4200.list_save_measurement",
                    firstSave, preventSave, secureStationCollecting, stationCheckCollecting, relocCollecting);
                SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popupMessage);
                syncResult.Synchronize();

                CMessageResultList result = (CMessageResultList)syncResult.Result;
                
				// The selected entry is matched by its text key; an entry not handled below leaves
				// cancel false.
				string selectedItem = result.Result.Text;

				if (selectedItem == "popups.4200.list_save")
				{
					// measurement file was loaded from disk => just save it
					SaveCurrentTempFile();
				}
				else if (
					selectedItem == "popups.4200.list_save_first_time" ||
					selectedItem == "popups.4200.list_save_as")
				{
					// Save the measurement-data
					SaveCurrentTempFileInNewFolder();
				}
				else if (selectedItem == "popups.4200.list_close_measurement")
				{
					//ask user if it is okay to close without saving
	                CMessageResultConfirm messageResultConfirm = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_CloseWithoutSaving);
	                // Closing without saving needs a second confirmation; anything but yes
	                // cancels.
	                if (messageResultConfirm.Result == EResultConfirm.eYes)
					{
						// if yes => discard the current collection and load a new file
						CloseMeasurementFile(p_KeepMeasurementFile, true);
					}
					else
					{
						cancel = true;
					}
				}
				else if (selectedItem == "popups.4200.list_abort_secure_station")
				{
					// Aborting a stationing controller is reported as cancelled, so the caller
					// does not go on to replace the file.
					secureStationController.Abort();
					cancel = true;
				}
				else if (selectedItem == "popups.4200.list_abort_station_check")
				{
					stationCheckController.Abort();
					cancel = true;
				}
				else if (selectedItem == "popups.4200.list_abort_relocation")
				{
					stationRelocationController.Abort();
					cancel = true;
				}
				else if (selectedItem == "popups.4200.list_cancel")
				{
					cancel = true;
				}

				// The exit button and the tool state are refreshed after any choice, since the
				// choices change save and lock states.
				UpdateExitButton(); // update exit Button
				GetCurrentApplicationController().UpdateToolState();
			}
			return cancel;
		}

		private void SaveCurrentTempFile()
		{
			ShowProgress();

            try
            {
                // Saves back into the project the file was loaded from; IsUnsaved is cleared only
                // when the save did not throw.
                _TemporaryProject.SaveToSourceProject(_ProjectRootFolder, _Progress);

                MeasurementFile.IsUnsaved = false;
            }
            finally
            {
                HideProgress();
            }
		}

		private void CloseMeasurementFile(bool p_KeepMeasurementFile, bool p_NotifyFileChanged)
		{
			// The measurement controller is closed and detached; a new DISTO temporary file
			// follows unless the caller keeps the current file.
			GetCurrentMeasurementApplicationController().Close();
			GetCurrentMeasurementApplicationController().MeasurementFile = null;

			if (!p_KeepMeasurementFile)
            {
				OpenNewTempFile(null, false, "DISTO", p_NotifyFileChanged);
			}
		}

		private void SaveCurrentTempFileInNewFolder()
		{
			string projectName;
			// A cancelled project selection ends here without any file-name prompt.
			bool cancel = !PopupProjectSelector(out projectName);
			if (!cancel)
			{
				// define the default file name
				string defaultFileName = MeasurementFile.DisplayName;

				List<string> measurementFileNamesOfTheProjectFolder = new List<string>();
				// For an existing project the next free file name is the default and the project's
				// current file names are excluded; for a new project the file's display name is
				// the default.
				if (_ProjectRootFolder.ProjectExists(projectName))
				{
					// use the source project to offer a new default file name
					CItemProjectFolder sourceProject = _ProjectRootFolder.GetProject(projectName);

					// default name
					defaultFileName = sourceProject.GetNextMeasurementFileName(false);

					// file names to be excluded
					measurementFileNamesOfTheProjectFolder = sourceProject.GetMeasurementFileNames(true);
				}

				// popup the file-name-dialog
				string fileName = UserEnterFileName(defaultFileName, measurementFileNamesOfTheProjectFolder);

				// check to see whether the user selected current project and file name or cancelled the popup
				cancel = string.IsNullOrEmpty(fileName);
				if (!cancel)
				{
					ShowProgress();
					try
                    {
						// set the file- and projectname in the measurementfile root
						MeasurementFile.ProjectName = projectName;
						MeasurementFile.DisplayName = fileName;

						// save the temporary file
						_TemporaryProject.SaveToProjectFolder(_ProjectRootFolder, projectName, _Progress);

						// set the measurement file to saved
						MeasurementFile.IsUnsaved = false;
                    }
                    finally
                    {
                        HideProgress();
                    }
                }
			}
		}

        private void CloseApplication(bool p_ForceClose)
        {
            // A forced close does nothing here; otherwise the user is asked only when there are
            // real measurements or stationing is running.
            if (!p_ForceClose)
            {
				//only ask the user when viewfinder, stationing or measurement data are given
                if ((MeasurementFile.Measurements.RealMeasurementCount > 0) || (GetIsStationingRunning()))
				{
                    //interactive controllers
                    ISpecialController stationCheckController = _SpecialControllerManager.GetController("STATIONCHECK");
                    bool stationCheckCollecting = (null != stationCheckController) && stationCheckController.IsWaitingForMeasurement;
                    ISpecialController stationRelocationController = _SpecialControllerManager.GetController("STATIONRELOCATION");
                    bool relocCollecting = (null != stationRelocationController) && stationRelocationController.IsWaitingForMeasurement;
                    ISpecialController secureStationController = _SpecialControllerManager.GetController("SECURESTATION");
                    bool secureStationCollecting = (null != secureStationController) && secureStationController.IsWaitingForMeasurement;



					CCloseApplicationPopup popupMessage = new CCloseApplicationPopup(this, "popups.4205.list_close_application",
                        secureStationCollecting, stationCheckCollecting, relocCollecting);
					SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popupMessage);
					syncResult.Synchronize();
					CMessageResultList result = (CMessageResultList)syncResult.Result;

					string selectedItem = result.Result.Text;
					// Closing discards the measurement file and starts a new DISTO temporary file;
					// the abort entries stop only the chosen stationing controller.
					if (selectedItem == "popups.4205.list_close")
					{
						GetCurrentMeasurementApplicationController().Close();
						GetCurrentMeasurementApplicationController().MeasurementFile = null;
						OpenNewTempFile(null, false, "DISTO", true);
					}
					else if (selectedItem == "popups.4205.list_abort_secure_station")
					{
						secureStationController.Abort();
					}
					else if (selectedItem == "popups.4205.list_abort_station_check")
					{
						stationCheckController.Abort();
					}
					else if (selectedItem == "popups.4205.list_abort_relocation")
					{
						stationRelocationController.Abort();
					}

					UpdateExitButton(); // update exit Button
					GetCurrentApplicationController().UpdateToolState();
				}
			}
        }

		private void SaveOrCloseMeasurementFile(object p_State)
        {
			// The application is unlocked first; if that is refused, neither saving nor closing
			// happens.
			bool cancel = UnlockApplication((bool)p_State);
			if (!cancel)
            {
                try
                {
					// check if measurement file can be safed
					if (GetEnableSave())
                    {
						SaveMeasurementFile((bool)p_State, false);
					}
                    else
                    {
                        CloseApplication((bool)p_State);
					}
				}
				catch (ExceptionCore e)
				{
					_Logger.Error("error in close measurement file!", e);
					CDispatcher.Instance.SendErrorMessage(e.ExceptionID, e.Message).Synchronize();
                }
                catch (Exception e)
                {
					_Logger.Error("error in close measurement file!", e);
                    CDispatcher.Instance.SendMessageAsync(new CPopupError(this, "Unknown Error", 1U, e.Message)).Synchronize();
				}
			}
		}

        public void ConfirmBeforeExit(WaitOrTimerCallback p_ShutdownCallback)
        {
            object state = p_ShutdownCallback;
            // Queues the confirmation so the popup runs on the work-item queue, with the callback
            // passed as state.
            _WorkItemQueue.QueueWorkItem("ConfirmBeforeShutdown", ConfirmBeforeExit, state);
        }

        public void ConfirmBeforeExit(object p_State)
		{
            WaitOrTimerCallback callback = (WaitOrTimerCallback)p_State;
			bool confirm;

            // With unsaved changes the user confirms closing without saving; otherwise a quit or,
            // on one named platform, a power-off confirmation is shown.
            if (GetEnableSave())
			{
				CMessageResultConfirm syncMsgResult = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_CloseWithoutSaving);
				confirm = (syncMsgResult.Result == EResultConfirm.eYes);
			}
			else
			{
				confirm = UserConfirmExit(CConfiguration.Instance.Platform.Name == "Archos5");
			}

			//inform the caller about the users desision, which may use it as callback
			callback(!confirm, false);
		}


        #region lock

        private bool IsLockedByOperation()
		{
			IAppController appController = GetCurrentMeasurementApplicationController();
			// Locked means the measurement application is locked by an operation or any stationing
			// controller is running.
			bool measurementRunning = (appController != null) && (appController.IsLocked == EApplicationLock.LockedByOperation);

            return measurementRunning || GetIsStationingRunning();
		}

        private void UnlockApplication(object p_State)
        {
			bool forceClose = (bool)p_State;
			// Queue adapter that discards the cancel result.
			UnlockApplication(forceClose);
		}

        /// <summary>
        /// try to unlock the current application
        /// </summary>
        private bool UnlockApplication(bool p_Force)
		{
			// Returns true while something still blocks. Running stationing is cleared only if
			// CancelStationing returns true, after which the tool state is refreshed.
			IAppController appController = GetCurrentMeasurementApplicationController();
            bool cancel = GetIsStationingRunning();
            if (cancel && CancelStationing())
            {
                //the stationing has been stopped
                cancel = false;
                appController.UpdateToolState();
            }

			if (!cancel)
			{
				// A locked application is then asked to unlock with p_Force; a refusal keeps
				// cancel true. The controller must exist here.
				cancel = (EApplicationLock.Unlocked != appController.IsLocked);
				if (cancel)
		        {
		            cancel = !appController.Unlock(p_Force);
				}
			}
			UpdateExitButton();
			
			return cancel;
		}

		/// <summary>
		/// ask the user whether an abortable controller should be canceled
		/// </summary>
		private bool CancelStationing()
		{
			bool cannotCancel = false;
			uint popupId = 0;

            // To have a deterministic behaviour: Stat-Check first, then reloc, then secure in case of multiple flagged controllers exists.
            ISpecialController controller = _SpecialControllerManager.GetController("STATIONCHECK");
            if ((controller != null) && controller.IsAbortable)
			{
				popupId = CPopupId.Confirm_CancelStationCheck;
			}
            else
            {
                controller = _SpecialControllerManager.GetController("STATIONRELOCATION");
                if ((controller != null) && controller.IsAbortable)
                {
                    popupId = CPopupId.Confirm_CancelStationRelocate;
                }
                else
                {
                    controller = _SpecialControllerManager.GetController("SECURESTATION");
                    if ((controller != null) && controller.IsAbortable)
                    {
                        popupId = CPopupId.Confirm_CancelStationSecure;
                    }
                }
            }

			
            //no controller to abort
            if (0 != popupId)
            {
    			cannotCancel = false;

    			CMessageResultConfirm syncMsgResult = CPopupHelper.ConfirmSync(this, popupId);
                if (syncMsgResult.Result == EResultConfirm.eYes)
				{
                    controller.Abort();
					cannotCancel = true;
				}
			}
			
            return cannotCancel;
		}

		private bool PopupProjectSelector(out string p_ProjectFolderName)
		{
			// retrieve all folders of the filesystem
			CPopupMessageSaveInProject message = new CPopupMessageSaveInProject(this, "popups.project_folder");
			// The project-folder popup returns the chosen folder name, or an invalid result that
			// yields an empty name and false.
			SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(message);
			syncResult.Synchronize();

			CMessageResultProject result = (CMessageResultProject)syncResult.Result;
			if (!result.IsValid)
			{
				// nothing selected
				p_ProjectFolderName = string.Empty;
				return false;
			}

            // handle the result of the selected dialog and return it to the caller
            p_ProjectFolderName = result.ProjectFolderName;

			return true;
        }
	        
        #endregion

        #region measurementfile

		private void OpenNewTempFile(CMeasurementFile p_MeasurementFile, bool p_KeepApplication, string p_MeasurementApplicationId, bool p_NotifyFileChanged)
		{
			ShowProgress();
			try
            {
                // Every special controller is aborted before the temporary project is cleared, so
                // none keeps working on the old file.
                _SpecialControllerManager.AbortAll();

				_TemporaryProject.ClearAllMeasurementFiles(_Progress);
                // The given file, or none, becomes the new temporary file for the given
                // application.
                _TemporaryProject.UpdateTemporaryFile(p_MeasurementFile, p_MeasurementApplicationId, _Progress);

				if (p_NotifyFileChanged)
                {
					// Without notification no change message is sent and the current application
					// is not switched.
					NotifyMeasurementFileChanged(p_KeepApplication);
				}
			}
            finally
            {
                HideProgress();
			}
		}

		private void OpenNewTempFile(object p_State)
		{
			//multiple parameters because of callback usage
			object[] parameters = (object[])p_State;
			// The array order is file, keep-application flag, application ID.
			CMeasurementFile measurementFile = (CMeasurementFile)parameters[0];
			bool keepApplication = (bool)parameters[1];
			string measurementAppId = (string)parameters[2];

			// unlock measurement file
			bool cancel = UnlockApplication(false);
			if (!cancel)
			{
				// A busy popup is shown on top of the progress popup used inside the four-argument
				// overload.
				ShowBusy();
				OpenNewTempFile(measurementFile, keepApplication, measurementAppId, true);
				HideBusy();
			}
		}

		private void SetCurrentMeasurementFile(CMeasurementFile p_MeasurementFile, bool p_KeepCurrentApplication)
        {
			// Works on the temporary project's current file; measurement counters are reset from
			// the last stored SP number.
			CMeasurementCounterHelper.SetAllMeasurementCounters(MeasurementFile,
				CConfiguration.Instance.SystemSettings.LastSPNumber);

			// The target is the current application when it is kept, otherwise the application
			// stored in the file.
			string applicationForFile = (p_KeepCurrentApplication) ? _CurrentApplication.ApplicationID : MeasurementFile.ApplicationId;

			IApplication application;
			foreach (IAppController controller in _ApplicationControllers.Values)
            {
				// Only controllers whose ID is in _Applications are touched; the viewfinder always
				// gets the file, the target gets it only if it may open it, and all others are
				// detached.
				if (_Applications.TryGetValue(controller.ApplicationID, out application))
                {
					// special controller viewfinder must be handled before statuschecker
					if ((controller.ApplicationID == "VIEWFINDER") ||
                        ((controller.ApplicationID == applicationForFile) && application.IsMeasurementFileOpenAllowed(MeasurementFile)))
                    {
                        _Logger.Debug("Setting mesurement file in " + controller.ApplicationID);
                        controller.MeasurementFile = MeasurementFile;
					}
                    else
                    {
						controller.MeasurementFile = null;
					}
				}
			}

			// reset hidden point controller
            GetViewfinderController().ResetHiddenPointConroller();

			// update exit Button 
			UpdateExitButton();
		}

        #endregion

        internal void InvokeCalculator(object p_State)
        {
            try
            {
                // A state that is not a CObservedResult leaves the value 0 and the calculator
                // opens with 0.
                CObservedResult result = p_State as CObservedResult;
                double localizedValue = 0.0;
                if (null != result)
                {
                    //avoid exceptions while localization
                    if ((Double.IsNaN(result.Value)) || (Double.IsInfinity(result.Value)))
                    {
                        localizedValue = Double.NaN;
                    }
                    else
                    {
                        // Finite values are converted to the localized calculator unit before
                        // display.
                        localizedValue = CLocalization.Instance.GetLocalizedCalculatorValue(result.Result.Value, result.Result.ValueType);
                    }
                }
                
                if (!Double.IsNaN(localizedValue))
                {
                    CPopupCalculator message = new CPopupCalculator(this, "popups.calculator", localizedValue);
                    CDispatcher.Instance.SendMessageAsync(message).Synchronize();
                }
            }
			catch (ExceptionError e)
            {
                SyncObject<CMessageResult> syncMsgResult = CDispatcher.Instance.SendErrorMessage(e.ExceptionID);
                syncMsgResult.Synchronize();
			}
            catch (Exception e)
            {
				CDispatcher.Instance.SendMessageAsync(new CPopupError(this, "Unknown Error", 1U, e.Message)).Synchronize();
            }
        }

        internal void ConnectToPC(object p_State)
        {
			// hard-coded only for Archos5, MSP-CE has other connection dialog
			if (CConfiguration.Instance.Platform.Name == "Archos5")
			{
				//to write date from usb-host-pc to fileserver close file server
				bool success = false;
                // Statistics are saved and the shared folder is exported before the PC takes it
                // over.
                CConfiguration.Instance.Statistics.Save();
				CConfiguration.Instance.Platform.ExportSharedFolder();

				// The advice and confirmation repeat until the user confirms with yes.
				while (!success)
				{
					// shows a popup to signal that user should close windowsmobile file server,
					// will never returned until clicked or timeouted
					CPopupAdvice message = new CPopupAdvice(this, string.Empty, CPopupId.Advice_PcConnectionActive);
					SyncObject syncObj = CDispatcher.Instance.SendMessageAsync(message);
					syncObj.Synchronize();

					// ASK THE USER if the file server shall be stopped
					success = CPopupHelper.AskUserConfirm(this) == EResultConfirm.eYes;
				}

				// after finish mount usb-share, then check for new licenes and update software (only after connect to pc!)
				CConfiguration.Instance.Platform.MountSharedFolder();
				CConfiguration.Instance.Platform.EnableUsbHostNet();
				CheckNewLicenses(false, true);
				UpdateSoftware(false, false);
			}
		}

		internal void UpdateSoftware(bool p_IncludeMassStorage, bool p_PopupWhenNotFound)
		{
			// A new update controller is created for each check.
			CUpdateController controller = new CUpdateController(this);
			controller.CheckUpdates(p_IncludeMassStorage, p_PopupWhenNotFound);
		}

		internal void SetFirstPointCoordinates()
		{
			// Queued so the chain of confirmation and input popups runs on the work-item queue.
			_WorkItemQueue.QueueWorkItem("Set first point coordinates", SetFirstPointCoordinates, null);
		}

		private void SetFirstPointCoordinates(object p_State)
		{
		    CModelPoint firstPoint = CModelPoint.FirstPoint;
            // The user first confirms the current coordinates; each cancel along the way returns
            // and leaves the first point unchanged.
            if (!AskUserConfirmFirstPoint(CPopupId.Confirm_StartChangeFirstPointCoordinate, 
                firstPoint.East, firstPoint.North, firstPoint.H))
            {
                return;
            }

		    // Each coordinate is asked with the current value as default; NaN means the dialog was
		    // cancelled.
		    double newFirstPointEast = AskUserCoordinate(CPopupId.Data_FirstPointEast, firstPoint.East);
		    if (double.IsNaN(newFirstPointEast))
		    {
		        return;
		    }
            double newFirstPointNorth = AskUserCoordinate(CPopupId.Data_FirstPointNorth, firstPoint.North);
            if (double.IsNaN(newFirstPointNorth))
            {
                return;
            }
            double newFirstPointHeight = AskUserCoordinate(CPopupId.Data_FirstPointHeight, firstPoint.H);
            if (double.IsNaN(newFirstPointHeight))
            {
                return;
            }

		    if (!AskUserConfirmFirstPoint(CPopupId.Confirm_SaveFirstPointCoordinate,
                newFirstPointEast, newFirstPointNorth, newFirstPointHeight))
            {
                return;
            }

            // Only after the final confirmation are the model point and the user settings updated.
            CModelPoint.SetFirstPoint(newFirstPointEast, newFirstPointNorth, newFirstPointHeight);
		    SaveFirstPointConfiguration(newFirstPointEast, newFirstPointNorth, newFirstPointHeight);
		}

        private void SaveFirstPointConfiguration(double p_East, double p_North, double p_Height)
        {
            // The three values are written into the user settings and saved together.
            CConfiguration.Instance.UserSettings.FirstPointEast = p_East;
            CConfiguration.Instance.UserSettings.FirstPointNorth = p_North;
            CConfiguration.Instance.UserSettings.FirstPointHeight = p_Height;
            CConfiguration.Instance.UserSettings.Save();
        }

        private bool AskUserConfirmFirstPoint(uint p_PopupId, double p_East, double p_North, double p_Height)
        {
            // The coordinates are formatted as distances in the current units for the popup text.
            string[] contentParams = new string[]
                {
                    CLocalization.Instance.Units.GetFormattedValue(p_East, EResultValueType.eDistance),
                    CLocalization.Instance.Units.GetFormattedValue(p_North, EResultValueType.eDistance),
                    CLocalization.Instance.Units.GetFormattedValue(p_Height, EResultValueType.eDistance)
                };

           CPopupConfirm message = new CPopupConfirm(this, string.Empty, p_PopupId, contentParams);
                SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(message);
                syncResult.Synchronize();

            CMessageResultConfirm results = (CMessageResultConfirm)syncResult.Result;
            return results.Result == EResultConfirm.eYes;
        }

        private double AskUserCoordinate(uint p_PopupId, double p_DefaultValue)
        {
            // The validator is built with one range pair and used for both the initial text and
            // reading the entry back.
            List<CPair<double, double>> rangeList = new List<CPair<double, double>>
                {
                    new CPair<double, double>(1000d, 0d)
                };
            CRangedDistanceValidator validator = new CRangedDistanceValidator(rangeList);
            string initString = validator.GetInitString(p_DefaultValue, EResultValueType.eDistance,
                CDistanceValidator.EValidatorUsage.Calculator);

            string[] replacements = new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, false) };
            CPopupData messageData = new CPopupData(this, p_PopupId, replacements, initString, validator);
            SyncObject<CMessageResult> syncMessageResult = CDispatcher.Instance.SendMessageAsync(messageData);
            syncMessageResult.Synchronize();
            CMessageResultData result = (CMessageResultData)syncMessageResult.Result;

            // Returns NaN on cancel; otherwise the entry converted back from the localized
            // distance.
            double userCoordinate = double.NaN;

            if (result.IsValid)
            {
                userCoordinate = validator.GetDelocalizedDistance(result.UserInput);
            }

            return userCoordinate;
        }

        internal void ResetUserSettings()
        {
            // Queued so the confirmation popup runs on the work-item queue.
            _WorkItemQueue.QueueWorkItem("Reset user settings", ResetUserSettings, null);
        }

        private void ResetUserSettings(object p_State)
        {
            if(CPopupHelper.AskUserConfirm(this) == EResultConfirm.eYes)
            {
                // After restoring the defaults the first point is re-read from them and the
                // platform settings are deployed.
                CConfiguration.Instance.UserSettings.ToFactoryDefault();
                CConfiguration.Instance.UserSettings.Save();
                InitFirstModelPoint();
                CConfiguration.Instance.Platform.DeployPlatformSettings();
            }
        }

		internal void FormatUsbShare()
		{
			// Queued so the confirmation, busy popup and result run on the work-item queue.
			_WorkItemQueue.QueueWorkItem("Format usb share", FormatUsbShare, null);
		}

		private void FormatUsbShare(object p_State)
		{
			if (CPopupHelper.AskUserConfirm(this) == EResultConfirm.eYes)
			{
				Exception error = null;
				ShowBusy();
				
                try
				{
					CConfiguration.Instance.Platform.ResetSharedFolder();
				}
				catch (Exception e)
				{
					// The exception is kept so the busy popup is hidden before any result is
					// shown.
					error = e;
				}
				finally
				{
					HideBusy();
					if (null == error)
					{
						CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
					}
					else
					{
						// ExceptionError failures are shown with their internal info; any other
						// exception is only logged.
						ExceptionError e = error as ExceptionError;
						if (null != e)
						{
							CDispatcher.Instance.SendErrorMessage(e.ExceptionID, e.GetInternalInfo());
						}
						else
						{
							_Logger.Error("Unexpected exception", error);
						}
					}
				}
			}
		}

		internal void CheckNewLicenses(bool p_IncludeMassStorage, bool p_SuppressPopup)
		{
			// get the file location
			EFileLocation location = GetLicenseFileLocation(p_IncludeMassStorage);
			// The location decides the root folder, and GetLicensePath combines it with the
			// configured licence path.
			string path = GetLicensePath(location);

			// add all licenses, count the number of bad/invalid files
			int invalidfiles = 0;
			bool addedLicenses = false;

			if (location == EFileLocation.MemoryStick)
			{
				// From the memory stick licences are read only if it can be mounted, and it is
				// unmounted afterwards.
				if (CMassStorageHelper.TryMountMassStorage(CConfiguration.Instance.Platform))
				{
					ShowBusy();
					addedLicenses = CLicenseManager.Instance.LoadLicenses(path, out invalidfiles, _Logger);
					HideBusy();
					CMassStorageHelper.UnmountMemoryStick(CConfiguration.Instance.Platform);
				}
			}
			else
			{
				ShowBusy();
				addedLicenses = CLicenseManager.Instance.LoadLicenses(path, out invalidfiles, _Logger);
				HideBusy();
			}

			// show the popup...if required
			if (!p_SuppressPopup)
			{
                // The first flag is true when LoadLicenses counted no invalid files, the second
                // when nothing was added; ShowCheckLicenseResult tests them in that order.
                ShowCheckLicenseResult(invalidfiles == 0, !addedLicenses);
			}
		}

        private void ShowCheckLicenseResult(bool p_NoFileFound, bool p_NoLicenseAdded)
        {
            if (p_NoFileFound)
            {
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoLicenseFileFound);
            }
            else if (p_NoLicenseAdded)
            {
                CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_NoNewLicensesFound);
            }
            else
            {
                // Success is shown as a flash queued on the work-item queue, unlike the two
                // advices, which are shown synchronously.
                CPopupHelper.ShowFlashAsync(_WorkItemQueue, this, CPopupId.Flash_Success);
            }
        }

	    private EFileLocation GetLicenseFileLocation(bool p_IncludeMassStorage)
	    {
	        // Local storage is the default; on one named platform the memory stick is used when
	        // requested and available, otherwise the shared folder.
	        EFileLocation result = EFileLocation.Local;
	        if (CConfiguration.Instance.Platform.Name == "Archos5")
	        {
                if (p_IncludeMassStorage && CMassStorageHelper.CheckMassStorageAvailability(CConfiguration.Instance.Platform))
	            {
	                result = EFileLocation.MemoryStick;
	            }
                else
                {
                    result = EFileLocation.SharedFolder;
                }
            }
            return result;
	    }

		private string GetLicensePath(EFileLocation p_Location)
		{
			// license path is relative to the archos primary storage path
			string path = CConfiguration.Instance.UserSettings.LicensePath;

            // shared folder for import/export of data
			string root = CConfiguration.Instance.Platform.GetImportExportPath(p_Location);

			// if a relative path is configured then combined root folder and path
			if (!Path.IsPathRooted(path))
			{
				// A relative licence path is placed under the import/export root, e.g. "licenses"
				// becomes root\licenses; a rooted path is used as is.
				path = Path.Combine(root, path);
			}
			return path;
		}

        /// <summary>
        /// process event for updating the exit button depending on controller state
        /// </summary>
        private void UpdateExitButton()
        {
            // Raised with a null EventArgs so registered controllers recompute their exit buttons.
            if (null != ButtonExitChange)
            {
                ButtonExitChange(this, null);
            }
        }

        public bool IsCurrentApplication(string p_ApplicationId)
        {
            // Compares against the measurement application, not the application currently shown.
            return _CurrentMeasurementApplication.ApplicationID == p_ApplicationId;
        }

		private void LoadApplications()
		{
			// The dictionary is created once; later calls only add newly licensed IDs.
			if (_Applications == null)
            {
				_Applications = new Dictionary<string, IApplication>();
			}

            IApplication application;
            foreach (string applicationId in CLicenseManager.Instance.GetLicensedApplications())
			{
				if (!_Applications.TryGetValue(applicationId, out application))
				{
					try
					{
						// A licensed ID without application info is logged and skipped, and is
						// tried again on the next call.
						CApplicationInfo appInfo = CConfiguration.Instance.GetApplicationInfo(applicationId);
						application = (IApplication)appInfo.CreateApplication();
						_Applications.Add(applicationId, application);
					}
					catch (Exception e)
					{
                        _Logger.Warn(string.Format("failed to get application info for {0}", applicationId), e);
					}
				}
			}
		}

		/// <summary>
		/// access to current application controller instance
		/// </summary>
		public IAppController GetCurrentApplicationController()
		{
			IAppController controller;
            // Null when no controller has been registered for the current application.
            if (_ApplicationControllers.TryGetValue(_CurrentApplication.ApplicationID, out controller))
			{
				return controller;
			}
            return null;
		}

        public IMeasurementAppController GetCurrentMeasurementApplicationController()
        {
            IAppController controller;
            // Null when the measurement application has no registered controller; otherwise the
            // controller is cast to the measurement interface.
            if (_ApplicationControllers.TryGetValue(_CurrentMeasurementApplication.ApplicationID, out controller))
            {
                return (IMeasurementAppController)controller;
            }
            return null;
        }

        public CViewfinderController GetViewfinderController()
        {
            IAppController controller;
            // Null until a viewfinder controller has been registered.
            if (_ApplicationControllers.TryGetValue("VIEWFINDER", out controller))
            {
                return (CViewfinderController)controller;
            }
            return null;
        }


		public void ConnectSensor(object p_NetworkAccess)
        {
            // at method does not have a time limit its called assynchronously
            // the progress is shown by the controller 
            // all exceptions are handled here and will not reach the workitem queue level
			ENetworkAccess networkAccess = (ENetworkAccess)p_NetworkAccess;
            
            // The flag is reset before the busy popup is shown, so a cancel from an earlier
            // attempt does not stop this one.
            _ConnectCancelled = false;
            ShowBusy("progress.connecting", OnConnectCancelled);

            EConnectionResult result = EConnectionResult.NotConnected;
            // At most _MaxConnectionTryCount attempts, stopping early on success or cancel; e.g.
            // two TcpFailed results followed by Connected use all three tries.
            for (int tryCount = 0; (result != EConnectionResult.Connected) && (tryCount < _MaxConnectionTryCount) && ! IsConnectCancelled(); tryCount++)  
            {
                result = TryConnect(networkAccess);
            }

            HideBusy();

            if (result == EConnectionResult.Connected)
            {
                //statistics
                CConfiguration.Instance.UserSettings.Wlan = (networkAccess == ENetworkAccess.Usb) ? EWlan.No : EWlan.Yes;
                CConfiguration.Instance.Statistics.SetSensorData(this.Sensor.SensorData.EquipmentNumber.ToString(CultureInfo.InvariantCulture),
                                                                 this.Sensor.SensorData.SerialNumber.ToString(CultureInfo.InvariantCulture));
            }
            else if (! IsConnectCancelled()) 
            {
                if (result == EConnectionResult.TcpFailed)
                {
                    if (networkAccess == ENetworkAccess.Usb)
                    {
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_UsbConnectionFailed).Synchronize();
                    }
                    else if (networkAccess == ENetworkAccess.Wlan)
                    {
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_WlanConnectionFailed).Synchronize();
                    }
                    else
                    {
                        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ConnectFailed).Synchronize();
                    }
                }
                else if (result == EConnectionResult.SensorNotReady)
                {
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SensorNotReadyForConnection).Synchronize();
                }
            }
        }

        private bool IsConnectCancelled()
        {
            bool cancelled;
            // Read under the same lock that OnConnectCancelled takes when setting the flag.
            lock (this) { cancelled = _ConnectCancelled; }
            return cancelled;
        }

        private void OnConnectCancelled(object p_Sender, EventArgs p_EventArgs)
        {
            // The attempt in progress runs to its end; the loop checks the flag before the next
            // one.
            lock (this)
            {
                _Busy.NotifyOperationCancelled();
                _ConnectCancelled = true;
            }
        }

        private EConnectionResult TryConnect(ENetworkAccess p_NetworkAccess)
		{
            EConnectionResult result = EConnectionResult.NotConnected;
            
            try
    		{
                // The first connection creates the sensor: the point finder first, then the
                // assignment that hooks events and reaches the controllers, then the created
                // message, then initialisation and start-up.
                if (AccessibleSensor == null)
				{
		            CSensorInterface sensor = new CSensorInterface("CyleNor.Sensor.SystemInterface");
					CreatePointFinder(sensor);
				    AccessibleSensor = sensor;

					// set the sensorslider if given and the subsystem has to be set its starting
					CDispatcherMessage syncObject = new CMessageSensorCreated(sensor);
					CDispatcher.Instance.SendMessageAsync(syncObject).Synchronize();

					sensor.InitInstance();
					sensor.Startup().Synchronize();
				}
                
                // A sensor not in Disconnected is disconnected first, so the connect below starts
                // from Disconnected.
                if (AccessibleSensor.SensorData.State != ESensorState.Disconnected)
				{
                    SyncObject task = Sensor.Disconnect();
                    task.Synchronize();
				}

                // only connect if its readly, the incoming networktype must be set in the model
                if (AccessibleSensor.SensorData.State == ESensorState.Disconnected)
				{
				    SyncObject task = Sensor.Connect(p_NetworkAccess);
                    task.Synchronize();
                    // Connected is reported once the connect call completes without an exception.
                    result = EConnectionResult.Connected;
				}
			}
            catch (ExceptionCore e)
			{
                // One exception ID maps to TcpFailed and a listed set to SensorNotReady; any other
                // core exception leaves NotConnected, and other exception types are not caught
                // here.
                if (e.ExceptionID == 10402U)
                {
                    result = EConnectionResult.TcpFailed;
                }		
                else if ((e.ExceptionID == 10412U)
                    || (e.ExceptionID == 10424U)
                    || (e.ExceptionID == 10426U)
                    || (e.ExceptionID == 10427U)
                    || (e.ExceptionID == 10432U)
                    || (e.ExceptionID == 10428U)
                    || (e.ExceptionID == 10429U)
                    || (e.ExceptionID == 10430U)
                    || (e.ExceptionID == 10405U)
                    || (e.ExceptionID == 10445U)
                    || (e.ExceptionID == 10446U)
                    || (e.ExceptionID == 10448U))
                {
                    result = EConnectionResult.SensorNotReady;
                }		
			}

            return result;
		}

		public void DisconnectSensor(object p_Sender)
		{
			// Only a sensor that exists and is not Disconnected is disconnected.
			if (this.Sensor != null && this.Sensor.SensorData.State != ESensorState.Disconnected)
            {
				try
				{
					ShowBusy();

                    // The viewfinder is closed, or calibration left, before the sensor goes away.
                    if (_CurrentApplication.ApplicationID == "VIEWFINDER")
                    {
                        CloseViewfinder();
                    }
                    else if (_CurrentApplication.ApplicationID == "USERCALIBRATION")
                    {
                        ReturnToMeasurementApplication();
                    }

				    SyncObject task = Sensor.Disconnect();
				    task.Synchronize();
				}
                catch (ExceptionCore e)
                {
					// Core exceptions are shown as error popups; the busy popup is hidden in every
					// case.
					CDispatcherMessage message = new CPopupError(this, "error", e.ExceptionID, e.Message);
					CDispatcher.Instance.SendMessageAsync(message).Synchronize();
				}
				finally
                {
					HideBusy();
				}
			}
		}

        /// <summary>
        /// main controller callback for work- item queue
        /// shutdown of sensor subsystem on exit of skywalker 
        /// before continue with cleanup of application controller
        /// </summary>
        private void ShutdownSensorSubsystem(object p_WaitOrTimerCallback)
        {
            // A failed disconnect is only logged, so cleanup continues.
            try
            {
                // disconnect the sensor
                SyncObject task = _Sensor.Disconnect();
                task.Synchronize();
            }
            catch (Exception e)
            {
                _Logger.Error("disconnect on shutdown of sensor failed!", e);
            }
            finally
            {
                //cleanup sensor
                try
                {
                    // The point finder goes first, since it was created on top of the sensor;
                    // _Sensor is nulled only when all three steps succeed.
                    DeletePointFinder();
                    _Sensor.Shutdown().Synchronize();
                    _Sensor.ExitInstance();
                    _Sensor = null;
                }
                catch (Exception e)
                {
                    _Logger.Error("shutdown of sensor failed!", e);
                }

                // back to the callback from last main 
                // give any other subsystem the change to shutdown cleanly,
                // and call OnShutdownComplete if ready 
                if (p_WaitOrTimerCallback != null)
                {
                    ((WaitOrTimerCallback)p_WaitOrTimerCallback)(null, false);
                }
            }
        }

		/// <summary>
		/// sets the wlan channel
		/// </summary>
        internal void SelectWlanChannel(int p_Channel)
		{
			// Uses its own busy popup, separate from _Busy, and completes it only if it is still
			// open after the set command returns.
			CObservedProgress progressObj = new CObservedProgress(EProgressType.Busy);
			CPopupProgress progressPopup = new CPopupProgress(this, string.Empty, string.Empty, progressObj);
			SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(progressPopup);
			CCommonSensorCommands.SetValue<int>(_Logger, _Sensor, EDataIdentifier.WlanChn, p_Channel, true);

			if ( ! syncResult.IsSignalled )
			{
				progressObj.NotifyCompleted();
				syncResult.Synchronize();
			}
		}

        internal int GetWlanChannel()
        {
            // The configured WLAN channel is the fallback when the sensor cannot be read.
            int defaultChannel = CConfiguration.Instance.SystemSettings.WlanChannel;
            return CCommonSensorCommands.GetValue<int>(_Logger, _Sensor, EDataIdentifier.WlanChn, defaultChannel);
        }

        private void CreatePointFinder(CSensorInterface p_Sensor)
        {
            // Only the first sensor gets a point finder; later calls keep the existing one.
            if (null == _PointFinder)
            {
	            _PointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", p_Sensor);
				_PointFinder.InitInstance();
				_PointFinder.Startup().Synchronize();
            }
        }

        private void DeletePointFinder()
        {
            if (null != _PointFinder)
            {
                // The field is cleared only after a successful shutdown; on failure it is logged
                // and kept.
                try
                {
                    _PointFinder.Shutdown().Synchronize();
                    _PointFinder.ExitInstance();
                    _PointFinder = null;
                }
                catch (Exception e)
                {
                    _Logger.Error("Failed to shutdown point finder", e);
                }
            }
        }

        private bool IsValidDistResult(IResponse p_SensorResponse)
        {
            // A sensor error is handled and logged, recorded as an error measurement in the file
            // and counted by error code, and returns false.
            if (p_SensorResponse.IsError)
            {
                CCommonSensorCommands.HandleSensorError("Manual Dist", p_SensorResponse, _Logger);

				CMeasurementError errorMeasurement = new CMeasurementError(CPopupId.Error_SensorCommandFailed, (uint)p_SensorResponse.ErrorCode);
				MeasurementFile.AddMeasurement(errorMeasurement);

                CConfiguration.Instance.Statistics.CounterDistAdd(p_SensorResponse.ErrorCode);
                return false;
            }

            // On success the result is a sensor point whose distance is counted in the statistics.
            CSensorPoint point = (CSensorPoint)p_SensorResponse.Result;
            
            //statistics
            CConfiguration.Instance.Statistics.CounterDistAdd(point.Dist);

			return true;
        }

        private bool ProcessInternalControllers(IResponse p_SensorResponse)
        {
            bool result = false;
            // Returns true whenever a special controller is waiting, even if it did not process
            // the measurement; a failed reference-height measurement asks for the reference height
            // again.
            ISpecialController controller = _SpecialControllerManager.GetControllerWaitingForMeasurement();
            if (null != controller)
            {
                bool success = controller.ProcessDistMeasurement(MeasurementFile, p_SensorResponse, _Sensor);
                if (!success)
                {
                   if (controller.Name == "REFERENCEHEIGHT")
                   {
                       StartReferenceHeight();
                   }
                }
                result = true;
            }

            return result;
        }

        private bool ProcessHiddenPointByInternalControllers(CHiddenPointBuilder p_HiddenPointBuilder)
        {
            bool result = false;
            ISpecialController controller = _SpecialControllerManager.GetControllerWaitingForMeasurement();
            if (null != controller)
            {
                // The builder is removed from the file before a special controller gets it.
                MeasurementFile.DestroyBuilder(p_HiddenPointBuilder);

                bool success = controller.ProcessHiddenPointBuilder(MeasurementFile, p_HiddenPointBuilder, _Sensor);
                if (!success)
                {
                    if (controller.Name == "REFERENCEHEIGHT")
                    {
                        StartReferenceHeight();
                    }
                }
                result = true;
            }

            return result;
        }


		internal void PerformMeasureDist(object p_State)
		{
			// Without the distance licence only an advice is shown and no measurement is taken.
			if (!CLicenseManager.Instance.IsLicensedDist)
			{
				CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_WindowsLicenseRequired);
                return;
			}
			
            //show busy popup during measurement
            ShowBusy();

			try
            {
				// A polar measurement is requested and waited for while the busy popup is shown.
				SyncObject<IResponse> syncResult = _Sensor.MeasurePolar();
				syncResult.Synchronize();
				IResponse response = syncResult.Result;

                //error handling cancels further Dist measurement in skywalker
                if (IsValidDistResult(response))
                {
					bool processed = false;

                    IAppController viewfinderController;
                    // Despite its name this variable holds the current application's controller,
                    // whichever application that is.
                    _ApplicationControllers.TryGetValue(_CurrentApplication.ApplicationID, out viewfinderController);

                    IAppController measurementController;
                    _ApplicationControllers.TryGetValue(_CurrentMeasurementApplication.ApplicationID, out measurementController);
                    // In the viewfinder the response goes to it first; a completed hidden-point
                    // builder is then handed on, provided a measurement controller exists.
                    if (("VIEWFINDER" == _CurrentApplication.ApplicationID) && (null != viewfinderController))
                    {
						processed = viewfinderController.ProcessDistResponse(response);
                        if (processed)
                        {
						    CHiddenPointBuilder completedHiddenPointBuilder = ((CViewfinderController)viewfinderController).CompletedHiddenPointBuilder;
                            if ((completedHiddenPointBuilder != null) && (measurementController != null))
                            {
                                //close viewfinder
                                if (!GetViewfinderController().UserLocked)
                                {
                                    CMessageCloseApplication closeMsg = new CMessageCloseApplication(this, "VIEWFINDER", true);
                                    CDispatcher.Instance.SendMessageAsync(closeMsg).Synchronize();
                                }

                                // Check if it is necessary to register Ruler on EDM measurement
						        CHiddenPointBuilder rulerRefererHPBuilder = null;
						        // A vertical-ruler offset also produces a second builder from the
						        // ruler offset, added to the file after the main one is processed.
						        if (completedHiddenPointBuilder.MeasurementKind == EMeasurementKind.OffsetVerticalRuler)
						        {
                                    rulerRefererHPBuilder = new CHiddenPointBuilder(completedHiddenPointBuilder.RulerOffset, true);
						        }

						        // Special controllers get the builder first; only if none is
						        // waiting does the measurement controller complete it.
						        bool success = ProcessHiddenPointByInternalControllers(completedHiddenPointBuilder);
						        if (!success)
						        {
									processed = ((IMeasurementAppController)measurementController).ProcessBuilderCompleted(completedHiddenPointBuilder);
						        }

						        if (null != rulerRefererHPBuilder)
						        {
							        MeasurementFile.AddMeasurement(rulerRefererHPBuilder, false, true);
						        }

								// update exit button
								viewfinderController.UpdateToolState();
                            }
                        }
                    }

                    // Anything not taken by the viewfinder goes to a waiting special controller;
                    // if one took it, the measurement controller refreshes results, otherwise it
                    // processes the response itself.
                    if (!processed)
                    {
                        processed = ProcessInternalControllers(response);
                        if (null != measurementController)
                        {
                            if (processed)
                            {
                                ((IMeasurementAppController)measurementController).SetResults();
                            }
                            else
                            {
                                measurementController.ProcessDistResponse(response);
                            }
                        }
                    }

					// The current application's tool state is refreshed after every valid
					// measurement.
					if (null != viewfinderController)
					{
						// update exit button
						viewfinderController.UpdateToolState();
					}
                }
			}
			catch (CGeoModelException e)
			{
				// Model exceptions show a workflow-conflict error; core exceptions show connection
				// lost if the sensor is now disconnected, otherwise their own error; others are
				// only logged.
				_Logger.Error("error measuring dist!", e);
				CDispatcher.Instance.SendErrorMessage(CPopupId.Error_WorkflowConflict).Synchronize();
			}
			catch (ExceptionCore e)
			{
				_Logger.Error("error measuring dist!", e);
                if (_Sensor.SensorData.State == ESensorState.Disconnected)
                {
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_SensorConnectionLost).Synchronize();
                }
                else
                {
				    CDispatcher.Instance.SendErrorMessage(e.ExceptionID, e.Message).Synchronize();
                }
			}
            catch (Exception e)
            {
                _Logger.Error("error measuring dist!", e);
            }
			finally
            {
                HideBusy();
			}
		}

        private void NotifyMeasurementFileChanged(bool p_KeepPrevApplication)
		{
			// Listeners get the change first; then, unless the previous application is kept, the
			// file's own application is shown and the previous one closed.
			CMessageMeasurementFileChanged message = new CMessageMeasurementFileChanged(this, p_KeepPrevApplication);
			CDispatcher.Instance.SendMessageAsync(message).Synchronize();
			
            if (!p_KeepPrevApplication)
            {
				SetCurrentApplication(_TemporaryProject.MeasurementFile.ApplicationId, true);
			}
		}

        #region delayedcommands

        public void ExecuteDelayedCommand()
        {
            // Runs on the queue with a null parameter, which reaches the controller waiting for a
            // delayed command.
            _WorkItemQueue.QueueWorkItem("InvokeDelayedCommand", ProcessDelayedCommand, null);
        }

        private void ProcessDelayedCommand(object p_Parameter)
        {
            // Does nothing when no special controller is waiting for a delayed command.
            ISpecialController activatedController = _SpecialControllerManager.GetControllerWaitingForDelayedCommand();
            if (null != activatedController)
            {
                activatedController.ProcessDelayedCommand(p_Parameter);
            }
        }
        #endregion

        public void CheckMemory()
        {
            // Total managed bytes divided by 1024 gives kB, and a warning is logged above 40 ×
            // 1024 = 40960 kB; e.g. 50,000,000 bytes gives 48828 kB and a warning.
            long memory = GC.GetTotalMemory(false) / _Kilo;
            if(memory > 40 * _Kilo)
            {
                _Logger.Warn("Allocated Memory in kB = " + memory.ToString(CultureInfo.InvariantCulture));
            }

            // statistics
            CConfiguration.Instance.Statistics.SetMaxMemoryUsage(memory);
        }

		/// <summary>
		/// handling errors / exceptions within the work item queue
		/// </summary>
        /// <param name="p_Name">work item name</param>
        /// <param name="p_Exception">error that has been raised</param>
		private void OnWorkItemError(string p_Name, Exception p_Exception)
        {
            // Every failure is logged with the work-item name; only core exceptions are also shown
            // to the user with their ID and internal info.
            _Logger.Error("error in main controller work item [" + p_Name + "]!", p_Exception);
		    ExceptionCore ex = p_Exception as ExceptionCore;
            if (null != ex)
            {
                SyncObject<CMessageResult> syncMsgResult = CDispatcher.Instance.SendErrorMessage(ex.ExceptionID, ex.GetInternalInfo());
                syncMsgResult.Synchronize();
			}
		}
	}
}
