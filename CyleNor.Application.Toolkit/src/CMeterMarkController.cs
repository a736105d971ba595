/*
 * Guides the user through marking a point at a chosen height relative to a measured reference
 * point. Start asks for the reference height and waits for the reference measurement;
 * ProcessDistMeasurement stores it, asks for a desired height, then takes a start point and hands
 * the height offset to the point finder's vertical search. The finder's completion event queues
 * CompleteFindPoint on the work item queue, which records the found point as a line and returns to
 * Ready. _State decides what each incoming measurement is used for, and _Guard serializes starting
 * a search against completing it.
 */
namespace CyleNor.Application.Toolkit
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using CyleNor.Application.Common;
  using CyleNor.Core.AsyncSubsystem;
  using CyleNor.Core.ExceptionManagement;
  using CyleNor.Core.GeoMath;
  using CyleNor.Core.Localization;
  using CyleNor.Core.Messaging;
  using CyleNor.GeoModel.Common;
  using CyleNor.Sensor.HardwareInterface;
  using CyleNor.Sensor.SystemInterface;
  using CyleNor.Targeting.PointFinder;

  using log4net;

  #endregion

  public partial class CMeterMarkController : CToolController, ISpecialController
  {
    public const string NAME = "METERMARK";

    private const string _IconPath = "./images/app/toolkit/state";

    /// <summary>
    /// Ready means idle; the two waiting states pick the branch in ProcessDistMeasurement, and
    /// SearchingTargetPoint is the only state CompleteFindPoint acts on.
    /// </summary>
    private EMeterMarkControllerState _State;

    private CSensorPoint _ReferencePoint;

    /// <summary>
    /// Entered by the user in distance units; the search offset is _DesiredHeight -
    /// _ReferenceHeight, so a reference of 1.0 and a desired height of 1.5 searches 0.5 above the
    /// reference point.
    /// </summary>
    private double _ReferenceHeight;
    private double _DesiredHeight;

    public CSensorPoint ReferencePoint
    {
      get { return _ReferencePoint; }
    }

    public double ReferenceHeight
    {
      get { return _ReferenceHeight; }
    }

    public CMeterMarkController(CToolkitController p_Parent, ILog p_Logger, IWorkItemQueue p_WorkItemQueue) : base(p_Parent, p_Logger, p_WorkItemQueue)
    {
      _State = EMeterMarkControllerState.Ready;

      NotifyStateChanged();
    }

    #region ISpecialController Members

    public string Name
    {
      get { return NAME; }
    }

    public bool IsReady
    {
      get { return _State == EMeterMarkControllerState.Ready; }
    }

    /// <summary>
    /// True in every state but Ready, including while the point finder is searching.
    /// </summary>
    public bool IsStarted
    {
      get { return !IsReady; }
    }

    public bool IsWaitingForMeasurement
    {
      get { return _State == EMeterMarkControllerState.WaitingForReferencepoint || _State == EMeterMarkControllerState.WaitingForStartpoint; }
    }

    public bool IsWaitingForDelayedCommand
    {
      get { return false; }
    }

    public bool IsAbortable
    {
      get { return true; }
    }

    public bool IsMeasurementEditingAllowed
    {
      // Measurements may be edited only while the controller is idle.
      get { return !IsStarted; }
    }

    public void Start()
    {
      // Without a reference point a full new run begins; otherwise the popup lets the user restart
      // from scratch or keep the reference and pick a new target height.
      if(_ReferencePoint == null)
        MeasureNewReferencepoint();

      else
      {
        string result = ShowList(CPopupId.List_DefineNewReferenceHeight);

        // The new-run choice discards all targeted lines and heights before measuring again; a
        // result matching neither text leaves the state as it was.
        if(string.Equals(result, "popups.4765.list_metermark_loop_new"))
        {
          TargetedPoints.Clear();
          ActivePoint = null;
          _ReferenceHeight = 0d;
          _DesiredHeight = 0d;
          _ReferencePoint = null;
          MeasureNewReferencepoint();
        }

        else if(string.Equals(result, "popups.4765.list_metermark_loop_continue"))
          StartSearchTarget(_ReferencePoint);
      }

      NotifyStateChanged();
      NotifyModelChanged(this);
    }

    public void Abort()
    {
      Reset();
    }

    public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
    {
      bool ret;

      // The response result is expected to be a CSensorPoint; any other type throws here.
      CSensorPoint response = (CSensorPoint) p_Response.Result;

      switch (_State)
      {
        case EMeterMarkControllerState.WaitingForReferencepoint:
          _ReferencePoint = response.GetInFaceOne();
          ActivePoint = _ReferencePoint;
          // Seeding the desired height with the reference height makes the next prompt propose a
          // zero offset.
          _DesiredHeight = _ReferenceHeight;
          ClearWaitingForMeasurement();
          // The reference line becomes the first targeted entry, which UndoPosition later relies
          // on.
          AddReferenceLine(_ReferencePoint);
          StartSearchTarget(_ReferencePoint);
          ret = true;
          break;

        case EMeterMarkControllerState.WaitingForStartpoint:
          CSensorPoint startPoint = response.GetInFaceOne();
          ClearWaitingForMeasurement();
          SearchTargetPoint(_ReferencePoint, _DesiredHeight - _ReferenceHeight, startPoint);
          ret = true;
          break;

        // In Ready or SearchingTargetPoint the measurement is not used and false is returned, but
        // notifications still fire.
        default:
          ret = false;
          break;
      }

      NotifyStateChanged();
      NotifyModelChanged(this);

      return ret;
    }

    public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
    {
      throw new NotSupportedException();
    }

    public bool ProcessDelayedCommand(object p_Parameter)
    {
      throw new NotSupportedException();
    }

    public void HandleConnectionLost()
    {

    }

    #endregion

    protected override void ShowResults()
    {
      List<CResult> results = new List<CResult>();

      // Results appear only for a targeted line; with reference height 1.0 and signed vertical
      // distance 0.48, HEIGHT shows 1.48. Otherwise the empty list clears the display.
      if(ActiveLine != null && (ActiveLine.EndPt != _ReferencePoint))
      {
        double verticalDistance = ActiveLine.SignedVertDist;
        results.Add(new CResult("DISTVERT", EResultValueType.eDistance, verticalDistance));
        results.Add(new CResult("HEIGHT", EResultValueType.eDistance, _ReferenceHeight + verticalDistance));

        _Parent.SetResults(results);
      }

      _Parent.SetResults(results);
    }

    /// <summary>
    /// The controller's own fields are cleared before base.Reset, and the state drops to Ready, so
    /// a search completing afterwards is only logged.
    /// </summary>
    public override void Reset()
    {
      _ReferenceHeight = 0d;
      _DesiredHeight = 0d;
      _ReferencePoint = null;
      _State = EMeterMarkControllerState.Ready;

      base.Reset();
    }

    public override void AttachCallback()
    {
      _Parent.GetPointFinder().FindCompleting += OnFindCompleting;
    }

    public override void DetachCallback()
    {
      _Parent.GetPointFinder().FindCompleting -= OnFindCompleting;
    }

    private void MeasureNewReferencepoint()
    {
      // Resets the drawing origin that AddReferenceLine uses as the reference line's start.
      _SensorLocation2D = new CPoint2D(0, 0);
      ClearResults();

      bool doPerform;

      // The prompt is prefilled with the current value; if the user cancels, the state is left
      // unchanged.
      _ReferenceHeight = ShowData(CPopupId.Data_MeterMarkReferenceHeight, new[] {CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false)}, _ReferenceHeight, false, out doPerform);

      if(doPerform)
      {
        ShowAssistant(CPopupId.Assistant_MeterMarkTargetReference);
        OpenViewfinder(false);
        ShowWaitingForMeasurement("meterfrom_on.png", "meterfrom_off.png");
        _State = EMeterMarkControllerState.WaitingForReferencepoint;
      }
    }

    /// <summary>
    /// Blocks until the popup is answered and returns the chosen entry's text, which Start compares
    /// against its two keys.
    /// </summary>
    private string ShowList(uint p_Id)
    {
      CMeterMarkLoopPopup popup = new CMeterMarkLoopPopup(this, string.Empty);
      SyncObject<CMessageResult> syncResult = CDispatcher.Instance.SendMessageAsync(popup);
      syncResult.Synchronize();
      CMessageResultList resultList = (CMessageResultList) syncResult.Result;
      return resultList.Result.Text;
    }

    private void StartSearchTarget(CSensorPoint p_Basepoint)
    {
      bool doPerform;

      _DesiredHeight = ShowData(CPopupId.Data_MeterMarkDesiredHeight, new[]{CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false)}, _DesiredHeight, false, out doPerform);

      if(doPerform)
      {
        ShowAssistant(CPopupId.Assistant_MeterMarkTargetWall);
        OpenViewfinder(false);
        ShowWaitingForMeasurement("meterto_on.png", "meterto_off.png");
        _State = EMeterMarkControllerState.WaitingForStartpoint;
      }
      else
        _State = EMeterMarkControllerState.Ready;
    }

    private void SearchTargetPoint(CSensorPoint p_ReferencePoint, double p_VertDelta, CSensorPoint p_StartPoint)
    {
      // Holding _Guard ensures CompleteFindPoint cannot run before _PointFinderSyncObj and the
      // SearchingTargetPoint state are set.
      lock(_Guard)
      {
        try
        {
          _PointFinderSyncObj = _Parent.GetPointFinder().FindVertTargetPoint(_ReferencePoint, p_VertDelta, p_StartPoint);
          ShowProgress();
          _State = EMeterMarkControllerState.SearchingTargetPoint;
        }

        catch(Exception e)
        {
          _Logger.Error(string.Format("error in meter mark controller: returned from PointFinder::FindVertTargetPoint({0}, {1:e})", _ReferencePoint.ToString(), p_VertDelta), e);

          // On failure the sensor is pointed back at the last targeted point; only ExceptionCore
          // errors get a popup, others are only logged.
          UndoPosition();
          ClearProgress();

          ExceptionCore coreError = e as ExceptionCore;
          if(coreError != null)
            ShowError(coreError, CPopupId.Error_MeterMarkNotMeasureable);

          _State = EMeterMarkControllerState.Ready;
        }
      }
    }

    private void OnFindCompleting(CPointFinderInterface p_Sender)
    {
      // Events are ignored unless this is the parent's last controller.
      if(_Parent.LastController == this)
      {
        // The empty lock waits until any SearchTargetPoint call in progress has released _Guard
        // before completion is queued.
        lock(_Guard) { }

        // Completion runs on the work item queue, not on the thread raising the event.
        _WorkItemQueue.QueueWorkItem("CompleteFindPoint", CompleteFindPoint, null);
      }
    }

    private void CompleteFindPoint(object p_State)
    {
      lock(_Guard)
      {
        if(_State == EMeterMarkControllerState.SearchingTargetPoint)
        {
          try
          {
            // Waits for the finder's result; a null or non-CSensorPoint result is treated as no
            // point found.
            _PointFinderSyncObj.Synchronize();
            ClearProgress();

            CSensorPoint result = _PointFinderSyncObj.Result as CSensorPoint;

            if(result != null)
            {
              // The logged actual height is the reference height plus this vertical distance,
              // shown beside the desired height.
              double dvert = _ReferencePoint.GetVertDist(result);
              _Logger.Debug(string.Format("elevation from reference actual={0:e}, desired={1:e}", _ReferenceHeight + dvert, _DesiredHeight));
              AddTargetedLine(result);
              ActivePoint = result;
              // Switches the laser to continuous and waits for the sensor to confirm.
              _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Continuous).Synchronize();
            }
            else
            {
              // target point couldn't be measured, give some response
              UndoPosition();
            }
          }
          catch(ExceptionCore e)
          {
            _Logger.Error("meter mark controller caught exception!", e);
            ClearProgress();
            ShowError(e, CPopupId.Error_MeterMarkNotMeasureable);
          }
          finally
          {
            _PointFinderSyncObj = null;
            _State = EMeterMarkControllerState.Ready;
          }
        }
        else
        {
          // Reached when the search was aborted or reset before the finder completed.
          _Logger.Warn("unhandled state in MeterMarkController::CompleteFindPoint");
          _State = EMeterMarkControllerState.Ready;
        }
      }

      NotifyStateChanged();
      NotifyModelChanged(this);
    }

    private void UndoPosition()
    {
      // Requires at least one targeted line; the reference line added after the reference
      // measurement supplies it.
      CSensorPoint endPt = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
      _Parent.SensorPositionAbsolute(endPt.Hz, endPt.V);
      _Parent.SensorLaserMode(ELaserMode.Point);
    }

    private void AddReferenceLine(CSensorPoint p_ReferencePoint)
    {
      CSensorPoint startPt = null;
      CSensorPoint endPt = _ReferencePoint;

      CPoint2D startDraw = _SensorLocation2D;
      // The reference line has no start point and is drawn from the origin straight up to the
      // reference point's vertical distance.
      CPoint2D endDraw = new CPoint2D(0, endPt.GetVertDist());

      _TargetedPoints.Add(new CSensorPointLine(startPt, endPt, startDraw, endDraw));
    }

    private void AddTargetedLine(CSensorPoint p_NewPoint)
    {
      CSensorPoint startPt = _ReferencePoint;
      CSensorPoint endPt = p_NewPoint;

      // The x coordinate is the horizontal angle relative to the reference, normalized, so the
      // start (the reference itself) always lies at x = 0.
      CPoint2D startDraw = new CPoint2D(CAngle.NormalRelative(startPt.Hz - _ReferencePoint.Hz), startPt.GetVertDist());
      CPoint2D endDraw = new CPoint2D(CAngle.NormalRelative(endPt.Hz - _ReferencePoint.Hz), endPt.GetVertDist());

      _TargetedPoints.Add(new CSensorPointLine(startPt, endPt, startDraw, endDraw));
    }
  }
}
