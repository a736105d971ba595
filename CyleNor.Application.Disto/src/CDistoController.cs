/*
 * Runs the distance-measuring application inside a larger measurement framework. It holds the
 * current measurement file, a sequence controller and a work-item queue, and turns toolbar actions
 * and sensor responses into edits of that file. Interactive actions are queued on WorkItemQueue
 * and talk to the user through popups and messages sent via CDispatcher; the code calls
 * Synchronize on each returned object before it continues. Edits such as adding, replacing,
 * deleting or moving activation end with UpdateActiveElements. That call lets the file pick its
 * active element with the IsNotActivable filter, rebuilds the proposed line, refreshes tool
 * enabling and result values, and broadcasts an active-items-changed message. The file should be
 * changed only through the MeasurementFile setter, which moves the view handler between files and
 * stamps the application id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;
using log4net;

namespace CyleNor.Application.Disto
{
  // ***************************************************************************
  /// <summary>
  /// Communication object for communication between DiSTO application and framework.
  /// </summary>
  // ***************************************************************************
  public class CDistoController : IMeasurementAppController
  {
    //***********************************************************************
    // Public
    //***********************************************************************
    public virtual String ApplicationID
    {
      get
      {
        // This identifier names the work-item queue and is compared in ShowBaseLineAssistant. A
        // derived controller that overrides it also changes MeasurementFileApplicationID, unless
        // it overrides that property as well.
        return "DISTO";
      }
    }

    public virtual String MeasurementFileApplicationID
    {
      get
      {
        // Defaults to ApplicationID. The MeasurementFile setter and Activate write this value into
        // the file's ApplicationId.
        return ApplicationID;
      }
    }

    //***********************************************************************
    public EViewfinderControlConfiguration ViewfinderControlConfiguration
    {
      get
      {
        return EViewfinderControlConfiguration.Normal;
      }
    }

    //***********************************************************************
    public virtual EApplicationLock IsLocked
    {
      get
      {
        // The application counts as locked only while the sequence controller has an open
        // sequence. Unlock aborts that sequence to release the lock.
        if (!_SequenceController.IsSequenceOpen)
        {
          return EApplicationLock.Unlocked;
        }
        else
        {
          return EApplicationLock.LockedByApplication;
        }
      }
    }

    //***********************************************************************
    public virtual bool IsAreaVolVisible
    {
      get
      {
        return false;
      }
    }

    //***********************************************************************
    public virtual bool IsCircleVisible
    {
      get
      {
        return false;
      }
    }

    //***********************************************************************
    public virtual bool IsAreaSlopeVisible
    {
      get
      {
        return false;
      }
    }

    //***********************************************************************
    public virtual bool IsAngleVisible
    {
      get
      {
        return true;
      }
    }

    //***********************************************************************
    public virtual List<CObservedResult> Results
    {
      get
      {
        // Returns the list built in InitResultList. SetResults updates the Result of each entry in
        // place and does not replace the list, so a caller holding this reference sees the new
        // values.
        return _ObservedResults;
      }
    }

    //***********************************************************************
    public virtual CMeasurementFile MeasurementFile
    {
      get
      {
        return _MeasurementFile;
      }
      set
      {
        // Assigning the same file skips the detach, attach and setup steps. UpdateActiveElements
        // at the end still runs in both cases.
        if (value != _MeasurementFile)
        {
          // The view handler must be removed from the old file before the field changes. Otherwise
          // the old file would keep raising ModelChanged into the view.
          DetachMeasurementFile();

          _MeasurementFile = value;
          // AttachMeasurementFile also invokes the view handler once when the new value is null,
          // so the view is redrawn for the empty state.
          AttachMeasurementFile();
          if (_MeasurementFile != null)
          {
            _MeasurementFile.ApplicationId = MeasurementFileApplicationID;
            // The returned collection is discarded. The call is made for its side effect of
            // pushing the current projection into the new file.
            GetProjectedMeasurements();
            // Asks the file to activate its last element, with IsNotActivable as the filter, so a
            // freshly assigned file starts on an element the user may edit.
            _MeasurementFile.ActivateLast(IsNotActivable);
            ShowBaseLineAssistant();
          }
        }

        UpdateActiveElements();
      }
    }

    //***********************************************************************
    private void ShowBaseLineAssistant()
    {
      // The baseline assistant is shown at most once per controller, because the flag is only ever
      // set to true. It appears only under the DISTO id, only when the file has no current sensor
      // location, and only when a sensor exists whose state is not Undefined.
      if (ApplicationID == "DISTO" &&
          _MeasurementFile.CurrentSensorLocation is null &&
          _BaseLineAssistantShown == false &&
          _Sensor != null &&
          _Sensor.SensorData.State != ESensorState.Undefined)
      {
        // open assistant on application switch from null file to switch to disto application
        CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_BaseLine);
        _BaseLineAssistantShown = true;
      }
    }

    //***********************************************************************
    public virtual CMeasurement ActiveMeasurement
    {
      get
      {
        // Null-safe passthrough. Tool handlers and enable checks read null as "no file or nothing
        // active".
        if (_MeasurementFile == null)
        {
          return null;
        }
        return _MeasurementFile.ActiveMeasurement;
      }
    }

    //***********************************************************************
    public virtual CPoint ActivePoint
    {
      get
      {
        if (_MeasurementFile == null)
        {
          return null;
        }
        return _MeasurementFile.ActivePoint;
      }
    }

    //***********************************************************************
    public virtual CTemporaryLine ProposedLine
    {
      get
      {
        return _ProposedLine;
      }
      set
      {
        _ProposedLine = value;
      }
    }

    //***********************************************************************
    public virtual CMeasurementBuilder OpenMeasurementBuilder
    {
      get
      {
        // Returns the sequence builder only while a sequence is open. IsDraggingAllowed and the
        // enable checks read null as "no sequence in progress".
        if (_SequenceController != null && _SequenceController.IsSequenceOpen)
        {
          return _SequenceController.CurrentSequenceBuilder;
        }
        else
        {
          return null;
        }
      }
    }

    //***********************************************************************
    public virtual CSequenceController SequenceController
    {
      get
      {
        return _SequenceController;
      }
    }

    //***********************************************************************
    public virtual ITransformation3DTo2D Projection
    {
      get
      {
        return _Projection;
      }
      set
      {
        // A new projection is broadcast only when IsSame reports that it differs from the current
        // one. The first assignment always broadcasts, because the field starts out null.
        if (_Projection == null || !_Projection.IsSame(value))
        {
          _Projection = value;
          NotifyProjectionChanged();
        }

        // Results are recomputed on every assignment, even an unchanged one, because result values
        // are evaluated against _Projection.
        SetResults();
      }
    }

    //***********************************************************************
    public virtual bool IsReferenceHeightRequired
    {
      get
      {
        return false;
      }
    }

    //***********************************************************************
    public virtual CPointFinderInterface PointFinder
    {
      // The assigned value is discarded; this controller stores no point finder.
      set { }
    }

    //***********************************************************************
    public virtual ISensor Sensor
    {
      get
      {
        return _Sensor;
      }
      set
      {
        _Sensor = value;
      }
    }

    //***********************************************************************
    public virtual bool IsSensorAccessible
    {
      get
      {
        return true;
      }
    }

    //***********************************************************************
    public virtual bool IsDistEnabled
    {
      get
      {
        return true;
      }
    }

    //***********************************************************************
    public bool CompensatorMessagesEnabled
    {
      get
      {
        return true;
      }
    }

    //***********************************************************************
    public virtual CCommonSliderValues CommonSliderValues
    {
      set
      {
        _CommonSliderValues = value;
      }
    }

    //***********************************************************************
    public virtual CSpecialControllerManager SpecialControllerManager
    {
      set
      {
        _SpecialControllerManager = value;
      }
    }

    //***********************************************************************
    public Boolean IsStationingRunning
    {
      set
      {
        _IsStationingRunning = value;
        // Tool enabling is refreshed right after the flag changes.
        UpdateToolState();
      }
    }

    //***********************************************************************
    //Protected
    //***********************************************************************
    protected ISensor _Sensor;
    // App state

    protected CAppTool[] Tools;
    /// <summary>
    /// The queue on which the tool actions and the public Start, Add and Replace methods schedule
    /// their work. It is created in the constructor with OnWorkItemError as its error callback and
    /// is shut down by ExitInstance.
    /// </summary>
    protected IWorkItemQueue WorkItemQueue;
    /// <summary>
    /// May be null. Change it only through the MeasurementFile setter, so the view handler and the
    /// application id stay consistent.
    /// </summary>
    protected CMeasurementFile _MeasurementFile;
    protected CCommonSliderValues _CommonSliderValues;
    /// <summary>
    /// Injected through the SpecialControllerManager setter. IsEditingAllowed treats null as
    /// unrestricted editing.
    /// </summary>
    protected CSpecialControllerManager _SpecialControllerManager;
    protected Boolean _IsStationingRunning = false;

    // Child app
    protected IAppChildController ChildController;
    /// <summary>
    /// Created in the constructor with this controller and the work queue. Its open-sequence state
    /// drives IsLocked, Unlock, the tool actions and several enable checks.
    /// </summary>
    protected CSequenceController _SequenceController;

    // Displayed measurements
    protected CTemporaryLine _ProposedLine;
    protected ITransformation3DTo2D _Projection;
    /// <summary>
    /// Holds the six observed results from InitResultList. SetResults fills in each entry's Result.
    /// </summary>
    protected List<CObservedResult> _ObservedResults;

    // Log
    protected ILog _Logger;


    //***********************************************************************
    //Private
    //***********************************************************************
    private const String _ToolImagePath = "./images/app/disto/tool";
    private const String _ResultImagePath = "./images/app/disto/result";

    /// <summary>
    /// View callback supplied by SetModelChangedHandler. It is subscribed to ModelChanged of the
    /// current file and is also invoked directly on every attach.
    /// </summary>
    private CMeasurementFile.ModelChangedHandler _ViewUpdater;
    /// <summary>
    /// Set to true by AttachMeasurementFile when the handler is subscribed, and to false by
    /// DetachMeasurementFile.
    /// </summary>
    private bool _ViewAttached;
    /// <summary>
    /// Supplies the zoom choices and the index lookup used by ChangeZoomMultiplicator.
    /// </summary>
    private readonly CSliderValues _SliderValues;
    private Boolean _BaseLineAssistantShown;
    /// <summary>
    /// When false, GetSnappedPoint uses a snap radius of 0. It is changed through SetSnapActive.
    /// </summary>
    private Boolean _SnapActive;
    /// <summary>
    /// Together with _ProgressSyncObj, this tracks the single busy popup that ShowBusy opens and
    /// HideBusy closes. The two calls must stay paired.
    /// </summary>
    private CObservedProgress _Progress;
    private SyncObject<CMessageResult> _ProgressSyncObj;

    //***********************************************************************
    public CDistoController()
    {
      _Logger = LogManager.GetLogger(EPackages.Application.ToString());
      // The queue has to exist before the sequence controller and InitTools, because both receive
      // it.
      WorkItemQueue = new CWorkItemQueue(this.ApplicationID, OnWorkItemError, _Logger);
      _SequenceController = new CSequenceController(this, WorkItemQueue);
      _SliderValues = new CSliderValues();
      // Snapping starts enabled.
      _SnapActive = true;
      // Result list
      InitResultList();

      // Init tools
      InitTools();
      _BaseLineAssistantShown = false;
    }

    //***********************************************************************
    public Boolean IsSpecialControllerWaitingForMeasurement()
    {
      // True when the special controller manager reports a controller that is waiting for a
      // measurement.
      return (_SpecialControllerManager.GetControllerWaitingForMeasurement() != null);
    }

    //***********************************************************************
    public void SetWaitingForMeasurement(Image p_OnIcon, Image p_OffIcon)
    {
      // Sends the on and off icons in a dist-measurement-state message and synchronizes on the
      // result before returning. ClearWaitingForMeasurement sends the matching reset message the
      // same way.
      CMessageSetDistMeasurementState msg = new CMessageSetDistMeasurementState(this, p_OnIcon, p_OffIcon);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
    }

    //***********************************************************************
    public void ClearWaitingForMeasurement()
    {
      CMessageResetDistMeasurementState msg = new CMessageResetDistMeasurementState(this);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
    }

    //***********************************************************************
    public virtual void SetModelChangedHandler(CMeasurementFile.ModelChangedHandler p_Handler)
    {
      // Stores the handler, then attaches it to the current file if there is one. The attach step
      // also invokes the handler once, so the view redraws immediately.
      _ViewUpdater = p_Handler;
      AttachMeasurementFile();
    }

    //***********************************************************************
    protected void AttachMeasurementFile()
    {
      // The handler is subscribed only when both a file and a handler exist. DetachMeasurementFile
      // uses the same condition, so a handler set while there is no file is only invoked.
      if (_MeasurementFile != null && _ViewUpdater != null)
      {
        _MeasurementFile.ModelChanged += _ViewUpdater;
        _ViewAttached = true;
      }

      if (_ViewUpdater != null)
      {
        // Passes this controller to the handler.
        _ViewUpdater(this);
      }
    }

    //***********************************************************************
    protected void DetachMeasurementFile()
    {
      if (_MeasurementFile != null && _ViewUpdater != null)
      {
        // Must run before _MeasurementFile is reassigned, as the MeasurementFile setter does, so
        // the handler is removed from the file it was added to.
        _MeasurementFile.ModelChanged -= _ViewUpdater;
        _ViewAttached = false;
      }
    }

    //***********************************************************************
    public void StartCalculator(object p_Result)
    {
      // Queues InvokeCalculator under the name Calculator, with p_Result as its state.
      WorkItemQueue.QueueWorkItem("Calculator", InvokeCalculator, p_Result);
    }

    //***********************************************************************
    private void InvokeCalculator(object p_State)
    {
      try
      {
        // Opens the calculator popup with a start value of 0.0 and synchronizes on the result.
        CPopupCalculator msg = new CPopupCalculator(this, "popups.calculator", 0.0);
        SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
        result.Synchronize();
      }
      catch (CExceptionNotImplemented error)
      {
        // A not-implemented error carries a function description, which is shown together with the
        // error id. Other ExceptionError cases show only the id.
        SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage(error.ExceptionID, error.FunctionDescription);
        result.Synchronize();
      }
      catch (ExceptionError error)
      {
        SyncObject<CMessageResult> result = CDispatcher.Instance.SendErrorMessage(error.ExceptionID);
        result.Synchronize();
      }
    }


    //***********************************************************************
    public void StartChangeZoomMultiplicator(Double p_CurrentZoomMultiplicator, Boolean p_ZoomAll)
    {
      // Work items take a single state object, so both arguments are packed into an object array.
      // ChangeZoomMultiplicator unpacks them by position.
      WorkItemQueue.QueueWorkItem("Change zoom", ChangeZoomMultiplicator, new object[] { p_CurrentZoomMultiplicator, p_ZoomAll });
    }

    //***********************************************************************
    public void ChangeZoomMultiplicator(object p_State)
    {
      // Extract values from state
      object[] parametersArray = (object[])p_State;
      // These casts assume the layout built by StartChangeZoomMultiplicator: index 0 holds a
      // Double and index 1 a Boolean.
      Double currentZoomMultiplicator = (Double)parametersArray[0];
      Boolean zoomAll = (Boolean)parametersArray[1];

      CTaggedValueCollection zooms = _SliderValues.GetZoomMultiplicators();
      // Slider entry 0 stands for zoom all. Otherwise the entry that matches the current
      // multiplicator is preselected.
      Int32 index = zoomAll ? 0 : _SliderValues.GetZoomMultiplicatorIndex(currentZoomMultiplicator);
      CPopupSlider msg = new CPopupSlider(this, CPopupId.Slider_ZoomPlotSection, index, zooms);

      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
      CMessageResultSlider result2 = (CMessageResultSlider)result.Result;
      if (result2.IsValid)
      {
        // Choosing entry 0 means zoom all with a multiplicator of 1.0; any other entry sends that
        // entry's value with zoomAll false. Example: choosing index 2 calls
        // SetZoomMultiplicator(zooms.TaggedValues[2].Value, false). An invalid slider result
        // changes nothing.
        zoomAll = result2.Value == 0;
        Double multiplicator = zoomAll ? 1.0 : zooms.TaggedValues[result2.Value].Value;
        SetZoomMultiplicator(multiplicator, zoomAll);
      }
    }

    //***********************************************************************
    public void ResetZoomMultiplicatorAsync()
    {
      // Queues a reset. The state is null because ResetZoomMultiplicator ignores it.
      WorkItemQueue.QueueWorkItem("ResetZoom", ResetZoomMultiplicator, null);
    }

    //***********************************************************************
    public void ResetZoomMultiplicator(object p_State)
    {
      // A reset means a multiplicator of 1.0 without zoom all.
      SetZoomMultiplicator(1.0, false);
    }

    //***********************************************************************
    private void SetZoomMultiplicator(Double p_Multiplicator, Boolean p_ZoomAll)
    {
      CMessageChangeZoomMultiplicator msg = new CMessageChangeZoomMultiplicator(this, p_Multiplicator, p_ZoomAll);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
    }

    //***********************************************************************
    public virtual CProjectedMeasurementCollection GetProjectedMeasurements()
    {
      CProjectedMeasurementCollection projectedMeasurements;

      // Never returns null. With no file, or when an exception is thrown while projecting, the
      // result is an empty collection.
      if (_MeasurementFile == null)
      {
        projectedMeasurements = new CProjectedMeasurementCollection();
      }
      else
      {
        try
        {
          // The projection is set on the file first, so ProjectedMeasurements reflects the current
          // _Projection.
          _MeasurementFile.SetProjection(_Projection);
          projectedMeasurements = _MeasurementFile.ProjectedMeasurements;
        }
        catch
        {
          projectedMeasurements = new CProjectedMeasurementCollection();
        }
      }

      return projectedMeasurements;
    }

    //***********************************************************************
    public void AddLineFromActivePoint(List<CPoint> p_SnappedPoints)
    {
      // Queues the object-state overload with the snapped points, so the line is added on the work
      // queue.
      WorkItemQueue.QueueWorkItem("AddLineFromActivePoint", AddLineFromActivePoint, p_SnappedPoints);
    }

    //***********************************************************************
    private void AddLineFromActivePoint(object p_State)
    {
      List<CPoint> p_SnappedPoints = (List<CPoint>)p_State;
      // Nothing happens when there is no active point, or when the active point is itself among
      // the snapped points.
      if ((ActivePoint != null) && (!p_SnappedPoints.Contains(ActivePoint)))
      {
        // A single snapped point is used directly. With several, the user picks one, and a cancel
        // yields null, which ends the operation.
        CPoint pointToBeConnected = (p_SnappedPoints.Count > 1) ? UserAskSnappedPlotPoint(p_SnappedPoints) : p_SnappedPoints[0];
        if (pointToBeConnected != null)
        {
          // Looks for an existing line between the two points, passing true through to the file.
          // If one exists, an advice is shown and no duplicate line is added.
          CLine line = _MeasurementFile.Measurements.GetLine(ActivePoint, pointToBeConnected, true);
          if (line != null)
          {
            CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_LineAlreadyExists);
          }
          else
          {
            // The busy popup wraps the add; ShowBusy and HideBusy must stay paired.
            ShowBusy();
            AddLineFromActivePoint(pointToBeConnected);
            HideBusy();
            UpdateActiveElements();
          }
        }
      }
    }

    //***********************************************************************
    protected virtual void AddLineFromActivePoint(CPoint p_EndPoint)
    {
      // Builds a new line from the active point to p_EndPoint, adds it, then asks the file to
      // activate its last activable element.
      CLine line = new CLine(ActivePoint, p_EndPoint);
      _MeasurementFile.AddMeasurement(line);
      _MeasurementFile.ActivateLast(IsNotActivable);
    }

    //***********************************************************************
    private CPoint UserAskSnappedPlotPoint(List<CPoint> p_SnappedPoints)
    {
      CPoint pointSelected = null;

      //----------------
      CSnapPopup dialog = new CSnapPopup(this, p_SnappedPoints);
      SyncObject<CMessageResult> sync;
      // Shows the snap list popup and synchronizes on the chosen entry.
      sync = CDispatcher.Instance.SendMessageAsync(dialog);
      sync.Synchronize();
      CMessageResultList response = (CMessageResultList)sync.Result;
      // The response text is either the cancel entry or a point's short id. The point whose
      // GetShortId equals that text is returned, or null if the user cancelled or nothing matches.
      if (response.Result.Text != "popups.4060.list_snap_cancel")
      {
        pointSelected = p_SnappedPoints.Find(p_Point => p_Point.GetShortId() == response.Result.Text);
      }

      return pointSelected;
    }

    //***********************************************************************
    public virtual Boolean IsDraggingAllowed(CLine p_Line)
    {
      // Dragging requires editing to be allowed and no open sequence. The line argument is not
      // consulted.
      return IsEditingAllowed() && OpenMeasurementBuilder == null;
    }

    //***********************************************************************
    public void ReplaceActiveLine(List<CPoint> p_SnappedPoints)
    {
      WorkItemQueue.QueueWorkItem("ReplaceActiveLine", ReplaceActiveLine, p_SnappedPoints);
    }

    //***********************************************************************
    private void ReplaceActiveLine(object p_State)
    {
      List<CPoint> p_SnappedPoints = (List<CPoint>)p_State;
      CLine line = ActiveMeasurement as CLine;
      // Proceeds only for an active line whose start point and end point are both absent from the
      // snapped points.
      if ((line != null) && !p_SnappedPoints.Contains(line.StartPoint) && !p_SnappedPoints.Contains(line.EndPoint))
      {
        CPoint newPoint = null;
        // Asks for confirmation first when the line is embedded in a sequence, an area volume or a
        // scan. If the user declines, newPoint stays null and nothing is replaced.
        if (CheckDeleteEmbeddedLine(line))
        {
          newPoint = (p_SnappedPoints.Count > 1) ? UserAskSnappedPlotPoint(p_SnappedPoints) : p_SnappedPoints[0];
        }

        if (newPoint != null)
        {
          // The three out lines are discarded here; derived classes can call the protected
          // overload to receive them.
          ReplaceActiveLine(newPoint, out _, out _, out _);
        }
      }
    }

    //***********************************************************************
    protected virtual void ReplaceActiveLine(CPoint p_ToPoint, out CLine p_LineAdded1, out CLine p_LineAdded2, out CLine p_LineDeleted)
    {
      CLine line = ActiveMeasurement as CLine;
      // Guards against replacing a line with one of its own endpoints. In that case all out values
      // are null and the file is not touched; otherwise the file's ReplaceLine fills in two added
      // lines and one deleted line.
      if (line != null && !line.StartPoint.Equals(p_ToPoint) && !line.EndPoint.Equals(p_ToPoint))
      {
        _MeasurementFile.ReplaceLine((CLine)ActiveMeasurement, p_ToPoint, out p_LineAdded1, out p_LineAdded2, out p_LineDeleted);
        _MeasurementFile.ActivateLast(IsNotActivable);
        UpdateActiveElements();
      }
      else
      {
        p_LineAdded1 = null;
        p_LineAdded2 = null;
        p_LineDeleted = null;
      }
    }

    //***********************************************************************
    public virtual Boolean MeasurementSelected(CMeasurement p_Measurement)
    {
      // The file decides whether the measurement can be selected, using the IsNotActivable filter.
      // Active elements are refreshed only when the selection succeeded.
      Boolean retVal = _MeasurementFile.SelectMeasurement(p_Measurement, IsNotActivable);
      _Logger.Debug(String.Format("Select measurement {0}, selected={1}, active point={2} measurement={3}", p_Measurement, retVal, _MeasurementFile.ActivePoint, _MeasurementFile.ActiveMeasurement));
      if (retVal)
      {
        UpdateActiveElements();
      }
      return retVal;
    }

    //***********************************************************************
    public virtual void DimensionTextRectSelected()
    {
      // ignore, only valid for areavol and circle
    }

    //***********************************************************************
    public virtual void HandleRightClick(CMeasurement p_Measurement)
    {
      // nop
    }

    //***********************************************************************
    public virtual void ToolAdd()
    {
      // With no open sequence, the active measurement starts a new add sequence. During an open
      // sequence, an active line is added line-wise and any other active measurement is cast to
      // CSequence and added as a sub-sequence. Nothing happens when nothing is active.
      if (ActiveMeasurement != null)
      {
        if (!_SequenceController.IsSequenceOpen)
        {
          _SequenceController.StartSequence(ActiveMeasurement, ESequenceOperation.eAdd);
        }
        else
        {
          if (ActiveMeasurement is CLine)
          {
            _SequenceController.AddLineAndContinue((CLine)ActiveMeasurement, ESequenceOperation.eAdd);
          }
          else
          {
            _SequenceController.AddSequenceAndContinue((CSequence)ActiveMeasurement, ESequenceOperation.eAdd);
          }
        }
        UpdateActiveElements();
      }
    }

    //***********************************************************************
    public virtual void ToolSubtract()
    {
      if (ActiveMeasurement != null)
      {
        if (!_SequenceController.IsSequenceOpen)
        {
          // Works the same way as ToolAdd, but with the subtract operation.
          _SequenceController.StartSequence(ActiveMeasurement, ESequenceOperation.eSubtract);
        }
        else
        {
          if (ActiveMeasurement is CLine)
          {
            _SequenceController.AddLineAndContinue((CLine)ActiveMeasurement, ESequenceOperation.eSubtract);
          }
          else
          {
            _SequenceController.AddSequenceAndContinue((CSequence)ActiveMeasurement, ESequenceOperation.eSubtract);
          }
        }
        UpdateActiveElements();
      }
    }

    //***********************************************************************
    public virtual void ToolGenerateResult()
    {
      // Without an open sequence, this commits the proposed line, if there is one, as a new CLine.
      // With an open sequence, it closes the sequence around the active measurement. Both paths
      // then activate the last activable element.
      if (!_SequenceController.IsSequenceOpen)
      {
        // add proposed line
        if (_ProposedLine != null)
        {
          // A copy of the temporary line is added. _ProposedLine is rebuilt by
          // UpdateActiveElements below.
          CLine line = new CLine(_ProposedLine);
          _MeasurementFile.AddMeasurement(line);
        }

      }
      else
      {
        _SequenceController.CloseSequence(ActiveMeasurement);
      }
      _MeasurementFile.ActivateLast(IsNotActivable);
      UpdateActiveElements();
    }

    //***********************************************************************
    public virtual void ToolMovePrev()
    {
      // Moves activation back, using IsNotActivable as the filter. ToolMoveNext moves forward the
      // same way.
      _MeasurementFile.ActivatePrev(IsNotActivable);
      UpdateActiveElements();
    }

    //***********************************************************************
    public virtual void ToolMoveNext()
    {
      _MeasurementFile.ActivateNext(IsNotActivable);
      UpdateActiveElements();
    }

    //***********************************************************************
    public virtual void ToolAreaVol()
    {
      // Asks the framework to open the AREAVOL application and synchronizes on the request.
      CMessageOpenApplication msg = new CMessageOpenApplication(this, "AREAVOL");
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
    }

    //***********************************************************************
    protected virtual void ToolCutLine()
    {
      // Deletes the active line without suppressing notifications.
      CutLine(false);
    }

    //***********************************************************************
    protected virtual void ToolUndoRedo()
    {

      // Tools[8] is locked exactly when the file can redo (see GetIsLockedUndoRedo). So this one
      // tool redoes in that state and undoes otherwise.
      if (Tools[8].Locked)
      {
        Redo();
      }
      else
      {
        Undo();
      }

      UpdateActiveElements();
    }

    //***********************************************************************
    protected virtual void ToolClear()
    {
      // Works out what may be cleared and passes it to the clear popup as flags. The response text
      // then selects one of the branches below.
      Boolean enableCutLine = GetEnableCutLine();
      Boolean isActivePoint = (ActivePoint != null);
      Boolean isUsedInCircle = ((ActiveMeasurement is CCircle) || ((ActivePoint != null) && _MeasurementFile.IsUsedInCircle(ActivePoint)));

      // The last flag is true for scans and projection set-outs, which are removed by the same
      // branch as sequences.
      CClearPopup dialog = new CClearPopup(this, "clear.clear", isActivePoint, enableCutLine, isUsedInCircle, ActiveMeasurement is CSequence, false, false, ActiveMeasurement is CScan || ActiveMeasurement is CProjectionSetOut);
      SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(dialog);
      sync.Synchronize();
      CMessageResultList response = (CMessageResultList)sync.Result;
      if (response.Result.Text == "popups.4100.list_clear_line")
      {
        // delete line
        ToolCutLine();
      }
      else if (response.Result.Text == "popups.4100.list_clear_point")
      {
        // delete point
        ClearPoint();
      }
      else if (response.Result.Text == "popups.4100.list_clear_circle")
      {
        // delete circle
        CCircle circle = ActiveMeasurement as CCircle;
        // When a point is active instead of a circle, the circle that uses that point is looked
        // up.
        if (circle == null)
        {
          circle = _MeasurementFile.FindCircle(ActivePoint);
        }
        if (circle != null)
        {
          // After the deletion, activation moves back to the previous activable element.
          _MeasurementFile.DeleteMeasurement(circle, false);
          _MeasurementFile.ActivatePrev(IsNotActivable);
          UpdateActiveElements();
        }
      }
      else if ((response.Result.Text == "popups.4100.list_clear_sequence") ||
              (response.Result.Text == "popups.4100.list_clear_scan"))
      {
        // delete sequence
        if (ActiveMeasurement is CSequence || ActiveMeasurement is CScan || ActiveMeasurement is CProjectionSetOut)
        {
          // Only a sequence, scan or projection set-out is deleted in this branch; any other
          // active measurement is left in place.
          _MeasurementFile.DeleteMeasurement(ActiveMeasurement, false);
          _MeasurementFile.ActivatePrev(IsNotActivable);
          UpdateActiveElements();
        }
      }
    }

    //***********************************************************************
    public virtual void Activate(Boolean p_MeasurementApplicationChanged)
    {

      // The file is stamped with this application's id only when the active application has
      // changed.
      if (p_MeasurementApplicationChanged)
      {
        if (_MeasurementFile != null)
        {
          _MeasurementFile.ApplicationId = MeasurementFileApplicationID;
        }
      }

      // App must update active items on activation
      UpdateActiveElements();
    }

    //***********************************************************************
    public virtual void Deactivate()
    {
      // nop
    }

    //***********************************************************************
    public virtual void Close()
    {
      // nop
    }

    //***********************************************************************
    public virtual Boolean Unlock(Boolean p_Force)
    {
      // Returns true only when an open sequence was aborted. Without an open sequence, nothing is
      // asked and false is returned.
      Boolean wasActive = false;

      if (_SequenceController.IsSequenceOpen)
      {
        // A forced unlock aborts without asking. Otherwise the user must confirm cancelling the
        // sequence, and any answer other than OK keeps it open.
        if (p_Force)
        {
          _SequenceController.AbortSequence();
          wasActive = true;
          UpdateToolState();
        }
        else
        {
          CMessageResultConfirm result = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_CancelSequence);
          if (result.Result == EResultConfirm.eOk)
          {
            _SequenceController.AbortSequence();
            wasActive = true;
            UpdateToolState();
          }
        }
      }

      return wasActive;
    }

    //***********************************************************************
    public virtual void ExitInstance()
    {
      // Shuts down the work queue created in the constructor.
      WorkItemQueue.Shutdown();
    }

    //***********************************************************************
    public virtual CAppTool[] GetAppTools()
    {
      // The child controller's tools take precedence when it returns a non-null array. Otherwise
      // this controller's own array is returned.
      if (ChildController != null)
      {
        CAppTool[] tools = ChildController.GetAppTools();
        if (tools != null)
        {
          return tools;
        }
      }
      return Tools;
    }

    //***********************************************************************
    public virtual Boolean ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
    {
      // ignore, return false to indicate that key message not handled here
      return false;
    }

    //***********************************************************************
    public virtual Boolean ProcessDistResponse(IResponse p_Response)
    {
      // Treats the response result as a sensor point and adds it as a manual measurement with zero
      // offset, connected to the active point. Always reports the response as handled.
      CSensorPoint sensorPoint = (CSensorPoint)p_Response.Result;
      AddSensorPointWithLine(sensorPoint, EMeasurementKind.Manual, 0.0);
      return true;
    }

    //***********************************************************************
    public virtual CDimension2D GetSketchDimension(CProjectedMeasurementCollection p_ProjectedMeasurements, ITransformation3DTo2D p_Projection, CSensorLocation p_SensorLocation, Boolean p_IsCloudPointSelectable, Boolean p_IncludeAllMeasurements)
    {
      CDimension2D dimension = p_ProjectedMeasurements.GetDimension2D(p_Projection, p_IncludeAllMeasurements);
      // When there is a sensor location, its extent under the same projection is combined with the
      // measurements' extent using CDimension2D's + operator.
      dimension = p_SensorLocation == null ? dimension : dimension + p_SensorLocation.GetDimension2D(p_Projection);
      return dimension;
    }

    //***********************************************************************
    public virtual Boolean ProcessBuilderCompleted(CMeasurementBuilder p_Builder)
    {
      Boolean res = false;

      // Only hidden-point builders are handled here; any other builder returns false.
      CHiddenPointBuilder builder = p_Builder as CHiddenPointBuilder;
      if (builder != null)
      {

        CSensorPoint sensorPoint = builder.ToSensorPoint();
        EMeasurementKind kind = builder.MeasurementKind;
        double offset = builder.RulerOffset;
        // The point, the kind and the offset are read before the builder is destroyed, because
        // they are still needed afterwards.
        _MeasurementFile.DestroyBuilder(p_Builder);

        AddSensorPointWithLine(sensorPoint, kind, offset);
        res = true;
      }
      return res;    // handled
    }

    //***********************************************************************
    protected ESnapPointAction GetSnappedPoint(CSensorPoint p_SensorPoint, out CPoint p_SnappedPoint)
    {
      // snap
      p_SnappedPoint = null;
      // With snapping off, the radius is 0. Points are looked up around the sensor point relative
      // to the file's current sensor location.
      double snapRadius = _SnapActive ? _CommonSliderValues.GetSnapRadius() : 0;
      List<CPair<CPoint, double>> snappedPoints = _MeasurementFile.Measurements.GetSnappedPoints(p_SensorPoint, snapRadius, _MeasurementFile.CurrentSensorLocation);
      // No candidates gives CreateNewPoint. A single candidate is confirmed by the user: OK snaps
      // to it, any other answer creates a new point. Several candidates are listed: the new entry
      // gives CreateNewPoint, cancel gives Cancel, and any other entry snaps to the matching
      // point.
      if (snappedPoints != null && snappedPoints.Count > 0)
      {
        // there are already points inside the snap radius
        // handle snap
        if (snappedPoints.Count == 1)
        {
          // single point, ask
          CPopupConfirm dialog = new CPopupConfirm(this, CPopupId.Confirm_SnapRadius);
          SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(dialog);
          sync.Synchronize();
          if (((CMessageResultConfirm)sync.Result).Result == EResultConfirm.eOk)
          {
            p_SnappedPoint = snappedPoints[0].First;
          }
          else
          {
            return ESnapPointAction.CreateNewPoint;
          }
        }
        else
        {
          // multiple points, offer selection
          CSnapPopup dialog = new CSnapPopup(this, snappedPoints);
          SyncObject<CMessageResult> sync;
          sync = CDispatcher.Instance.SendMessageAsync(dialog);
          sync.Synchronize();
          CMessageResultList response = (CMessageResultList)sync.Result;
          if (response.Result.Text == "popups.4060.list_snap_new")
          {
            // point to be added
            return ESnapPointAction.CreateNewPoint;
          }
          else if (response.Result.Text == "popups.4060.list_snap_cancel")
          {
            return ESnapPointAction.Cancel;
          }
          else
          {
            // Only the start of the response text, as long as the candidate's short id, is
            // compared. Example: for a short id of length 3, the first three characters of the
            // text must equal it.
            CPair<CPoint, double> pair = snappedPoints.Find(p => p != null && p.First.GetShortId() == response.Result.Text.Substring(0, p.First.GetShortId().Length));
            p_SnappedPoint = pair.First;
          }
        }
      }
      else
      {
        // no point in snap radius
        return ESnapPointAction.CreateNewPoint;
      }

      return ESnapPointAction.UseSnapPoint;
    }

    //***********************************************************************
    protected void AddSensorPointWithLine(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, Double p_Offset)
    {
      // Connects to the current active point and shows an advice if that line already exists.
      AddSensorPointWithLine(p_SensorPoint, ActivePoint, p_MeasurementKind, p_Offset, true);
    }

    //***********************************************************************
    protected void AddSensorPointWithLine(CSensorPoint p_SensorPoint, CPoint p_PointToBeConnected, EMeasurementKind p_MeasurementKind, Double p_Offset, Boolean p_NotifyExistingLine)
    {
      CPoint snappedPoint;
      // The snap decision may open popups. A Cancel leaves the file unchanged and skips
      // UpdateActiveElements.
      ESnapPointAction action = GetSnappedPoint(p_SensorPoint, out snappedPoint);
      if (action == ESnapPointAction.CreateNewPoint)
      {
        // no close points -> add new
        _MeasurementFile.AddSensorMeasurementWithLine(p_SensorPoint, p_MeasurementKind, p_Offset, p_PointToBeConnected, _Sensor.SensorData.SerialNumber);
        _MeasurementFile.ActivateLast(IsNotActivable);
      }
      else if (action == ESnapPointAction.UseSnapPoint)
      {
        // point selected, snap
        CLine addedLine;
        // add existing point, insert line if necessary
        if (!_MeasurementFile.AddSnappedPointWithLine(snappedPoint, p_PointToBeConnected, out addedLine))
        {
          // A false result from AddSnappedPointWithLine triggers the advice that the line already
          // exists. The advice goes through the work queue and is not waited for.
          if (p_NotifyExistingLine)
          {
            CPopupHelper.ShowAdviceAsync(WorkItemQueue, this, CPopupId.Advice_LineAlreadyExists);
          }
        }

        // Activates the newly added line when there is one; otherwise the last activable element.
        if (addedLine != null)
        {
          _MeasurementFile.ActivateMeasurement(addedLine, IsNotActivable);
        }
        else
        {
          _MeasurementFile.ActivateLast(IsNotActivable);
        }
      }

      if (action != ESnapPointAction.Cancel)
      {
        UpdateActiveElements();
      }
    }

    //***********************************************************************
    protected void AddSensorPointWithoutLine(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, Double p_Offset)
    {
      CPoint snappedPoint;
      ESnapPointAction action = GetSnappedPoint(p_SensorPoint, out snappedPoint);
      if (action == ESnapPointAction.CreateNewPoint)
      {
        // no close points -> add new
        _MeasurementFile.AddSensorMeasurementWithoutLine(p_SensorPoint, p_MeasurementKind, p_Offset, this.Sensor.SensorData.SerialNumber);
        _MeasurementFile.ActivateLast(IsNotActivable);
      }
      else if (action == ESnapPointAction.UseSnapPoint)
      {
        // point selected, snap
        _MeasurementFile.ActivateMeasurement(snappedPoint, IsNotActivable);
      }

      if (action != ESnapPointAction.Cancel)
      {
        UpdateActiveElements();
      }
    }

    //***********************************************************************
    public virtual void UpdateToolState()
    {
      // The child controller updates its own tools first. This controller's array is then updated
      // as well, even when GetAppTools returns the child's tools.
      if (ChildController != null)
      {
        ChildController.UpdateToolState();
      }


      // The slots follow InitTools: 0 add, 1 subtract, 2 generate result, 3 previous, 4 next, 5
      // area volume, 8 undo/redo, 9 clear. Slots 6 and 7 are null and are not touched here.
      Tools[0].Enabled = GetEnableSumSubtract();
      Tools[1].Enabled = GetEnableSumSubtract();
      Tools[2].Enabled = GetEnableGenerateResult();
      Tools[3].Enabled = GetEnablePrev();
      Tools[4].Enabled = GetEnableNext();
      Tools[5].Enabled = GetEnableAreaVol();
      // The lock must reflect redo availability, so ToolUndoRedo picks between redo and undo
      // correctly.
      Tools[8].Locked = GetIsLockedUndoRedo();
      Tools[8].Enabled = GetEnableUndoRedo();
      Tools[9].Enabled = GetEnableClear();
    }

    //***********************************************************************
    public void SetChildController(IAppChildController p_Controller)
    {
      // After the switch, tool states are refreshed and a tools-changed message is sent, so
      // listeners can read GetAppTools again.
      ChildController = p_Controller;
      UpdateToolState();
      NotifyToolsChanged();
    }

    //***********************************************************************
    private void InitResultList()
    {
      // Creates six results whose ids SetResults matches against the ResultID of evaluated
      // results. Icons are loaded from _ResultImagePath.
      _ObservedResults = new List<CObservedResult>()
        {       
          new CObservedResult("DISTSLOPE", CImageLoader.Load(_ResultImagePath, "distslope.png"), EResultValueType.eDistance),
          new CObservedResult("DISTHOR", CImageLoader.Load(_ResultImagePath, "disthor.png"), EResultValueType.eDistance),
          new CObservedResult("DISTVERT", CImageLoader.Load(_ResultImagePath, "distvert.png"), EResultValueType.eDistance),
          new CObservedResult("ANGLELEFT", CImageLoader.Load(_ResultImagePath, "angleleft.png"), EResultValueType.eAngle),
          new CObservedResult("ANGLERIGHT", CImageLoader.Load(_ResultImagePath, "angleright.png"), EResultValueType.eAngle),
          new CObservedResult("SLOPE", CImageLoader.Load(_ResultImagePath, "tilt.png"), EResultValueType.eSlope)
        };
    }

    //***********************************************************************
    public void SetResults()
    {
      // Update result list
      List<CResult> evaluatedResults = new List<CResult>();
      // The active measurement takes priority over the active point. With neither, the list stays
      // empty, so every observed result is set to null.
      if (ActiveMeasurement != null)
      {
        evaluatedResults = ActiveMeasurement.GetResults(_MeasurementFile.Measurements, _Projection);
      }
      else if (ActivePoint != null)
      {
        evaluatedResults = ActivePoint.GetResults(_MeasurementFile.Measurements, _Projection);
      }

      foreach (CObservedResult observed in _ObservedResults)
      {
        // Find returns null when no evaluated result has a matching id, which clears that entry.
        observed.Result = evaluatedResults.Find(p_Result => p_Result.ResultID == observed.ResultID);
      }
    }

    //***********************************************************************
    protected void SetSnapActive(Boolean p_Active)
    {
      _SnapActive = p_Active;
    }

    //***********************************************************************
    private Boolean CheckDeleteEmbeddedLine(CMeasurement p_Measurement)
    {
      Boolean delete = true;
      // Outside ROOMSCAN, a measurement used in a sequence or an area volume needs one
      // confirmation; otherwise, a measurement in a scan or surface scan needs another. Only an
      // explicit cancel blocks the deletion.
      if (_MeasurementFile.ApplicationId != "ROOMSCAN" && (_MeasurementFile.IsUsedInSequence(p_Measurement) || _MeasurementFile.IsUsedInAreaVol(p_Measurement)))
      {
        CPopupConfirm dialog1 = new CPopupConfirm(this, CPopupId.Confirm_DeleteEmbeddedMeasurement);
        SyncObject<CMessageResult> sync3 = CDispatcher.Instance.SendMessageAsync(dialog1);
        sync3.Synchronize();
        if (((CMessageResultConfirm)sync3.Result).Result == EResultConfirm.eCancel)
        {
          delete = false;
        }
      }
      else
      {
        if (_MeasurementFile.IsUsedInScan(p_Measurement) || _MeasurementFile.IsUsedInSurfaceScan(p_Measurement))
        {
          CPopupConfirm dialog2 = new CPopupConfirm(this, CPopupId.Confirm_DeleteLineOfScan);
          SyncObject<CMessageResult> sync3 = CDispatcher.Instance.SendMessageAsync(dialog2);
          sync3.Synchronize();
          if (((CMessageResultConfirm)sync3.Result).Result == EResultConfirm.eCancel)
          {
            delete = false;
          }
        }
      }
      return delete;
    }

    //***********************************************************************
    protected void CutLine(Boolean p_SuppressNotification)
    {
      if (ActiveMeasurement is CLine)
      {
        // Stops if the user cancelled the embedded-line confirmation.
        if (!CheckDeleteEmbeddedLine(ActiveMeasurement))
        {
          return;
        }

        ShowBusy();
        // After the deletion, the previous element is activated. If that leaves nothing active,
        // the next one is tried, so a selection remains whenever any activable element is left.
        MeasurementFile.DeleteMeasurement(ActiveMeasurement, p_SuppressNotification);
        ToolMovePrev();
        if (ActiveMeasurement == null && ActivePoint == null)
        {
          ToolMoveNext();
        }
        UpdateActiveElements();
        HideBusy();
      }
    }

    //***********************************************************************
    protected virtual void ClearPoint()
    {
      // check if used in airplane or road scan
      if (_MeasurementFile.IsUsedInScan(ActivePoint) || (_MeasurementFile.IsUsedInSurfaceScan(ActivePoint)))
      {
        // Scan membership is checked first. The sequence and area-volume check runs only when the
        // point is in no scan, and it is skipped for ROOMSCAN files. A cancel in either popup ends
        // the method before anything is deleted.
        CPopupConfirm dialog = new CPopupConfirm(this, CPopupId.Confirm_DeletePointOfScan);
        SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(dialog);
        sync.Synchronize();
        if (((CMessageResultConfirm)sync.Result).Result == EResultConfirm.eCancel)
        {
          return;
        }
      }
      // check if used in sequence or areavol
      else if (_MeasurementFile.ApplicationId != "ROOMSCAN" && (_MeasurementFile.IsUsedInSequence(ActivePoint) || _MeasurementFile.IsUsedInAreaVol(ActivePoint)))
      {
        CPopupConfirm dialog = new CPopupConfirm(this, CPopupId.Confirm_DeleteEmbeddedMeasurement);
        SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(dialog);
        sync.Synchronize();
        if (((CMessageResultConfirm)sync.Result).Result == EResultConfirm.eCancel)
        {
          return;
        }
      }

      ShowBusy();
      // Deletes the active point, then activates the previous activable element.
      _MeasurementFile.DeletePoint(ActivePoint);
      _MeasurementFile.ActivatePrev(IsNotActivable);
      UpdateActiveElements();
      HideBusy();
    }

    //***********************************************************************
    protected void Undo()
    {
      if (_MeasurementFile.Undoable)
      {
        _MeasurementFile.Undo();
        // The sequence controller is notified after each undo so its state follows the file; Redo
        // does the same.
        _SequenceController.UndoRedo();
      }
    }

    //***********************************************************************
    protected void Redo()
    {
      if (_MeasurementFile.Redoable)
      {
        _MeasurementFile.Redo();
        _SequenceController.UndoRedo();
      }
    }

    //***********************************************************************
    protected virtual Boolean GetProposedLineEnabled()
    {
      CMeasurementBuilder lastBuilder = _MeasurementFile.GetLastBuilder();
      // A proposed line is offered when the file has no builder or when its last builder is a
      // hidden-point builder.
      return lastBuilder == null || (lastBuilder is CHiddenPointBuilder);
    }

    //***********************************************************************
    protected virtual void SetProposedLine()
    {
      // Cleared first, then computed by the file only when a file exists and
      // GetProposedLineEnabled allows it.
      _ProposedLine = null;
      if (_MeasurementFile != null && GetProposedLineEnabled())
      {
        _ProposedLine = _MeasurementFile.GetProposedLine();
      }
      else
      {
        _ProposedLine = null;
      }
    }

    //***********************************************************************
    public virtual Boolean IsNotActivable(CMeasurement p_Measurement)
    {
      // This is the filter passed to the file's activation methods; true means the element is
      // skipped. With no file, everything is rejected.
      if (_MeasurementFile == null) { return true; }

      // A sequence builder as the file's last measurement means a sequence is being built. While
      // it is, points and sequences cannot be activated.
      CSequenceBuilder seqBuilder = _MeasurementFile.GetLastMeasurement<CSequenceBuilder>();
      Boolean isBuilding = seqBuilder != null;

      // A point can be activated only when no sequence is being built and the projected
      // measurements report IsNeverEndpoint for it.
      if (p_Measurement is CPoint && (isBuilding || !_MeasurementFile.ProjectedMeasurements.IsNeverEndpoint((CPoint)p_Measurement)))
      {
        return true;
      }
      if (p_Measurement is CSequence && isBuilding)
      {
        return true;
      }

      // Snapshots, builders, reference heights, errors, circles, area volumes, secure points,
      // stationings and projection surfaces are never activable. Every other type not caught
      // above, such as a line, is.
      if (p_Measurement is CSnapshot)
      {
        return true;
      }
      else if (p_Measurement is CMeasurementBuilder)
      {
        return true;
      }
      else if (p_Measurement is CReferenceHeight)
      {
        return true;
      }
      else if (p_Measurement is CMeasurementError)
      {
        return true;
      }
      else if (p_Measurement is CCircle)
      {
        return true;
      }
      else if (p_Measurement is CAreaVol)
      {
        return true;
      }
      else if (p_Measurement is CSecurePoint)
      {
        return true;
      }
      else if (p_Measurement is CStationing)
      {
        return true;
      }
      else if (p_Measurement is CProjectionSurface)
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    //***********************************************************************
    protected virtual Boolean IsActivable(CMeasurement p_Measurement)
    {
      // The inverse of IsNotActivable, so an override of that method also changes this one.
      return !IsNotActivable(p_Measurement);
    }

    //***********************************************************************
    public virtual void UpdateActiveElements()
    {
      // Update active element
      if (_MeasurementFile != null)
      {
        // The order matters: the file fixes its active element first, the proposed line is rebuilt
        // from that state, and only then are tools, results and listeners updated.
        _MeasurementFile.UpdateActiveElements(IsNotActivable);
      }
      // update proposed line
      SetProposedLine();

      NotifyActiveElementsChanged();
    }

    //***********************************************************************
    protected void NotifyActiveElementsChanged()
    {
      // Tool enabling and result values are refreshed before the message goes out, so listeners
      // read current data.
      UpdateToolState();
      SetResults();
      CDispatcher.Instance.SendMessageAsync(new CMessageActiveItemsChanged(this)).Synchronize(); // synch. because we want the following messages to go out only after this message is done
    }

    //***********************************************************************
    protected void NotifyProjectionChanged()
    {
      CMessageProjectionChanged msg;
      // Carries the current projection. The Projection setter calls this after the field has
      // changed.
      msg = new CMessageProjectionChanged(this, Projection);
      SyncObject<CMessageResult> sync = CDispatcher.Instance.SendMessageAsync(msg);
      sync.Synchronize();
    }

    //***********************************************************************
    public void NotifyToolsChanged()
    {
      CMessageToolsChanged message = new CMessageToolsChanged(this);
      // The message is skipped when no dispatcher instance exists.
      if (CDispatcher.Instance != null)
        CDispatcher.Instance.SendMessageAsync(message).Synchronize();
    }

    //***********************************************************************
    public Boolean IsEditingAllowed()
    {
      // Without a manager there is no restriction.
      if (_SpecialControllerManager == null)
      {
        return true;
      }
      return _SpecialControllerManager.IsMeasurementEditable;
    }

    //***********************************************************************
    protected Boolean GetEnableSumSubtract()
    {
      // Add and subtract require an active line. During an open sequence they are enabled only
      // when that line is not yet one of the builder's items. With no open sequence,
      // HasMeasurementCount(typeof(CLine), 2) decides.
      if (!IsEditingAllowed())
      {
        return false;
      }

      Boolean enabled = false;
      CLine activeLine = ActiveMeasurement as CLine;
      if (activeLine != null)
      {
        // check if line is already part of open sequence
        CSequenceBuilder seqBuilder = OpenMeasurementBuilder as CSequenceBuilder;
        if (seqBuilder != null)
        {
          Boolean openLineIsInSequence = seqBuilder.Items.Exists(p_Item => p_Item.LineId == activeLine.Id);
          enabled = !openLineIsInSequence;
        }
        else
        {
          enabled = _MeasurementFile.HasMeasurementCount(typeof(CLine), 2);
        }
      }
      return enabled;
    }

    //***********************************************************************
    protected Boolean GetEnableGenerateResult()
    {
      if (!IsEditingAllowed())
      {
        return false;
      }

      // Enabled when the active line can still join an open sequence, or when a proposed line
      // exists. Unlike sum and subtract, an active line with no open sequence does not enable it
      // by itself.
      Boolean enabled = false;
      CLine activeLine = ActiveMeasurement as CLine;
      if (activeLine != null)
      {
        // check if line is already part of open sequence
        CSequenceBuilder seqBuilder = OpenMeasurementBuilder as CSequenceBuilder;
        if (seqBuilder != null)
        {
          Boolean openLineIsInSequence = seqBuilder.Items.Exists(p_Item => p_Item != null && p_Item.LineId == activeLine.Id);
          enabled = !openLineIsInSequence;
        }
      }
      Boolean up = _ProposedLine != null;
      return enabled || up;
    }

    //***********************************************************************
    protected Boolean GetEnablePrev()
    {
      if (_MeasurementFile == null) { return false; }
      // Uses the active measurement, or the active point when no measurement is active. Previous
      // is disabled when that element is the first activable one. Example: with activable A, B, C
      // and B active, previous and next are both enabled; with A active, only next is.
      CMeasurement measurement = ActiveMeasurement ?? ActivePoint;
      CMeasurement firstActivable = _MeasurementFile.GetFirstActivableMeasurement(IsNotActivable);
      return ((measurement != null) && ((firstActivable == null) || !measurement.Equals(firstActivable)));
    }

    //***********************************************************************
    protected Boolean GetEnableNext()
    {
      if (_MeasurementFile == null) { return false; }
      CMeasurement measurement = ActiveMeasurement ?? ActivePoint;
      CMeasurement lastActivable = _MeasurementFile.GetLastActivableMeasurement(IsNotActivable);
      return ((measurement != null) && ((lastActivable == null) || !measurement.Equals(lastActivable)));
    }

    //***********************************************************************
    protected Boolean GetEnableAreaVol()
    {
      if (!IsEditingAllowed())
      {
        return false;
      }
      // Switching to area volume is blocked while a sequence is open.
      return !_SequenceController.IsSequenceOpen;
    }

    //***********************************************************************
    protected Boolean GetEnableCutLine()
    {
      if (!IsEditingAllowed())
      {
        return false;
      }
      // Cutting requires an active line and no open sequence.
      return ActiveMeasurement is CLine && !_SequenceController.IsSequenceOpen;
    }

    //***********************************************************************
    protected Boolean GetEnableUndoRedo()
    {
      if (_MeasurementFile == null || !IsEditingAllowed())
      {
        return false;
      }
      // Enabled when either undo or redo is possible; GetIsLockedUndoRedo decides which one the
      // tool performs.
      return _MeasurementFile.Undoable || _MeasurementFile.Redoable;
    }

    //***********************************************************************
    protected Boolean GetIsLockedUndoRedo()
    {
      if (_MeasurementFile == null)
      {
        return false;
      }
      return _MeasurementFile.Redoable;
    }

    //***********************************************************************
    protected Boolean GetEnableClear()
    {
      // Nothing is clearable when there is no file, when the file has no real measurements, or
      // when editing is not allowed.
      if (_MeasurementFile == null || _MeasurementFile.Measurements.RealMeasurementCount == 0 || !IsEditingAllowed())
      {
        return false;
      }

      // Lines cannot be cleared under the ROOMSCAN id. isCircle is true for any active measurement
      // that is not a line. Nothing is clearable while a sequence builder is open.
      Boolean lineClearable = (ActiveMeasurement is CLine && ApplicationID != "ROOMSCAN");
      Boolean sequenceBuilding = (OpenMeasurementBuilder as CSequenceBuilder) != null;
      Boolean isPoint = (ActivePoint != null);
      Boolean isCircle = (ActiveMeasurement != null && !(ActiveMeasurement is CLine));
      Boolean isClearable = !sequenceBuilding && (isPoint || lineClearable || isCircle);
      return isClearable;
    }

    //***********************************************************************
    protected void ShowBusy()
    {
      // Only one busy popup is tracked. A second ShowBusy before HideBusy logs a warning and
      // replaces the tracked progress.
      if (_Progress != null)
      {
        _Logger.Warn("ShowBusy... but Progress not null!");
      }
      _Progress = new CObservedProgress(EProgressType.Busy);

      CPopupProgress dialog;
      dialog = new CPopupProgress(this, String.Empty, String.Empty, _Progress);
      // The result is not synchronized here. HideBusy completes the progress first and only then
      // synchronizes on this object.
      _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(dialog);
    }

    //***********************************************************************
    protected void HideBusy()
    {
      if (_Progress != null)
      {
        // The progress is completed before waiting on the popup's sync object. Both fields are
        // then cleared, so the next ShowBusy starts fresh.
        _Progress.NotifyCompleted();
        _ProgressSyncObj.Synchronize();
        _Progress = null;
        _ProgressSyncObj = null;
      }
      else
      {
        _Logger.Warn("HideBusy... but no Progress open!");
      }
    }

    //***********************************************************************
    public virtual void OpenViewfinder(Boolean p_Locked)
    {
      // Opens the viewfinder with the lock flag and synchronizes on the request.
      CMessageOpenViewfinder msg = new CMessageOpenViewfinder(this, p_Locked);
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(msg);
      result.Synchronize();
    }

    //***********************************************************************
    public virtual void CloseViewfinder()
    {
      // Asks the framework for the current application and closes it only when that is VIEWFINDER.
      // With any other application current, this does nothing.
      SyncObject<CMessageResult> result = CDispatcher.Instance.SendMessageAsync(new CMessageGetCurrentApplication(this));
      result.Synchronize();
      CMessageResultText result2 = (CMessageResultText)result.Result;
      String currentApp = result2.Text;
      if (currentApp == "VIEWFINDER")
      {
        CDispatcher.Instance.SendMessageAsync(new CMessageCloseApplication(this, true)).Synchronize();
      }
    }

    //***********************************************************************
    protected virtual void OnWorkItemError(string p_Name, Exception p_Exception)
    {
      // Error callback of the work queue; it logs the name of the failing item together with the
      // exception.
      _Logger.Error("error in disto controller work item [" + p_Name + "]!", p_Exception);
    }

    //***********************************************************************
    private void InitTools()
    {
      // The array size comes from CAppTool.MaxTools. UpdateToolState and ToolUndoRedo rely on the
      // indices set here, and each tool is given WorkItemQueue. Tool 8 also gets a lock image,
      // shown when redo is available.
      Tools = new CAppTool[CAppTool.MaxTools];
      Tools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto0.png"), ToolAdd, WorkItemQueue);
      Tools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto1.png"), ToolSubtract, WorkItemQueue);
      Tools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto2.png"), ToolGenerateResult, WorkItemQueue);
      Tools[3] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto3.png"), ToolMovePrev, WorkItemQueue);
      Tools[4] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto4.png"), ToolMoveNext, WorkItemQueue);
      Tools[5] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto5.png"), ToolAreaVol, WorkItemQueue);
      // Slots 6 and 7 stay empty.
      Tools[6] = null;
      Tools[7] = null;
      Tools[8] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto8.png"), ToolUndoRedo, CImageLoader.Load(_ToolImagePath, "disto8lock.png"), WorkItemQueue);
      Tools[9] = new CAppTool(CImageLoader.Load(_ToolImagePath, "disto9.png"), ToolClear, WorkItemQueue);
    }
  }
}
