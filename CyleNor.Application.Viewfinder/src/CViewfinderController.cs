/*
 * Drives the viewfinder screen of a sensor app: it turns user actions from tool buttons, step and
 * joystick keys, popups and image clicks into sensor commands, and tracks hidden point, snapshot
 * and height tracking state. Most sensor work and outgoing messages run on the private work item
 * queue, while popups are sent through the dispatcher and waited on. Activate must run after
 * Sensor is set, because it subscribes to the sensor's state events and queues the live image,
 * laser and zoom commands. Deactivate reverses those steps, and ExitInstance shuts the queue down.
 * The control configuration flags choose the mode, and that mode decides which tools are enabled
 * and which message is sent when the viewfinder closes.
 */
#region namespaces

using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Application.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;
using CyleNor.GeoModel.Common;

#endregion

namespace CyleNor.Application.Viewfinder
{
   /// <summary>
   /// This class is used as controller class for the viewfinder app
   /// </summary>
   public class CViewfinderController : IAppController, IViewController
   {
      #region const

      //Paths for CImageLoader
      private const string _ToolImagePath = "./images/app/viewfinder/tool";
      private const string _ResultImagePath = "./images/app/toolkit/result";

      #endregion

      #region  attributes

      /// <summary>
      /// Runs the sensor commands, zoom changes and outgoing messages one item at a time off the
      /// caller's thread; the undo, joystick and tool objects share it, so it is created first in
      /// the constructor.
      /// </summary>
      readonly IWorkItemQueue _WorkItemQueue; 
      readonly ILog _Logger;
      /// <summary>
      /// UI callback passed in by the owner; AccellerateErrorCallback forwards sensor errors to it
      /// only when it is not null.
      /// </summary>
      readonly CCommonSensorCommands.SensorErrorCallback _UISensorErrorCallback;
      bool _UserLocked;
      /// <summary>
      /// Read in a loop by LongTimeTestWorker on a thread pool thread; setting it to false ends the
      /// loop after the current test position.
      /// </summary>
      bool _LongTimeTestRunning;
      /// <summary>
      /// Bit flags for the mode; ControlConfiguration's setter rebuilds the results list when the
      /// value changes, and IsEnabled tests bits against it.
      /// </summary>
      EViewfinderControlConfiguration _ControlConfiguration;

      // heigt tracking tool values
      private CSensorPoint _ReferencePoint;
      /// <summary>
      /// Single result object reused for height tracking; SetResults only replaces its Result, so
      /// whatever shows it keeps the same instance.
      /// </summary>
      private CObservedResult _ObservedHeightTrackingResult;
      /// <summary>
      /// Replaced, not changed in place, by InitResults, so a caller holding the old list from
      /// Results keeps the old contents.
      /// </summary>
      private List<CObservedResult> _Results = new List<CObservedResult>();

      // app tools
      private CAppTool[] _Tools;

      // mainview
      private CMeasurementFile _MeasurementFile = null;
      private ISensor _Sensor;
      /// <summary>
      /// Set when a joystick acceleration is queued and cleared by MovementStop; every read and
      /// write goes through the Accellerated property, which locks on this.
      /// </summary>
      private bool _Accellerated;
      /// <summary>
      /// Last known sensor direction, pushed in from outside; used for height tracking and target
      /// check overlays.
      /// </summary>
      private CSensorDirection _SensorDirection;

      private readonly CHiddenPointController _HiddenPointController;
      private readonly CUndoableCommandController _UndoController;
      private CJoystickController _JoystickController;
      private readonly CSliderValues _SliderValues;

      /// <summary>
      /// Order matters: a zoom's index in this list is its zoom step and is also passed as the zoom
      /// factor to CLiveImagePixelConverter, so Wide is 0 and Super is 3.
      /// </summary>
      private readonly List<EImageZoom> _ZoomList = new List<EImageZoom>{EImageZoom.Wide, EImageZoom.Normal, EImageZoom.Tele, EImageZoom.Super};
      /// <summary>
      /// Speed steps from system settings; GetNextSpeedIndex picks one by index and Accellerate
      /// compares against the last entry.
      /// </summary>
      private readonly List<int> _FixedSpeeds;

      /// <summary>
      /// Remembers the last custom turn angle so the next angle popup opens with it as the default.
      /// </summary>
      private double _TurnAngle;
      /// <summary>
      /// Crosshair offsets reported in the ViewfinderClosed message after a laser crosshair
      /// calibration; Activate zeroes them for the viewfinder calibrations.
      /// </summary>
      private int _CrosshairoffsetX;
      private int _CrosshairoffsetY;

      #endregion

      #region construction

      /// <summary>
      /// Construction order matters: the queue must exist before the undo controller, joystick
      /// controller and tools that take it, and InitResultList must run before a
      /// ControlConfiguration change can call InitResults and add the height result.
      /// </summary>
      public CViewfinderController( CCommonSensorCommands.SensorErrorCallback p_UISensorErrorCallback )
      {
         _Logger = LogManager.GetLogger( EPackages.Application.ToString() );
         _WorkItemQueue = new CWorkItemQueue(this.ApplicationID, new ErrorCallbackDelegate(OnWorkItemError), _Logger); 
         _UISensorErrorCallback = p_UISensorErrorCallback;

         _HiddenPointController = new CHiddenPointController();
         _UndoController = new CUndoableCommandController( _WorkItemQueue );
         _JoystickController = new CJoystickController( CConfiguration.Instance.SystemSettings.JoystickMinSpeed, 
            CConfiguration.Instance.SystemSettings.JoystickMaxSpeed, 
            CConfiguration.Instance.SystemSettings.JoystickSpeedCount, _WorkItemQueue, _Logger );

         _FixedSpeeds = CConfiguration.Instance.SystemSettings.FixedSpeeds;

         _SliderValues = new CSliderValues();

         InitTools();
         _Accellerated = false;
         InitResultList();
      }
      #endregion

      #region properties

      /// <summary>
      /// Implementation of the IAppController interface.
      /// </summary>
      public string ApplicationID
      {
         get{ return "VIEWFINDER"; }
      }

      public EViewfinderControlConfiguration ViewfinderControlConfiguration
      {
         get{ return _ControlConfiguration; }
      }

      public EApplicationLock IsLocked
      {
         get
         {
            // A null sensor is treated the same as a disconnected one.
            ESensorState state = (_Sensor == null) ? ESensorState.Disconnected : _Sensor.SensorData.State;
            // Unlocked while a hidden point measurement is in progress or while the sensor is in
            // any state other than Ready or Disconnected; a Ready or absent sensor with no hidden
            // point measurement in progress gives LockedByApplication.
            bool unlock = _HiddenPointController.State == EHiddenPointControllerState.eMeasureFirstPoint || 
                          _HiddenPointController.State == EHiddenPointControllerState.eMeasureSecondPoint ||
                          state != ESensorState.Ready && state != ESensorState.Disconnected;
            if ( !unlock )
            {
               return EApplicationLock.LockedByApplication;
            }
            return EApplicationLock.Unlocked;
         }
      }

      public bool UserLocked
      {
         get{ return _UserLocked; }
         set { _UserLocked = value; }
      }

      public bool IsTargetCheckActive
      {
         // The TargetPosition slot is always filled by InitTools, so no null check is needed here,
         // unlike the edge detection slot below.
         get{ return _Tools[(int)EViewfinderTools.TargetPosition].Locked;}
      }

      public bool IsEdgeFilterActive
      {
         // The edge detection slot is null when the platform has edge detection turned off, so
         // that case reads as inactive.
         get{ return _Tools[(int)EViewfinderTools.EdgeDetection] == null ? false : _Tools[(int)EViewfinderTools.EdgeDetection].Locked;}
      }

      public CMeasurementFile MeasurementFile
      {
         get{ return _MeasurementFile; }
         set { _MeasurementFile = value; }
      }

