/*
 * Coordinates six measuring tools. Pressing a tool runs its handler, which creates the matching
 * controller on first use, registers it with the special controller manager, makes it the single
 * attached controller and starts it; if the tool is already running, the handler resets it
 * instead. UpdateToolState then marks each tool whose controller has started as locked and
 * disables every other tool, so only the running tool stays enabled. The sensor and the special
 * controller manager arrive through setters, and the manager must be set before tools or the lock
 * properties are used. Close and ExitInstance abort the controllers, switch the laser off and shut
 * down the work item queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Application.Common;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.Toolkit
{
	/// <summary>
	/// Signature of ModelChanged; NotifyModelChanged passes the tool controller whose model
	/// changed.
	/// </summary>
	public delegate void ModelChangedHandler(CToolController p_Sender);

	enum EComfortLevellingControllerState {
		  Ready = 0
		, WaitingForReferencepoint
		, Rotating
		, SearchingTargetPointVert
		, Completing
	}

	enum EComfortPlumbingControllerState {
		  Ready = 0
		, WaitingForPointToPlumb
		, WaitingForExpectedPlumbingPoint
		, SearchingPlumbingPoint
		, Completing
	}

	enum EComfortTargetingControllerState {
		  Ready = 0
		, WaitingForBasepoint
		, SearchingTargetPointHor
		, WaitingForVertDelta
		, SearchingTargetPointVert
		, Completing
	}

	enum EHeightTrackingControllerState {
		  Ready = 0
		, WaitingForReferencePoint
		, Targeting
	}

	enum EMeterMarkControllerState {
		  Ready = 0
		, WaitingForReferencepoint
		, WaitingForStartpoint
		, SearchingTargetPoint
		, Completing
	}

	enum EParallelControllerState {
		  Ready = 0
		, WaitingForStartPoint
		, WaitingForEndPoint
		, WaitingForTargetPoint
		, WaitingForDesiredPoint
		, Completing
	}

	/// <summary>
	/// Values are cast to int and used as indexes into _Tools, so ComfortPlumbing is slot 0 and
	/// ComfortTargeting slot 1, matching the order in InitTools.
	/// </summary>
	enum EToolControllers {
		  ComfortPlumbing = 0
		, ComfortTargeting = 1
	}

	public class CToolkitController : IAppController, IViewController
	{
		#region Constants
		private const string _ToolImagePath = "./images/app/toolkit/tool";
		private const string _ResultImagePath = "./images/app/toolkit/result";
		#endregion

		#region Fields
		protected IWorkItemQueue _WorkItemQueue;
		
		private ISensor _Sensor;
		private CPointFinderInterface _PointFinder;

		/// <summary>
		/// Tool buttons in slot order: 0 comfort plumbing, 1 comfort targeting, 2 comfort
		/// levelling, 3 meter mark, 4 height tracking, 5 parallel; slots 6 to 9 hold null.
		/// </summary>
		protected CAppTool[] _Tools;

		/// <summary>
		/// Each tool controller is created on the first use of its tool and then kept, so
		/// restarting a tool reuses the same instance and registration.
		/// </summary>
		private CComfortPlumbingController _ComfortPlumbingController;
		private CComfortTargetingController _ComfortTargetingController;
		private CComfortLevellingController _ComfortLevellingController;
		private CMeterMarkController _MeterMarkController;
		private CHeightTrackingController _HeightTrackingController;
		private CParallelController _ParallelController;

		/// <summary>
		/// The tool controller chosen most recently; only it has its callback attached, and it
		/// supplies the viewfinder configuration and receives viewfinder-closed events. Null before
		/// the first tool is chosen and again after Close.
		/// </summary>
		private CToolController _LastController;

		protected ITransformation3DTo2D _Projection;
		protected CCommonSliderValues _CommonSliderValues;
		protected List<CObservedResult> _ObservedResults;
		/// <summary>
		/// Injected through its setter; IsLocked, IsSensorAccessible, IsDistEnabled and every
		/// Create method dereference it, so it must be set before any of them runs.
		/// </summary>
		protected CSpecialControllerManager _SpecialControllerManager;

		public event ModelChangedHandler ModelChanged;

		protected ILog _Logger;

		#endregion

		public string ApplicationID
		{
			get
			{
				return "TOOLKIT";
			}
		}


		public CToolController LastController
		{
			get
			{
				return _LastController;
			}
		}


		/// <summary>
		/// Sets the point finder interface.
		/// </summary>
		public CPointFinderInterface PointFinder
		{
			set
			{
				_PointFinder = value;
			}
		}
		

		public CToolkitController()
		{
			// The logger is fetched first because the work item queue takes it as an argument.
			_Logger = LogManager.GetLogger(EPackages.Application.ToString());

			_WorkItemQueue = new CWorkItemQueue(ApplicationID, new ErrorCallbackDelegate(OnWorkItemError), _Logger);
			
			// Result slots and tool buttons are built here; the sensor, point finder and manager
			// are supplied later through setters.
			InitResultList();
			InitTools();
		}

		#region IAppController Members
		public EViewfinderControlConfiguration ViewfinderControlConfiguration
		{
			get
			{
				// Until a tool has been chosen, the viewfinder uses the normal configuration.
				if (_LastController == null)
				{
					return EViewfinderControlConfiguration.Normal;
				}
				return _LastController.ViewfinderControlConfiguration;
			}
		}


		public EApplicationLock IsLocked
		{
			get
			{
				// The application counts as locked exactly while some registered special
				// controller is waiting for a measurement.
				if (_SpecialControllerManager.GetControllerWaitingForMeasurement() == null)
				{
					return EApplicationLock.Unlocked;
				}
				return EApplicationLock.LockedByOperation;
			}
		}
		

		public CMeasurementFile MeasurementFile
		{
			set
			{
			}
		}


		public ISensor Sensor
		{
			set
			{
				_Sensor = value;
			}
		}


		public bool IsSensorAccessible
		{
			get
			{
				// Sensor access and distance measurement are granted under the same condition that
				// locks the application: a controller waiting for a measurement.
				return _SpecialControllerManager.GetControllerWaitingForMeasurement() != null;
			}
		}


		public bool IsDistEnabled
		{
			get
			{
				return _SpecialControllerManager.GetControllerWaitingForMeasurement() != null;
			}
		}


		public bool CompensatorMessagesEnabled
		{
			get
			{
				return true;
			}
		}


		public List<CObservedResult> Results
		{
			get
			{
				return _ObservedResults;
			}
		}


		public CCommonSliderValues CommonSliderValues
		{
			set
			{
				_CommonSliderValues = value;
			}
		}
		
		
		public CSpecialControllerManager SpecialControllerManager
		{
			set
			{
				_SpecialControllerManager = value;
			}
		}
		#endregion

		#region IViewController Members
		public void Activate(bool p_MeasurementApplicationChanged)
		{
			// Tool states are refreshed on every activation; the start advice is queued only while
			// no tool has been chosen since construction or the last Close.
			UpdateToolState();

			if (_LastController == null)
			{
				_WorkItemQueue.QueueWorkItem("ShowStartAdvice", new WaitCallback(ShowStartAdvice), null);
			}
		}


		private void ShowStartAdvice(object p_State)
		{
			CDispatcher.Instance.SendMessageAsync(
				new CPopupAdvice(this, string.Empty, CPopupId.Advice_ToolKitDataUnsafed));
		}


		public void Deactivate()
		{
		}


		public void ViewfinderClosed(CSensorDirection p_SensorDirection)
		{
			if (_LastController != null)
			{
				_LastController.ViewfinderClosed(p_SensorDirection);
			}
		}
		#endregion

		public void Close()
		{
			// Abort skips controllers that were never created and those that report they cannot be
			// aborted.
			this.Abort(_ComfortPlumbingController);
			this.Abort(_ComfortTargetingController);
			this.Abort(_ComfortLevellingController);
			this.Abort(_MeterMarkController);
			this.Abort(_HeightTrackingController);
			this.Abort(_ParallelController);

			if (_LastController != null)
			{
				// Detaching before clearing leaves no callback attached, so the next
				// SetLastController attaches without detaching anything.
				_LastController.DetachCallback();
				_LastController = null;
			}

			// Runs last, after the controllers are stopped; like every sensor command here it is
			// skipped when no sensor is set or the sensor is disconnected.
			this.SensorLaserMode(ELaserMode.Off);
		}


		internal CPointFinderInterface GetPointFinder()
		{
			return _PointFinder;
		}


		internal void SensorPositionAbsolute(double p_Hz, double p_V)
		{
			// Without a sensor or with a disconnected one, the move request is dropped without
			// notice.
			if (_Sensor != null && _Sensor.SensorData.State != ESensorState.Disconnected)
			{
				CCommonSensorCommands.MoveAbsolute(_Logger, _Sensor, p_Hz, p_V, true);
			}
		}

		internal void SensorLaserMode(ELaserMode p_LaserMode)
		{
			if (_Sensor != null && _Sensor.SensorData.State != ESensorState.Disconnected)
			{
				CCommonSensorCommands.SetLaserMode(_Logger, _Sensor, p_LaserMode);
			}
		}

		public bool Unlock(bool p_Force)
		{
			return true;
		}


		private void Abort(ISpecialController p_SpecialController)
		{
			if (p_SpecialController != null && p_SpecialController.IsAbortable)
			{
				p_SpecialController.Abort();
			}
		}


		public void ExitInstance()
		{
			// Controllers are stopped before the queue shuts down; Close also clears the attached
			// controller.
			this.Close();

			_WorkItemQueue.Shutdown();
		}


		public CAppTool[] GetAppTools()
		{
			return _Tools;
		}


		public bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
		{
			return true;
		}


		public bool ProcessDistResponse(IResponse p_Response)
		{
			return true;
		}


		public void UpdateToolState()
		{
			// All Locked flags must be written before any Enabled flag, because each GetEnable
			// method reads the other tools' Locked flags and would otherwise see stale values.
			_Tools[0].Locked = GetLockedComfortPlumbing();
			_Tools[1].Locked = GetLockedComfortTargeting();
			_Tools[2].Locked = GetLockedComfortLevelling();
			_Tools[3].Locked = GetLockedMeterMark();
			_Tools[4].Locked = GetLockedHeightTracking();
      _Tools[5].Locked = GetLockedParallel();

			// Example: with the meter mark controller started, _Tools[3].Locked is true, so tools
			// 0, 1, 2, 4 and 5 become disabled while tool 3 stays enabled and its button can reach
			// the reset branch.
			_Tools[0].Enabled = GetEnableComfortPlumbing();
			_Tools[1].Enabled = GetEnableComfortTargeting();
			_Tools[2].Enabled = GetEnableComfortLevelling();
			_Tools[3].Enabled = GetEnableMeterMark();
			_Tools[4].Enabled = GetEnableHeightTracking();
      _Tools[5].Enabled = GetEnableParallel();
		}


		internal void NotifyModelChanged(CToolController p_Sender)
		{
			// The null check covers the case where no handler is subscribed.
			if (ModelChanged != null)
			{
				ModelChanged(p_Sender);
			}
		}


		internal void NotifySensorAccessibilityChanged()
		{
			CDispatcherMessage l_Message = new CMessageSensorAccessibiltyChanged(this);
			CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
		}


		private void CreateComfortPlumbingController()
		{
			// Creates and registers the controller only once, so it is never added to the manager
			// twice.
			if (_ComfortPlumbingController == null)
			{
				_ComfortPlumbingController = new CComfortPlumbingController(this, _Logger, _WorkItemQueue);
				_SpecialControllerManager.AddController(_ComfortPlumbingController);
			}
		}


		private void CreateComfortTargetingController()
		{
			if (_ComfortTargetingController == null)
			{
				_ComfortTargetingController = new CComfortTargetingController(this, _Logger, _WorkItemQueue);
				_SpecialControllerManager.AddController(_ComfortTargetingController);
			}
		}


		private void CreateComfortLevellingController()
		{
			if (_ComfortLevellingController == null)
			{
				_ComfortLevellingController = new CComfortLevellingController(this, _Logger, _WorkItemQueue);
				_SpecialControllerManager.AddController(_ComfortLevellingController);
			}
		}


		private void CreateMeterMarkController()
		{
			if (_MeterMarkController == null)
			{
				_MeterMarkController = new CMeterMarkController(this, _Logger, _WorkItemQueue);
				_SpecialControllerManager.AddController(_MeterMarkController);
			}
		}


		private void CreateHeightTrackingController()
		{
			if (_HeightTrackingController == null)
			{
				_HeightTrackingController = new CHeightTrackingController(this, _Logger, _WorkItemQueue);
				_SpecialControllerManager.AddController(_HeightTrackingController);
			}
		}


    private void CreateParallelController()
    {
      if (_ParallelController == null)
      {
        _ParallelController = new CParallelController(this, _Logger, _WorkItemQueue);
        _SpecialControllerManager.AddController(_ParallelController);
      }
    }
		

		/// <summary>
		/// A tool counts as locked while its controller exists and reports IsStarted; a controller
		/// that was never created leaves the tool unlocked.
		/// </summary>
		private bool GetLockedComfortPlumbing()
		{
			bool l_IsLocked = false;

			if (_ComfortPlumbingController != null)
			{
				l_IsLocked = _ComfortPlumbingController.IsStarted;
			}

			return l_IsLocked;
		}


		private bool GetLockedComfortTargeting()
		{
			bool l_IsLocked = false;

			if (_ComfortTargetingController != null)
			{
				l_IsLocked = _ComfortTargetingController.IsStarted;
			}

			return l_IsLocked;
		}


		private bool GetLockedComfortLevelling()
		{
			bool l_IsLocked = false;

			if (_ComfortLevellingController != null)
			{
				l_IsLocked = _ComfortLevellingController.IsStarted;
			}

			return l_IsLocked;
		}


		private bool GetLockedMeterMark()
		{
			bool l_IsLocked = false;

			if (_MeterMarkController != null)
			{
				l_IsLocked = _MeterMarkController.IsStarted;
			}

			return l_IsLocked;
		}


		private bool GetLockedHeightTracking()
		{
			bool l_IsLocked = false;

			if (_HeightTrackingController != null)
			{
				l_IsLocked = _HeightTrackingController.IsStarted;
			}

			return l_IsLocked;
		}

    private bool GetLockedParallel()
    {
      bool l_IsLocked = false;

      if (_ParallelController != null)
      {
        l_IsLocked = _ParallelController.IsStarted;
      }

      return l_IsLocked;
    }

		/// <summary>
		/// Enabled only when none of the other five tools is locked; the tool's own flag is left
		/// out so a running tool stays selectable.
		/// </summary>
		private bool GetEnableComfortPlumbing()
		{
			return !_Tools[1].Locked && !_Tools[2].Locked && !_Tools[3].Locked && !_Tools[4].Locked && !_Tools[5].Locked;
		}


		private bool GetEnableComfortTargeting()
		{
			return !_Tools[0].Locked && !_Tools[2].Locked && !_Tools[3].Locked && !_Tools[4].Locked && !_Tools[5].Locked;
		}


		private bool GetEnableComfortLevelling()
		{
			return !_Tools[0].Locked && !_Tools[1].Locked && !_Tools[3].Locked && !_Tools[4].Locked && !_Tools[5].Locked;
		}


		private bool GetEnableMeterMark()
		{
			return !_Tools[0].Locked && !_Tools[1].Locked && !_Tools[2].Locked && !_Tools[4].Locked && !_Tools[5].Locked;
		}


		private bool GetEnableHeightTracking()
		{
			return !_Tools[0].Locked && !_Tools[1].Locked && !_Tools[2].Locked && !_Tools[3].Locked && !_Tools[5].Locked;
		}

    private bool GetEnableParallel()
    {
      return !_Tools[0].Locked && !_Tools[1].Locked && !_Tools[2].Locked && !_Tools[3].Locked && !_Tools[4].Locked;
    }
		/// <summary>
		/// An unlocked tool is created if needed, attached and started. A locked tool is already
		/// running, so pressing it again resets it and sends the sensor-accessibility message.
		/// Locked is set only from an existing controller's IsStarted, so the controller is not
		/// null in the reset branch.
		/// </summary>
		private void ToolComfortPlumbing()
		{
			if (!_Tools[(int)EToolControllers.ComfortPlumbing].Locked)
			{
				CreateComfortPlumbingController();
				SetLastController(_ComfortPlumbingController);
				_ComfortPlumbingController.Start();
			}
			else
			{
				_ComfortPlumbingController.Reset();
				NotifySensorAccessibilityChanged();
			}

			// Refreshing afterwards immediately disables the other tools after a start, or
			// re-enables them once a reset has stopped the controller.
			UpdateToolState();
		}


		private void ToolComfortTargeting()
		{
			if (!_Tools[(int)EToolControllers.ComfortTargeting].Locked)
			{
				CreateComfortTargetingController();
				SetLastController(_ComfortTargetingController);
				_ComfortTargetingController.Start();
			}
			else
			{
				_ComfortTargetingController.Reset();
				NotifySensorAccessibilityChanged();
			}


			UpdateToolState();
		}


		/// <summary>
		/// Same flow as ToolComfortPlumbing for slot 2; this handler and the following ones index
		/// _Tools with literals instead of EToolControllers.
		/// </summary>
		private void ToolComfortLevelling()
		{
			if (!_Tools[2].Locked)
			{
				CreateComfortLevellingController();
				SetLastController(_ComfortLevellingController);
				_ComfortLevellingController.Start();
			}
			else
			{
				_ComfortLevellingController.Reset();
				NotifySensorAccessibilityChanged();
			}

			UpdateToolState();
		}


		private void ToolMeterMark()
		{
			if (!_Tools[3].Locked)
			{
				CreateMeterMarkController();
				SetLastController(_MeterMarkController);
				_MeterMarkController.Start();
			}
			else
			{
				_MeterMarkController.Reset();
				NotifySensorAccessibilityChanged();
			}

			UpdateToolState();
		}


		private void ToolHeightTracking()
		{
			if (!_Tools[4].Locked)
			{
				CreateHeightTrackingController();
				SetLastController(_HeightTrackingController);
				_HeightTrackingController.Start();
			}
			else
			{
				_HeightTrackingController.Reset();
				NotifySensorAccessibilityChanged();
			}

			UpdateToolState();
		}


    private void ToolParallel()
    {
      if (!_Tools[5].Locked)
      {
        CreateParallelController();
        SetLastController(_ParallelController);
        _ParallelController.Start();
      }
      else
      {
        _ParallelController.Reset();
        NotifySensorAccessibilityChanged();
      }

      UpdateToolState();
    }
		

		/// <summary>
		/// Switches the attached controller only when it changes. The new controller is reset, the
		/// laser is switched off and the old callback detached, and then the new callback is
		/// attached. Choosing the current controller again does nothing here, so the caller's Start
		/// follows without a reset.
		/// </summary>
		private void SetLastController(CToolController p_NewController)
		{
			if (_LastController != p_NewController) 
			{
				p_NewController.Reset();
				if (_LastController != null)
				{
					// The laser is switched off only when moving away from an earlier controller,
					// not on the very first selection.
					this.SensorLaserMode(ELaserMode.Off);

					_LastController.DetachCallback();
				}

				_LastController = p_NewController;
				_LastController.AttachCallback();
			}
		}


		/// <summary>
		/// Gives each observed result the first entry in p_Results with the same ResultID;
		/// List.Find yields null when nothing matches, so results missing from the list are
		/// cleared. Example: passing only HEIGHT and DISTHOR leaves DISTVERT, ORDINATE and ABSCISSA
		/// null. p_Results must not be null.
		/// </summary>
		internal void SetResults(List<CResult> p_Results)
		{
			foreach (CObservedResult l_Observed in _ObservedResults)
			{
				l_Observed.Result = p_Results.Find(delegate (CResult p_Result)
				{
					return p_Result.ResultID == l_Observed.ResultID;
				});
			}

			// The active-items message is sent only after every observed result has been updated.
			CMessageActiveItemsChanged l_Message = new CMessageActiveItemsChanged(this);
			CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
		}


		/// <summary>
		/// Handles errors that occur in queued <see cref="WaitCallback"/> work items. Log the [exception].
		/// </summary>
		/// <param name="p_Name">the name of the work item</param>
		/// <param name="p_Exception">the occured exception</param>
		protected virtual void OnWorkItemError(string p_Name, Exception p_Exception)
		{
			_Logger.Error("error in Toolkit controller work item [" + p_Name + "]!", p_Exception);
		}


		private void InitResultList()
		{
			// These five IDs are the keys SetResults matches against; all are distance values.
			_ObservedResults = new List<CObservedResult>()
			{
					  new CObservedResult("DISTHOR", CImageLoader.Load(_ResultImagePath, "disthor.png"), EResultValueType.eDistance)
					, new CObservedResult("DISTVERT", CImageLoader.Load(_ResultImagePath, "distvert.png"), EResultValueType.eDistance)
					, new CObservedResult("HEIGHT", CImageLoader.Load(_ResultImagePath, "height.png"), EResultValueType.eDistance)
					, new CObservedResult("ORDINATE", CImageLoader.Load(_ResultImagePath, "ordinate.png"), EResultValueType.eDistance)
					, new CObservedResult("ABSCISSA", CImageLoader.Load(_ResultImagePath, "abscissa.png"), EResultValueType.eDistance)
			};
		}


		private void InitTools()
		{
			// Slots 6 to 9 are written explicitly, so CAppTool.MaxTools must be at least 10 or
			// these assignments throw IndexOutOfRangeException.
			_Tools = new CAppTool[CAppTool.MaxTools];
			// Each tool pairs its normal image and its locked image with the handler that runs
			// when it is pressed.
			_Tools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit0.png"), new ToolFunction(this.ToolComfortPlumbing), CImageLoader.Load(_ToolImagePath, "toolkit0_lock.png"));
			_Tools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit1.png"), new ToolFunction(this.ToolComfortTargeting), CImageLoader.Load(_ToolImagePath, "toolkit1_lock.png"));
			_Tools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit2.png"), new ToolFunction(this.ToolComfortLevelling), CImageLoader.Load(_ToolImagePath, "toolkit2_lock.png"));
			_Tools[3] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit3.png"), new ToolFunction(this.ToolMeterMark), CImageLoader.Load(_ToolImagePath, "toolkit3_lock.png"));
			_Tools[4] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit4.png"), new ToolFunction(this.ToolHeightTracking), CImageLoader.Load(_ToolImagePath, "toolkit4_lock.png"));
			_Tools[5] = new CAppTool(CImageLoader.Load(_ToolImagePath, "toolkit5.png"), new ToolFunction(this.ToolParallel), CImageLoader.Load(_ToolImagePath, "toolkit5_lock.png"));
      _Tools[6] = null;
			_Tools[7] = null;
			_Tools[8] = null;
			_Tools[9] = null;
		}
	}
}