      public ISensor Sensor
      {
         [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            get{ return _Sensor; }
         set 
         { 
            // The joystick controller keeps its own sensor reference, so it has to be updated
            // whenever the sensor changes.
            _Sensor = value;
            _JoystickController.Sensor = _Sensor;
         }
      }

      public CPointFinderInterface PointFinder
      {
         set { ; }
      }

      public bool Accellerated
      {
         get
         {
            bool tmpAccelerated;
            // Shares the lock on this with MovementStop, which reads and clears the flag inside
            // its own lock on this; monitors are re-entrant, so nested use from that thread does
            // not block.
            lock (this)
            {
               tmpAccelerated = _Accellerated;
            }
            return tmpAccelerated;
         }
         set
         {
            lock (this)
            {
               _Accellerated = value;
            }
         }
      }

      public CSensorDirection SensorDirection
      {
         get{ return _SensorDirection; }
         set 
         {
            // Height is recomputed only when the direction actually changes and height tracking is
            // on.
            if ( value != _SensorDirection )
            {
               _SensorDirection = value;
               if ( IsEnabled(EViewfinderControlConfiguration.HeightTracking) )
               {
                  SetResults();
               }
            }
         }
      }

      public bool IsSensorAccessible
      {
         get{ return true; }  // sensor is always accessible
      }

      public bool IsDistEnabled
      {
         // Distance measurement is turned off only in height tracking mode once a reference point
         // has been set.
         get { return !(IsEnabled(EViewfinderControlConfiguration.HeightTracking) && _ReferencePoint != null); }
      }

      /// <summary>
      /// Gets or sets the position of the Crosshair X-Offset.
      /// </summary>
      public int CrosshairoffsetX
      {
         get { return _CrosshairoffsetX; }
         set{ _CrosshairoffsetX = value; }
      }

      /// <summary>
      /// Gets or sets the position of the Crosshair Y-Offset.
      /// </summary>
      public int CrosshairoffsetY
      {
         get { return _CrosshairoffsetY; }
         set{ _CrosshairoffsetY = value; }
      }

      public bool CompensatorMessagesEnabled
      {
         get{ return true; }
      }

      public virtual CCommonSliderValues CommonSliderValues
      {
         set{}
      }

      public virtual CSpecialControllerManager SpecialControllerManager
      {
         set { }
      }

      /// <summary>
      /// Gets the hidden point builder if the hidden point measurement is completed.
      /// </summary>
      public CHiddenPointBuilder CompletedHiddenPointBuilder
      {
         get
         {
            // Returns null until the hidden point controller reports eCompleted, so callers get a
            // builder only for a finished measurement.
            if ( _HiddenPointController.State != EHiddenPointControllerState.eCompleted )
            {
               return null;
            }
            
            return _HiddenPointController.HiddenPointBuilder;
         }
      }

      /// <summary>
      /// Gets the hidden point controller.
      /// </summary>
      public CHiddenPointController HiddenPointController
      {
         get { return _HiddenPointController; }
      }

      public CJoystickController JoystickController
      {
         get { return _JoystickController; }
         set { _JoystickController = value; }
      }

      public EViewfinderControlConfiguration ControlConfiguration
      {
         get{ return _ControlConfiguration; }
         set 
         {
            // Results are rebuilt only on a real change, so setting the same flags again sends no
            // message.
            if ( _ControlConfiguration != value )
            {
               _ControlConfiguration = value;
               InitResults();
            }
         }
      }

      /// <summary>
      /// Adds the height result when height tracking is on and the list is empty, or empties the
      /// list when height tracking is off and the list has items; any other case changes nothing
      /// and sends nothing.
      /// </summary>
      private void InitResults()
      {
         bool changed = false;
         // Locks the list instance being replaced; a new list is then assigned, so later callers
         // lock a different object.
         lock( _Results )
         {
            if ( IsEnabled(EViewfinderControlConfiguration.HeightTracking) && _Results.Count < 1 )
            {
               _Results = new List<CObservedResult>{_ObservedHeightTrackingResult};
               changed = true;
            }
            else if( !IsEnabled(EViewfinderControlConfiguration.HeightTracking) && _Results.Count > 0 )
            {
               _Results = new List<CObservedResult>();
               changed = true;
            }
         }
         if ( changed )
         {
            CMessageObservedResultsChanged dispatch = new CMessageObservedResultsChanged(this);
            // The notification is queued rather than sent here, so the setter returns without
            // waiting for the dispatcher.
            _WorkItemQueue.QueueWorkItem( "ObservedResultsChanged", new WaitCallback(SendMessage), dispatch );
         }
      }

      /// <summary>
      /// Gets or sets the reference point.
      /// </summary>
      /// <value>The reference point.</value>
      public CSensorPoint ReferencePoint
      {
         get
         {
            return _ReferencePoint;
         }
         set
         {
            if ( _ReferencePoint != value )
            {
               _ReferencePoint = value;
               // Sends the message synchronously, so this setter blocks until the dispatcher has
               // taken it; IsDistEnabled depends on this value.
               NotifySensorAccessibiltyChanged();
            }
         }
      }

      /// <summary>
      /// Gets the results.
      /// </summary>
      /// <value>The results.</value>
      public List<CObservedResult> Results
      {
         get { return _Results; }
      }

      public bool LongTimeTestRunning
      {
         get { return _LongTimeTestRunning; }
      }

      public ILog Logger
      {
         get{ return _Logger; }
      }

      #endregion

      #region IAppController

      #region commands

      public void Activate( bool p_MeasurementApplicationChanged )
      {
         _Logger.Debug( "Viewfinder register for SensorDataChangedEvent");
         // Needs a non-null Sensor; Deactivate removes this handler again.
         _Sensor.SensorData.SensorDataChanged += new SensorDataChangedHandler(HandleSensorDataChanged);
         // Live image on and laser off are queued first, so the mode-specific commands below are
         // queued after them.
         _WorkItemQueue.QueueWorkItem("SetLiveImage", new WaitCallback(CCommonSensorCommands.SetLiveImage), new object[] { _Logger, _Sensor, EImageMode.LiveImageEnabled });
         _WorkItemQueue.QueueWorkItem("SetLaserMode", new WaitCallback(CCommonSensorCommands.SetLaserMode), new object[] { _Logger, _Sensor, ELaserMode.Off });
         // Viewfinder and vindex calibration use the Super zoom with a zeroed crosshair offset,
         // laser crosshair calibration turns the laser point back on, and every other mode
         // reapplies the sensor's current zoom.
         if ( IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) || IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder) )
         {
            _WorkItemQueue.QueueWorkItem("SetZoom", new WaitCallback(SetZoom), EImageZoom.Super);
            _CrosshairoffsetX = 0;
            _CrosshairoffsetY = 0;
         }
         else if ( IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) )
         {
            _WorkItemQueue.QueueWorkItem("SetLaserMode", new WaitCallback(CCommonSensorCommands.SetLaserMode), new object[] { _Logger, _Sensor, ELaserMode.Point });
         }
         else
         {
            _WorkItemQueue.QueueWorkItem("SetZoom", new WaitCallback(SetZoom), _Sensor.SensorData.ImageZoom);
         }
         // UpdateToolState also calls Continue, so the hidden point controller gets it twice on
         // activation.
         _HiddenPointController.Continue();
         UpdateToolState();
      }

      private void HandleSensorDataChanged( object p_Sender, ESensorState p_NewState )
      {
         // Only a switch to Disconnected matters; closing is queued so the event thread does not
         // wait on the dispatcher.
         if (p_NewState == ESensorState.Disconnected )
         {
            _WorkItemQueue.QueueWorkItem( "Close Viewfinder App (Sensor disconnected)", CloseViewfinder , null);
         }
      }

      /// <param name="state">The state.</param>
      private void CloseViewfinder( object state )
      {
         CMessageCloseApplication closeRequest = new CMessageCloseApplication( this, "VIEWFINDER", false ) ;
         // Asks the application framework to close this app by its "VIEWFINDER" id and waits until
         // the message is handled.
         CDispatcher.Instance.SendMessageAsync( closeRequest ). Synchronize();
      }

      public void Deactivate()
      {
         // Clears the user lock, so every new activation starts without it.
         _UserLocked = false;
         if ( _Sensor != null )
         {
            // Sensor commands are only queued while the sensor is still connected, but the event
            // handler is removed in either case.
            if ( _Sensor.SensorData.State != ESensorState.Disconnected )
            {
               _WorkItemQueue.QueueWorkItem("SetLaserMode(off)", new WaitCallback(CCommonSensorCommands.SetLaserMode), new object[] { _Logger, _Sensor, ELaserMode.Point });
               _WorkItemQueue.QueueWorkItem("SetLiveImage(disabled)", new WaitCallback(CCommonSensorCommands.SetLiveImage), new object[] { _Logger,_Sensor,EImageMode.LiveImageDisabled });
            }
            _Logger.Debug( "Viewfinder unregister for SensorDataChangedEvent");
            // Removal with a new delegate works because delegates compare equal by target and
            // method.
            _Sensor.SensorData.SensorDataChanged -= new SensorDataChangedHandler(HandleSensorDataChanged);
         }
         // Height tracking reports an empty point; laser crosshair calibration reports the current
         // crosshair offsets; other modes send no closed message.
         if ( IsEnabled(EViewfinderControlConfiguration.HeightTracking) )
         {
            CMessageViewfinderClosed dispatch = new CMessageViewfinderClosed( this, null, Point.Empty );
            _WorkItemQueue.QueueWorkItem("SendViewFinderClosed (CalibrationCrosshair)", new WaitCallback(SendMessage), dispatch );
         }
         else if ( IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) )
         {
            CMessageViewfinderClosed dispatch = new CMessageViewfinderClosed( this, null, new Point(_CrosshairoffsetX, _CrosshairoffsetY) );
            _WorkItemQueue.QueueWorkItem("SendViewFinderClosed (CalibrationCrosshair)", new WaitCallback(SendMessage), dispatch );
         }
      }

      /// <summary>
      /// send message to main thread
      /// </summary>
      /// <param name="state">The message.</param>
      private void SendMessage( object state )
      {
         // The state must be a CDispatcherMessage; the work item thread waits here until the
         // dispatcher has handled it.
         CDispatcherMessage dispatch = (CDispatcherMessage)state;
         CDispatcher.Instance.SendMessageAsync(dispatch).Synchronize();
      }

      public void Close()
      {
         // A finished or running hidden point measurement is kept when its kind is
         // OffsetVerticalRuler; any other builder is reset, and with no builder nothing is reset.
         if ( _HiddenPointController.HiddenPointBuilder != null &&
             _HiddenPointController.HiddenPointBuilder.MeasurementKind != EMeasurementKind.OffsetVerticalRuler )
         {
            _HiddenPointController.Reset();
         }
         // Clearing the flag ends any running long time test loop after its current step.
         _LongTimeTestRunning = false;
         Reset();
      }

      public bool Unlock( bool p_Force )
      {
         return true;
      }

      public void Reset()
      {
         // Stops joystick motion first, then queues a forced stop of both axes if the sensor still
         // reports Moving.
         if ( _JoystickController.IsActive )
         {
            _JoystickController.Stop();
         }
         if ( _Sensor != null && _Sensor.SensorData.State == ESensorState.Moving )
         {
            Stop();
         }
      }

      public void ResetHiddenPointConroller()
      {
         _HiddenPointController.Reset();
      }

      #endregion 

      public void ExitInstance()
      {
         _WorkItemQueue.Shutdown();
      }

      #endregion

      #region IViewController

      public CAppTool[] GetAppTools()
      {
         return _Tools;
      }

      public bool ProcessRemoteKey( CSensorEventRemoteControlKeyPressed p_KeyEvent )
      {
         // Returns true when remote control is turned off, in toolkit mode, or while a joystick
         // acceleration is active; otherwise false.
         return IsEnabled(EViewfinderControlConfiguration.RemoteControlDisabled) ||
                IsEnabled(EViewfinderControlConfiguration.ToolKit) ||
                Accellerated;
      }

      public bool ProcessDistResponse( IResponse p_Response )
      {
         // The response result must be a CSensorPoint; it is cast before the state check, whatever
         // the state.
         CSensorPoint point = (CSensorPoint)p_Response.Result;
         // Only while a hidden point measurement is waiting for its first or second point is the
         // point added, as an undoable command; otherwise false is returned and the response is
         // left to other handlers.
         if ( _HiddenPointController.State == EHiddenPointControllerState.eMeasureFirstPoint ||
              _HiddenPointController.State == EHiddenPointControllerState.eMeasureSecondPoint )
         {
            CUndoableHiddenPointAdd cmd = new CUndoableHiddenPointAdd(_HiddenPointController, _MeasurementFile, point );
            _UndoController.Execute(cmd, true);
            return true;
         }
         return false;
      }

      #endregion

      #region IControllerToolkit

      /// <summary>
      /// Recomputes every tool's Enabled state from the mode flags, sensor zoom, measurement file
      /// and hidden point state; callers run it after any action that can change these.
      /// </summary>
      public void UpdateToolState()
      {
         _Tools[(int) EViewfinderTools.ZoomIn].Enabled = GetEnableZoomIn();
         _Tools[(int) EViewfinderTools.ZoomOut].Enabled = GetEnableZoomOut();
         _Tools[(int) EViewfinderTools.Brightness].Enabled = true;
         _Tools[(int) EViewfinderTools.TargetPosition].Enabled = GetEnableTargetCheck();
         _Tools[(int) EViewfinderTools.OffsetPoint ].Enabled = GetEnableHiddenPoint();
         // The offset point tool shows as locked while a measurement is waiting for a point;
         // ToolOffsetPoint uses that lock to choose between starting and cancelling.
         _Tools[(int) EViewfinderTools.OffsetPoint ].Locked = _HiddenPointController.State == EHiddenPointControllerState.eMeasureFirstPoint ||
                                                    _HiddenPointController.State == EHiddenPointControllerState.eMeasureSecondPoint;
         _Tools[(int) EViewfinderTools.Snapshot ].Enabled = GetEnableSnapshot();
         // Null when the platform has edge detection turned off; the SetReferencePoint and
         // ResetHorAngle slots are always null and are never touched here.
         if (_Tools[(int) EViewfinderTools.EdgeDetection]!= null)
         {
            _Tools[(int) EViewfinderTools.EdgeDetection ].Enabled = CConfiguration.Instance.SystemSettings.EdgeFilterEnabled;
         }
         _Tools[(int) EViewfinderTools.TurnSensor].Enabled = true;
         HiddenPointController.Continue();
      }

      private void ToolZoomIn()
      {
         try
         {
            EImageZoom newZoom = GetNextZoomFactor(1);
            // Nothing is queued at the end of the zoom range, where GetNextZoomFactor returns the
            // current zoom.
            if ( _Sensor.SensorData.ImageZoom != newZoom )
            {
               _WorkItemQueue.QueueWorkItem( "SetZoom in", new WaitCallback(SetZoom), newZoom);
            }
         }
         catch ( CExceptionNotImplemented exc )
         {
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.FunctionDescription );
            result.Synchronize();
         }
         catch ( ExceptionError exc )
         {
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage( exc.ExceptionID );
            result.Synchronize();
         }
      }

      private void ToolZoomOut()
      {
         try
         {
            EImageZoom newZoom = GetNextZoomFactor(-1);
            if ( _Sensor.SensorData.ImageZoom != newZoom )
            {
               _WorkItemQueue.QueueWorkItem( "SetZoom out", new WaitCallback(SetZoom), newZoom);
            }
         }
         catch ( CExceptionNotImplemented exc )
         {
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.FunctionDescription );
            result.Synchronize();
         }
         catch ( ExceptionError exc )
         {
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage( exc.ExceptionID );
            result.Synchronize();
         }
      }

      /// <summary>
      /// Bring the brightness parameter dialog to the front
      /// </summary>
      private void ToolBrightness()
      {  
         try
         {
            // A slider position is an index into this list: the current brightness is turned into
            // the starting index, and the returned slider value is turned back into a brightness,
            // so the list order decides what each position means.
            List<EImageBrightness> brightnessSettings = new List<EImageBrightness>{EImageBrightness.Dark, EImageBrightness.Low,
                                                                                   EImageBrightness.Normal, EImageBrightness.High, 
                                                                                   EImageBrightness.Middle};
            // IndexOf gives -1 when the current brightness is not in the list.
            int selection = brightnessSettings.IndexOf( _Sensor.SensorData.ImageBrightness );
            CPopupSlider dispatch = new CPopupSlider( this, CPopupId.Slider_Brightness, selection, _SliderValues.TaggedBrightnesses );
            SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(dispatch);
            result.Synchronize();
            // Waits for the popup to close; only a valid slider result queues a brightness change.
            CMessageResultSlider resultSlider = (CMessageResultSlider)result.Result;
            if ( resultSlider.IsValid )
            {
               EImageBrightness brightness = brightnessSettings[resultSlider.Value];
               _WorkItemQueue.QueueWorkItem( "SetBrightness", new WaitCallback(SetBrightness), brightness );
            }
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error in set brightness: " + exc.GetInternalInfo(), exc );
            CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.GetInternalInfo() );
         }
         catch (Exception exc )
         {
            _Logger.Error(  "Error in set brightness", exc );
            CDispatcher.Instance.SendMessageAsync( new CPopupError( this, "Unknown Error", 1U, exc.Message ) ).Synchronize();
         }
      }

      private void ToolTargetCheck()
      {
         // Toggles the lock state, which IsTargetCheckActive reports to the overlay code.
         _Tools[(int) EViewfinderTools.TargetPosition].Locked = ! _Tools[(int)EViewfinderTools.TargetPosition].Locked;
      }

      private void ToolOffsetPoint()
      {
         // When unlocked, the user picks a ruler mode and a measurement is started; any other list
         // result starts nothing. When locked, the running measurement is cancelled and the undo
         // history is cleared.
         if ( ! _Tools[(int) EViewfinderTools.OffsetPoint].Locked )
         {
            int selectedResult = CPopupHelper.ShowGList( this, CPopupId.GList_OffsetPointMode ).Result;
            switch (selectedResult)
            {
               case (int)EViewfinderMeasureKind.VerticalRuler: 
                  StartVerticalRulerTool();
                  break;
               case (int)EViewfinderMeasureKind.CustomRuler:
                  StartCustomRulerTool();
                  break;
               case (int)EViewfinderMeasureKind.Ruler:
                  StartRulerTool();
                  break;
            }
         }
         else 
         {
            _HiddenPointController.Reset();
            _UndoController.Clear();
         }
         UpdateToolState();
      }

      private void ToolSnapshot()
      {
         if ( _Sensor != null )
         {
            // The last CPoint measurement may be null; TakeSnapshot then adds a new dummy point.
            // _MeasurementFile is not null here because GetEnableSnapshot disables the tool
            // without a file.
            CPoint selectedPoint = _MeasurementFile.GetLastMeasurement<CPoint>();
            _WorkItemQueue.QueueWorkItem("TakeSnapshot", new WaitCallback( TakeSnapshot), selectedPoint );
         }
      }

      private void ToolEdgeFilter()
      {
         // The live image is turned off before the toggle and turned on again with the interval
         // that fits the new state.
         _WorkItemQueue.QueueWorkItem("SetLiveImage", new WaitCallback(CCommonSensorCommands.SetLiveImage), new object[] { _Logger, _Sensor, EImageMode.LiveImageDisabled });
         _Tools[(int) EViewfinderTools.EdgeDetection].Locked = ! _Tools[(int)EViewfinderTools.EdgeDetection].Locked;
         if ( _Tools[(int) EViewfinderTools.EdgeDetection].Locked )
         {
            // Edge filtering uses twice the configured image interval; for example a setting of
            // 100 gives 200.
            int imageInterval = 2 * CConfiguration.Instance.SystemSettings.GetImageInterval;
            _WorkItemQueue.QueueWorkItem("SetLiveImage",
            new WaitCallback(CCommonSensorCommands.SetLiveImage), new object[] { _Logger, _Sensor, EImageMode.LiveImageEnabled, imageInterval });
         }
         else
         {
            _WorkItemQueue.QueueWorkItem("SetLiveImage", new WaitCallback(CCommonSensorCommands.SetLiveImage), new object[] { _Logger, _Sensor, EImageMode.LiveImageEnabled });
         }
      }

      private void ToolSensorTurn()
      {
         try
         {
            string turn90 = CLocalization.Instance.GetLocalizedTurnAngle(1.5707963267948966);
            CSensorTurnPopup dispatch = new CSensorTurnPopup(this, "turn", turn90, !IsEnabled(EViewfinderControlConfiguration.ToolKit), CConfiguration.Instance.SystemSettings.ChangeFaceEnabled, CConfiguration.Instance.SystemSettings.LongTimeTestEnabled);
            SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(dispatch);
            syncResult.Synchronize();
            CMessageResultList popupResult = (CMessageResultList)syncResult.Result;
            // The popup returns the text key of the selected entry, and each key maps to one
            // undoable move; an unknown key does nothing.
            switch (popupResult.Result.Text)
            {
               case "popups.4051.list_go_to_horizon":// go to face 1 or faec 2
                  // The vertical target is π/2 on face one and 3π/2 on the other face.
                  double horizontalDestination = _Sensor.SensorData.Face == EPositionFace.One ? Math.PI/2 : 3*Math.PI/2;
                  CUndoableMoveAbsolute moveToHorizon = new CUndoableMoveAbsolute(_Sensor, EPositionAxis.Vertical, horizontalDestination);
                  _UndoController.Execute(moveToHorizon, true);
                  break;
               case "popups.4051.list_plumb_up":
                  CUndoableMoveAbsolute moveToPlumbUp = new CUndoableMoveAbsolute(_Sensor, EPositionAxis.Vertical, 0.0);        // go to plumb line up
                  _UndoController.Execute(moveToPlumbUp, true);
                  break;
               case "popups.4051.list_turn_90_right":
                  CUndoableMoveRelative moveRight = new CUndoableMoveRelative(_Sensor, EPositionAxis.Horizontal, Math.PI/2);         // turn 90 degree right
                  _UndoController.Execute(moveRight, true);
                  break;
               case "popups.4051.list_turn_90_left":
                  CUndoableMoveRelative moveLeft = new CUndoableMoveRelative(_Sensor, EPositionAxis.Horizontal, -1 * Math.PI/2);         // turn 90 degree left
                  _UndoController.Execute(moveLeft, true);
                  break;
               case "popups.4051.list_turn_x_degree":
                  // The popup opens with the last used angle; the localized input is turned back
                  // into an angle and stored before the relative turn.
                  CMessageResultData result = CPopupHelper.AskUserAngle(this, CPopupId.Data_TurnAngle, _TurnAngle );
                  if (result.IsValid)
                  {
                     _TurnAngle = CLocalization.Instance.Units.GetDelocalizedValue(result.UserInput, EResultValueType.eAngle);
                     CUndoableMoveRelative moveRelative = new CUndoableMoveRelative(_Sensor, EPositionAxis.Horizontal, _TurnAngle);
                     _UndoController.Execute(moveRelative, true);
                  }
                  break;
               case "popups.4051.list_changeface":
                  CUndoableChangeFace changeFace = new CUndoableChangeFace(_Sensor);
                  _UndoController.Execute(changeFace, true);
                  break;
               case "popups.4051.list_longtimetest":
                  // Blocks this tool call until the long time test advice popup is closed.
                  StartLongTimeTest();
                  break;
               default:
                  break;
            }
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error in turn command: " + exc.GetInternalInfo(), exc );
            CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.GetInternalInfo() );
         }
         catch (Exception exc )
         {
            _Logger.Error(  "Error in turn command", exc );
            CDispatcher.Instance.SendMessageAsync( new CPopupError( this, "Unknown Error", 1U, exc.Message ) ).Synchronize();
         }
         // Runs after success and after errors alike, so tool states follow any move or face
         // change.
         UpdateToolState();
      }

      #endregion

      #region functions

      /// <summary>
      /// used by StepMove buttons
      /// </summary>
      /// <param name="p_MovementDirection"></param>
      /// <param name="p_Face"></param>
      public void StepMove(ESensorMovementDirection p_MovementDirection, EPositionFace p_Face)
      {
         // Steps are ignored while a joystick acceleration is active, so the two kinds of motion
         // never overlap.
         if ( Accellerated )
         {
            _Logger.Info("Ignoring StepMove beacuse already accellerated");
            return;
         }
         _Logger.Info("Viewfinder Controller: StepMove " + p_MovementDirection.ToString() );
         EPositionAxis positionAxis;
         EPositionDirection positionDirection;
         CCommonSensorCommands.ConvertMovementDirection( p_MovementDirection, p_Face, out positionAxis, out positionDirection );
         double stepWidth = 0;
         // Step width depends on the current zoom; a zoom not listed here leaves 0, and a
         // zero-width move is still queued.
         switch ( _Sensor.SensorData.ImageZoom )
         {
            case EImageZoom.Wide:
               stepWidth = CConfiguration.Instance.SystemSettings.MotorStepWide;
               break;
            case EImageZoom.Normal:
               stepWidth = CConfiguration.Instance.SystemSettings.MotorStepNormal;
               break;
            case EImageZoom.Tele:
               stepWidth = CConfiguration.Instance.SystemSettings.MotorStepTele;
               break;
            case EImageZoom.Super:
               stepWidth = CConfiguration.Instance.SystemSettings.MotorStepSuper;
               break;
            default:
               break;
         }
         // The configured width is a magnitude; a negative direction flips it, for example 0.002
         // becomes -0.002.
         if ( positionDirection == EPositionDirection.Negative )
         {
            stepWidth = -1 * stepWidth;
         }
         _WorkItemQueue.QueueWorkItem("Step Move", new WaitCallback(CCommonSensorCommands.MoveRelativeNi), new object[] { _Logger, _Sensor, positionAxis, stepWidth });
         UpdateToolState();
      }

      /// <summary>
      /// used by joystick buttons
      /// </summary>
      /// <param name="p_MovementDirection"></param>
      /// <param name="p_Face"></param>
      public void Accellerate( ESensorMovementDirection p_MovementDirection, EPositionFace p_Face )
      {
         // Returns while the sensor moves from some other command; an ongoing acceleration may be
         // sped up further.
         if ( _Sensor.SensorData.State == ESensorState.Moving && ! Accellerated )
         {
            return;
         }
         EPositionAxis positionAxis;
         EPositionDirection positionDirection;
         CCommonSensorCommands.ConvertMovementDirection( p_MovementDirection, p_Face, out positionAxis, out positionDirection );
         // Accelerates only when the axis is stopped or slower than the last fixed speed; at that
         // speed or above, nothing is queued.
         if ( _Sensor.SensorData.AxisData(positionAxis).State == EAxisState.Stopped || 
              _Sensor.SensorData.AxisData(positionAxis).Velocity < _FixedSpeeds[_FixedSpeeds.Count-1])
         {
            _Logger.Info("Accellerate " + positionAxis.ToString() + " " + positionDirection.ToString()  );
            int nextIndex = GetNextSpeedIndex( _Sensor.SensorData.AxisData(positionAxis).Velocity, _Sensor.SensorData.AxisData(positionAxis).State );
            object[] parameter = {_Logger, _Sensor, positionAxis, positionDirection, _FixedSpeeds[nextIndex],
                                  new CCommonSensorCommands.SensorErrorCallback(AccellerateErrorCallback) };
            // Set before the command is queued, so StepMove is ignored and Stop(direction) queues
            // a stop even before the acceleration has started.
            Accellerated = true;
            _WorkItemQueue.QueueWorkItem("MovementAccellerate", new WaitCallback(CCommonSensorCommands.MovementAccellerate), parameter);
         }
      }

      /// <summary>
      /// Reports the sensor error to the UI callback, if one was given, then queues a stop so that
      /// Accellerated is cleared.
      /// </summary>
      private void AccellerateErrorCallback( int p_SensorErrorCode, Exception p_Exception )
      {
         if ( _UISensorErrorCallback != null )
         {
            _UISensorErrorCallback( p_SensorErrorCode, p_Exception );
         }
         Stop( ESensorMovementDirection.None );
      }

      public void Stop( ESensorMovementDirection p_MovementDirection )
      {
         // Only an active acceleration is stopped; the direction is converted only to find the
         // axis, and the direction result is unused.
         if ( Accellerated )
         {
            EPositionAxis positionAxis;
            EPositionDirection positionDirection;
            CCommonSensorCommands.ConvertMovementDirection( p_MovementDirection, _Sensor.SensorData.Face, 
                                                            out positionAxis, out positionDirection );
            // force is false, so MovementStop checks Accellerated again and skips the stop if
            // another stop has already cleared it.
            _WorkItemQueue.QueueWorkItem("MovementStop", new WaitCallback(MovementStop), new object[] { _Logger, _Sensor, positionAxis, false } );
         }
      }

      /// <summary>
      /// Stop all axis
      /// </summary>
      public void Stop()
      {
         // Forced stop of both axes, used by Reset whatever the acceleration state.
         _WorkItemQueue.QueueWorkItem("MovementStop", new WaitCallback(MovementStop), new object[] { _Logger, _Sensor, EPositionAxis.Both, true } );
      }

      /// <summary>
      /// State is an object array of logger, sensor, axis and force flag in that order.
      /// </summary>
      public void MovementStop( object p_State )
      {
         object[] state = (object[])p_State;
         ILog logger = (ILog)state[0];
         ISensor sensor = (ISensor)state[1];
         EPositionAxis axis = (EPositionAxis)state[2];
         bool force = (bool)state[3];
         try
         {
            // Holds the same lock as the Accellerated property, so the check, the stop and the
            // clearing of the flag happen as one step.
            lock ( this )
            {
               if ( Accellerated || force )
               {
                  SyncObject<IResponse> result = sensor.PositionStop(axis);
                  IResponse response = result.Synchronize();
                  if ( response.IsError )
                  {
                     CCommonSensorCommands.HandleSensorError("Stop", response, logger);
                  }
                  // The flag is cleared even when the sensor answered with an error, so a failed
                  // stop does not leave the controller accelerated.
                  Accellerated = false;
               }
            }
         }
         catch ( Exception exc )
         {
            CCommonSensorCommands.LogSensorError("Stop", exc, logger);
         }
      }

      public void FastTarget(CSensorDirection p_Direction)
      {
         CUndoableCommand command = null;
         // Both non-NaN Ni angles give an Ni move; both NaN give a move to the plain Hz and V
         // angles; a mix of NaN and non-NaN gives no command.
         if( double.IsNaN(p_Direction.NiHz) && double.IsNaN(p_Direction.NiV) )
         {
            command = new CUndoableMoveAbsolute(_Sensor, p_Direction.Hz, p_Direction.V);
         }
         else if( !double.IsNaN(p_Direction.NiHz) && !double.IsNaN(p_Direction.NiV) )
         {
            command = new CUndoableMoveAbsoluteNi(_Sensor, p_Direction.NiHz, p_Direction.NiV);
         }

         // A moving sensor gets a queued stop; the move below runs only if the state read at that
         // point is Ready, and uses the undo controller without adding an undo entry.
         if ( _Sensor.SensorData.State == ESensorState.Moving )
         {
            object[] parameters = {_Logger, _Sensor, EPositionAxis.Both};
            _WorkItemQueue.QueueWorkItem("Stop", new WaitCallback(CCommonSensorCommands.MovementStop), parameters);
         }
         if( _Sensor.SensorData.State == ESensorState.Ready && command != null)
         {
            _UndoController.Execute(command, false);
         }
         UpdateToolState();
      }

      public CSensorDirection GetAbsoluteDirection(Point p_ImagePoint, CLiveImageGeometry p_ImageGeometry, int p_ImageOrientation, CSensorDirection p_CurrentDirection)
      {
         // The zoom's position in _ZoomList serves as the converter's zoom factor.
         int zoomFactor = _ZoomList.IndexOf( _Sensor.SensorData.ImageZoom );
         CLiveImagePixelConverter converter = new CLiveImagePixelConverter( zoomFactor, p_ImageGeometry);
         converter.Init(p_CurrentDirection, p_ImageOrientation);
         CSensorDirection polarCoordinates = converter.ViewToPolarCoordinates(p_ImagePoint);
         // The converted image point is returned in the face nearest to the current direction.
         return p_CurrentDirection.GetInNearestFace(polarCoordinates);
      }

      public void GetTargetCheckPoints(CLiveImageGeometry p_LiveImageGeometry, int p_ImageOrientation, 
                                       out List<Point> p_TargetPoints, out Point p_TargetActivePoint, out string p_ActivePointNumber)
      {
         int zoomFactor = _ZoomList.IndexOf( _Sensor.SensorData.ImageZoom );
         // Without a measurement file or active point, the number comes back empty and the active
         // point passed on is null.
         CPoint activePoint = _MeasurementFile != null ? _MeasurementFile.ActivePoint : null;
         p_ActivePointNumber = activePoint != null ? activePoint.GetMeasurementNumber() : string.Empty;
         TargetCheckHelper.GetTargetCheckPoints( zoomFactor, p_LiveImageGeometry, p_ImageOrientation, 
                                                 _SensorDirection, _MeasurementFile, IsTargetCheckActive, activePoint, 
                                                 out p_TargetPoints, out p_TargetActivePoint);
      }

      /// <summary>
      /// Calculates the reference point in image coordinates.
      /// </summary>
      /// <param name="p_ImageGeometry">The _ image geometry.</param>
      /// <param name="p_TargetActivePoint"> _ target active point.</param>
      public void GetReferenceCheckPoint(CLiveImageGeometry p_ImageGeometry, int p_ImageOrientation, out Point p_TargetActivePoint)
      {
         // Stays Point.Empty when no reference point is set.
         p_TargetActivePoint = Point.Empty;
         if ( _ReferencePoint != null )
         {
            int zoomFactor = _ZoomList.IndexOf( _Sensor.SensorData.ImageZoom );
            CLiveImagePixelConverter converter = new CLiveImagePixelConverter( zoomFactor, p_ImageGeometry);
            converter.Init(_SensorDirection, p_ImageOrientation );
            p_TargetActivePoint = converter.ToImagePoint( _ReferencePoint );
         }
      }

      public Point GetTargetCheckPoint( CSensorDirection p_SensorDirection, CLiveImageGeometry p_ImageGeometry, int p_ImageOrientation, CPoint p_Point )
      {
         int zoomFactor = _ZoomList.IndexOf( _Sensor.SensorData.ImageZoom );
         CLiveImagePixelConverter converter = new CLiveImagePixelConverter(zoomFactor, p_ImageGeometry);
         converter.Init(p_SensorDirection, p_ImageOrientation);
         // A point measured from another sensor location, or one without sensor data, gives
         // Point.Empty; _MeasurementFile must not be null here.
         if ( p_Point.SensorLocation != _MeasurementFile.CurrentSensorLocation || p_Point.SensorPoint == null )
         {
            return Point.Empty;
         }
         return converter.ToImagePoint( p_Point.SensorPoint );  
      }

      /// <summary>
      /// Runs on the work item queue with the selected point, which may be null, as state.
      /// </summary>
      private void TakeSnapshot( object p_State )
      {
         CPoint selectedPoint = (CPoint)p_State;
         
         CObservedProgress observedProgress = new CObservedProgress(EProgressType.Busy);
         CPopupProgress dispatch = new CPopupProgress(this, string.Empty, string.Empty, observedProgress);
         // The busy popup is sent without waiting; it stays open until NotifyCompleted and
         // Synchronize run, here or in the finally block.
         SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(dispatch);
         try
         {
            SyncObject<IResponse> fullImageResult = _Sensor.ImageSnap( EImageResolution.Mega );
            IResponse fullImageResponse = fullImageResult.Synchronize();
            if ( !fullImageResponse.IsError )
            {
               CSnapImage snapImage = (CSnapImage)fullImageResponse.Result;
               using (System.Drawing.Image fullImage = CConfiguration.Instance.Platform.JpgDecode(snapImage.Data, snapImage.Data.Length))
               {
                  double maxAngleDifference = CConfiguration.Instance.SystemSettings.SnapshotMaxAngleDifference;
                  CLiveImageGeometry imageGeometry = new CLiveImageGeometry(fullImage.Size, true);
                  imageGeometry.Update(fullImage.Size, snapImage.Crosshair);
                  Point activePoint = Point.Empty;
                  string activePointNumber = string.Empty;
                  // A new dummy point is used if there is no point, it has no sensor data, or its
                  // Hz or V differs from the snapshot direction by more than the configured limit;
                  // with a limit of 0.01, Hz 1.00 against 1.02 differs by 0.02 and gives a new
                  // point.
                  bool newMeasurementPoint = selectedPoint == null || selectedPoint.SensorPoint == null || 
                     Math.Abs(selectedPoint.SensorPoint.Hz - snapImage.Direction.Hz) > maxAngleDifference ||
                     Math.Abs(selectedPoint.SensorPoint.V - snapImage.Direction.V) > maxAngleDifference;
                  // A point that already has a snapshot also gets a new dummy point, so each point
                  // holds at most one snapshot added here.
                  bool measureAlreadyWithSnapshot = selectedPoint != null && 
                     (_MeasurementFile.FindPointsSnapshot(selectedPoint.Id) != null);
                  if ( newMeasurementPoint || measureAlreadyWithSnapshot )
                  {
                     selectedPoint = CPoint.DummyPoint();
                     _MeasurementFile.AddMeasurement(selectedPoint, false, true); 
                  }
                  else
                  {
                     // The active point marker is placed using the sensor's current axis angles,
                     // not the snapshot direction.
                     CSensorDirection sensorDirection = new CSensorDirection(
                        _Sensor.SensorData.AxisData( EPositionAxis.Horizontal ).Angle,
                        _Sensor.SensorData.AxisData( EPositionAxis.Vertical ).Angle,
                        _Sensor.SensorData.AxisData( EPositionAxis.Horizontal ).NiAngle,
                        _Sensor.SensorData.AxisData( EPositionAxis.Vertical ).NiAngle,
                        _Sensor.SensorData.LevelMode == ELevelMode.Enabled ? 5 : 0);
                     activePoint = GetTargetCheckPoint( sensorDirection, imageGeometry, 0, selectedPoint );
                     activePointNumber = selectedPoint.GetMeasurementNumber();
                  }

                  DateTime date = CConfiguration.Instance.Platform.GetDateTime();
                  string footer = CLocalization.Instance.GetLocalizedText("snapshot.footer");
                  string dateTime = CLocalization.Instance.GetLocalizedDate(date) + " " + CLocalization.Instance.GetLocalizedTime(date, false);

                  int face = _Sensor.SensorData.Face == EPositionFace.One ? 1 : 0;
                  List<Point> targetPoints;
                  Point activeTargetPoint;
                  // Zoom factor 0 is passed for the full resolution image, and the face decides
                  // the orientation value.
                  TargetCheckHelper.GetTargetCheckPoints( 0, imageGeometry, face, _SensorDirection, _MeasurementFile, IsTargetCheckActive,
                                                          selectedPoint, out targetPoints, out activeTargetPoint );

                  using (System.Drawing.Bitmap imageReworked = CSnapshotReworker.Prepare(
                     fullImage, targetPoints, activePoint, activePointNumber, snapImage.Crosshair, footer, dateTime, _Logger))
                  {
                     CSnapshot selectedSnapshot = new CSnapshot(selectedPoint.Id, imageReworked, snapImage.Direction);
                     // The decoded image is no longer needed once the reworked bitmap exists, so
                     // the response result is dropped before the undo command runs.
                     fullImageResponse.Result = null; // save memory: delete image result
                     CUndoableMeasurementAdd addCommand = new CUndoableMeasurementAdd(_MeasurementFile, selectedSnapshot);
                     _UndoController.Execute(addCommand, true);  
                  }  
               }
               // The progress popup is closed and waited on before the success flash, so the two
               // popups do not overlap.
               observedProgress.NotifyCompleted();
               result.Synchronize();

               CPopupFlash popup = new CPopupFlash( this, CPopupId.Flash_SnapshotSuccess );
               CDispatcher.Instance.SendMessageAsync( popup ).Synchronize();
               UpdateToolState();
            }
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error in take snapshot: " + exc.GetInternalInfo(), exc );
            CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.GetInternalInfo() );
         }
         catch (Exception exc )
         {
            _Logger.Error(  "Error in take snapshot", exc );
            CDispatcher.Instance.SendMessageAsync( new CPopupError( this, "Unknown Error", 1U, exc.Message ) ).Synchronize();
         }
         finally
         {
            // Closes the progress popup on paths that skipped the normal close: an exception or an
            // error response from the sensor.
            if ( !result.IsSignalled )
            {
               observedProgress.NotifyCompleted();
               result.Synchronize();
            }
         }
      }

      private void SetZoom( object p_State )
      {
         EImageZoom zoomFactor = (EImageZoom)p_State;
         // Runs on the work item queue; tool states are refreshed after the zoom changes because
         // the zoom tools depend on the new zoom.
         CCommonSensorCommands.SetImageZoom( _Logger, _Sensor, zoomFactor );
         UpdateToolState();
      }

      private void SetBrightness( object p_State )
      {
         EImageBrightness brightness = (EImageBrightness)p_State;
         try
         {
            SyncObject response = _Sensor.SetImageBrightness( brightness );
            response.Synchronize();
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error in set brightness: " + exc.GetInternalInfo(), exc );
            CDispatcher.Instance.SendErrorMessage( exc.ExceptionID, exc.GetInternalInfo() );
         }
         catch (Exception exc )
         {
            _Logger.Error(  "Error in set brightness", exc );
            CDispatcher.Instance.SendMessageAsync( new CPopupError( this, "Unknown Error", 1U, exc.Message ) ).Synchronize();
         }
      }

      private void StartLongTimeTest()
      {
         _LongTimeTestRunning = true;
         // The worker runs on the thread pool while this thread shows the advice popup and waits
         // until it is closed.
         ThreadPool.QueueUserWorkItem( LongTimeTestWorker );
         CPopupHelper.ShowAdviceSync( this, CPopupId.Advice_LongTimeTestRunning );
         // Closing the popup clears the flag, which ends the worker loop after its current
         // position.
         _LongTimeTestRunning = false;       
      }

      private void LongTimeTestWorker( object p_State )
      {
         List<PointF> testPositions = CConfiguration.Instance.SystemSettings.LongTimeTestPoints;
         bool distEnabled = CConfiguration.Instance.SystemSettings.LongTimeTestDistEnabled;
         int sleepTime = CConfiguration.Instance.SystemSettings.LongTimeTestSleep;

         try
         {
            // Level mode is turned off for the test and turned on again after the loop; failures
            // are only logged.
            _Sensor.SetLevelMode( ELevelMode.Disabled ).Synchronize();
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error during long time test: " + exc.GetInternalInfo(), exc );
         }
         catch ( Exception exc )
         {
            _Logger.Error(  "Error during long time test: ", exc );
         }

         int testIndex = 0;
         while( _LongTimeTestRunning )
         {
            // Each configured point gives Hz in X and V in Y; the index wraps, so with 3 points
            // the order is 0, 1, 2, 0, and so on.
            TestPosition( testPositions[testIndex].X, testPositions[testIndex].Y );
            TestDist( distEnabled );
            Thread.Sleep( sleepTime );
            testIndex = (testIndex+1) % testPositions.Count;
         }

         try
         {
            _Sensor.SetLevelMode( ELevelMode.Enabled ).Synchronize();
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error during long time test: " + exc.GetInternalInfo(), exc );
         }
         catch ( Exception exc )
         {
            _Logger.Error(  "Error during long time test: ", exc );
         }
      }

      /// <param name="p_Hz"></param>
      /// <param name="p_V"></param>
      private void TestPosition(double p_Hz, double p_V)
      {
         try
         {
            // The laser point is on only while moving to the position; each step waits for the
            // sensor.
            _Sensor.SetLaserMode( ELaserMode.Point ).Synchronize();
            _Sensor.PositionAbsoluteNi( p_Hz, p_V ).Synchronize();
            _Sensor.SetLaserMode( ELaserMode.Off ).Synchronize();
         }
         catch ( ExceptionCore exc )
         {
            _Logger.Error( "Error during long time test: " + exc.GetInternalInfo(), exc );
         }
         catch ( Exception exc )
         {
            _Logger.Error(  "Error during long time test: ", exc );
         }
      }

      private void TestDist(bool p_Enabled)
      {
         // A polar measurement runs only when the configuration enables distance in the test;
         // errors are logged and the loop goes on.
         if ( p_Enabled )
         {
            try
            {
               _Sensor.MeasurePolar().Synchronize();
            }
            catch ( ExceptionCore exc )
            {
               _Logger.Error( "Error during long time test: " + exc.GetInternalInfo(), exc );
            }
            catch ( Exception exc )
            {
               _Logger.Error(  "Error during long time test: ", exc );
            }
         }
      }

      #endregion

      #region utilities

      public bool IsEnabled(EViewfinderControlConfiguration p_Flag)
      {
         // Every bit of p_Flag must be set; a combination of flags is enabled only when all of
         // them are on.
         return (_ControlConfiguration & p_Flag) == p_Flag;
      }

      private bool GetEnableSnapshot()
      {
         // No snapshot without a measurement file, in toolkit mode or in any calibration mode.
         if ( _MeasurementFile == null )
         {
            return false;
         }
         if ( IsEnabled(EViewfinderControlConfiguration.ToolKit) || 
              IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder) )
         {
            return false;
         }
         // Allowed only when no hidden point measurement is running, that is not started or
         // completed.
         return _HiddenPointController == null || 
                _HiddenPointController.State == EHiddenPointControllerState.eCompleted || 
                _HiddenPointController.State == EHiddenPointControllerState.eNotStarted;
      }

      private bool GetEnableZoomIn()
      {
         if ( IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
         {
            return false;
         }
         // False at Super, the end of _ZoomList, because the next zoom equals the current one.
         return GetNextZoomFactor(1) != _Sensor.SensorData.ImageZoom && !IsEnabled(EViewfinderControlConfiguration.CalibrationVindex);
      }

      private bool GetEnableZoomOut()
      {
         if ( IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
         {
            return false;
         }
         // False at Wide, the start of _ZoomList.
         return _Sensor.SensorData.ImageZoom != EImageZoom.Wide ;
      }

      private bool GetEnableTargetCheck()
      {
         if ( IsEnabled(EViewfinderControlConfiguration.ToolKit) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
         {
            return false;
         }
         return true;
      }

      private bool GetEnableHiddenPoint()
      {
         if ( IsEnabled(EViewfinderControlConfiguration.ToolKit) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationVindex) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) ||
              IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
         {
            return false;
         }
         return true;
      }

      private void StartVerticalRulerTool()
      {
         // Vertical ruler offsets may be signed, unlike the custom ruler below.
         CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CustomRulerOffset);
         double defaultValue = CConfiguration.Instance.UserSettings.CustomVerticalOffset;
         CMessageResultData result = AskUserForOffset(defaultValue, true);
         if (result.IsValid )
         {
            // result format does not support rtl languages correctly
            result.UserInput = result.UserInput.Replace(" ", String.Empty);
            // value contains the unit and the locale dependent format
            double offset = CLocalization.Instance.Units.GetDelocalizedValue(result.UserInput, EResultValueType.eDistance);
            // only save offset value if changed and not zero
            if ( Math.Abs(offset) > 0.00001 )
            {
               if ( Math.Abs(offset - defaultValue) > 0.00001 )
               {
                  CConfiguration.Instance.UserSettings.CustomVerticalOffset = offset;
                  CConfiguration.Instance.UserSettings.Save();
               }
               // The final true marks this start as a vertical ruler.
               CUndoableHiddenPointStart cmd = new CUndoableHiddenPointStart(_HiddenPointController, _MeasurementFile, offset, true);
               _UndoController.Execute(cmd, true);
            }  
         }
      }

      private void StartCustomRulerTool()
      {
         CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CustomRulerOffset);
         double defaultValue = CConfiguration.Instance.UserSettings.CustomRulerOffset;
         // Custom ruler offsets are asked without a sign.
         CMessageResultData result = AskUserForOffset(defaultValue, false);
         if (result.IsValid )
         {
            // result format does not support rtl languages correctly
            result.UserInput = result.UserInput.Replace(" ", String.Empty);
            // value contains the unit and the locale dependent format
            double offset = CLocalization.Instance.Units.GetDelocalizedValue(result.UserInput, EResultValueType.eDistance);
            // only save offset value if changed and not zero
            if ( Math.Abs(offset) > 0.00001 )
            {
               if ( Math.Abs(offset - defaultValue) > 0.00001 )
               {
                  CConfiguration.Instance.UserSettings.CustomRulerOffset = offset;
                  CConfiguration.Instance.UserSettings.Save();
               }
               CUndoableHiddenPointStart cmd = new CUndoableHiddenPointStart(_HiddenPointController, _MeasurementFile, offset, false);
               _UndoController.Execute(cmd, true);
            }  
         }
      }

      private CMessageResultData AskUserForOffset(double p_DefaultValue, bool p_NegativeAllowed)
      {
         // The validator accepts a sign only when p_NegativeAllowed is true.
         CDistanceValidator.ESignedInput signed = p_NegativeAllowed ? CDistanceValidator.ESignedInput.SignedInput : 
                                                                  CDistanceValidator.ESignedInput.NoSignedInput;
         IValidator validator = new CDistanceValidator( signed );
         string[] units = { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) };
         CPopupData dispatch = new CPopupData( this, CPopupId.Data_CustomRulerLength, units, p_DefaultValue, EResultValueType.eDistance, validator );
         // Waits for the user; the result says through IsValid whether the input is to be used.
         CMessageResultData popupData = (CMessageResultData)CDispatcher.Instance.SendMessageAsync(dispatch).Synchronize();
         return popupData;
      }

      private void StartRulerTool()
      {
         // The plain ruler starts without an offset.
         CUndoableHiddenPointStart cmd = new CUndoableHiddenPointStart(_HiddenPointController, _MeasurementFile);
         _UndoController.Execute(cmd, true);
      }

      /// <summary>
      /// Notifies that the sensor accessibilty has changed.
      /// </summary>
      private void NotifySensorAccessibiltyChanged()
      {
         CMessageSensorAccessibiltyChanged dispatch = new CMessageSensorAccessibiltyChanged(this);
         CDispatcher.Instance.SendMessageAsync(dispatch).Synchronize();
      }

      /// <summary>
      /// Sets the results the that should be displayed by an CResultToolKitForm object.
      /// </summary>
      public void SetResults()
      {
         // Without a reference point or direction, the height result is cleared instead of
         // computed.
         if ( _ReferencePoint == null || _SensorDirection == null )
         {
            _ObservedHeightTrackingResult.Result = null;
            return;
         }
         double height = GetHeight();
         _ObservedHeightTrackingResult.Result = new CResult("HEIGHT", EResultValueType.eDistance, height);
      }

      private double GetHeight()
      {
         // Directions within 20 grad (about 0.314 rad) of 0 or π give NaN, where the tangent below
         // approaches zero.
         double absVertAngle = Math.Abs(CAngle.NormalRelative(_SensorDirection.V));
         double limitAngle = CUnitConverter.GradToRad(20.0);
         if ( absVertAngle < limitAngle || absVertAngle > Math.PI - limitAngle )
         {
            return Double.NaN;
         }
         // Height is horizontal distance divided by tan of the vertical angle, minus vertical
         // distance; with 10 and π/4 the first part is 10, and a vertical distance of 2 gives 8.
         double horDist = _ReferencePoint.GetHorDist() / Math.Tan(absVertAngle);
         double vertDist = _ReferencePoint.GetVertDist();
         return horDist - vertDist;
      }

      private void InitResultList()
      {  
         _ObservedHeightTrackingResult = new CObservedResult("HEIGHT", CImageLoader.Load(_ResultImagePath, "height.png"), EResultValueType.eDistance);
      }

      private EImageZoom GetNextZoomFactor( int p_ZoomStep )
      {
         EImageZoom currZoom = _Sensor.SensorData.ImageZoom;

         // A zoom not in the list has index -1, so zooming in gives Wide and zooming out clamps to
         // Wide too.
         int currIndex = _ZoomList.IndexOf(currZoom);
         currIndex += p_ZoomStep;
         // Clamped to the list ends; Tele + 1 gives Super and Super + 1 stays Super.
         currIndex = Math.Max( currIndex, 0 );
         currIndex = Math.Min( currIndex, _ZoomList.Count-1 );
         return _ZoomList[currIndex];
      }

      private int GetNextSpeedIndex( int p_CurrVelocity, EAxisState p_CurrState )
      {
         // A stopped axis always starts at the first fixed speed.
         if (p_CurrState == EAxisState.Stopped)
         {
            return 0;
         }

         int nextIndex = 0;
         // Picks the first speed faster than the current velocity; with speeds 10, 20, 40 a
         // velocity of 15 gives index 1, and 40 runs past the end and is clamped to 2.
         while((nextIndex < _FixedSpeeds.Count) && (_FixedSpeeds[nextIndex] <= p_CurrVelocity))
         {
            nextIndex++;
         }

         nextIndex = Math.Min(nextIndex, _FixedSpeeds.Count-1);
         return nextIndex;
      }

      private void OnWorkItemError( string p_Name, Exception p_Exception )
      {  
         // Work item failures are only logged here; sensor errors are reported through their own
         // callbacks.
         _Logger.Error( "Viewfinder work item " + p_Name, p_Exception );
      }

      private void InitTools()
      {
         // Slots are indexed by EViewfinderTools; SetReferencePoint, ResetHorAngle and, without
         // platform edge detection, EdgeDetection stay null, so users of the array must check for
         // null.
         _Tools = new CAppTool[(int) EViewfinderTools.Count];
         _Tools[ (int) EViewfinderTools.ZoomIn ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder0.png"),
            new ToolFunction( ToolZoomIn ), _WorkItemQueue);
         _Tools[ (int) EViewfinderTools.ZoomOut ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder1.png"),
            new ToolFunction( ToolZoomOut ), _WorkItemQueue);
         _Tools[ (int) EViewfinderTools.Brightness ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder2.png"),
            new ToolFunction( ToolBrightness ), _WorkItemQueue);
         // Toggle tools get a second image for their locked state.
         _Tools[ (int) EViewfinderTools.TargetPosition ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder3.png"),
            new ToolFunction( ToolTargetCheck ), CImageLoader.Load(_ToolImagePath, "viewfinder3_lock.png"), _WorkItemQueue);
         _Tools[ (int) EViewfinderTools.OffsetPoint ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder4.png"),
            new ToolFunction( ToolOffsetPoint ), CImageLoader.Load(_ToolImagePath, "viewfinder4_lock.png"), _WorkItemQueue);
         _Tools[ (int) EViewfinderTools.SetReferencePoint ] = null;
         _Tools[ (int) EViewfinderTools.Snapshot ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder6.png"),
            new ToolFunction( ToolSnapshot ), _WorkItemQueue);

         if ( CConfiguration.Instance.Platform.EdgeDetectionEnabled )
         {
            _Tools[ (int) EViewfinderTools.EdgeDetection ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder7.png"),
            new ToolFunction( ToolEdgeFilter ), CImageLoader.Load(_ToolImagePath, "viewfinder7_lock.png"), _WorkItemQueue);
         }
         else
         {
            _Tools[ (int) EViewfinderTools.EdgeDetection ] = null;
         }

         _Tools[ (int) EViewfinderTools.TurnSensor ] = new CAppTool(CImageLoader.Load(_ToolImagePath, "viewfinder8.png"),
                                                                    new ToolFunction( ToolSensorTurn ), _WorkItemQueue);

         _Tools[ (int) EViewfinderTools.ResetHorAngle ] = null;
      }
      #endregion
   }
}
