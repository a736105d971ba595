/*
 * Targets new points by offsetting from a measured base point. After the base point is measured,
 * the user enters a horizontal delta. A delta of at least 0.01 in magnitude starts a horizontal
 * finder search; otherwise the user is asked for a vertical delta directly. When a horizontal
 * search completes, CompleteFindPoint records the found point, makes it the active point and asks
 * for a vertical delta, which can start a second search from there. Each found point adds a line
 * chained onto the previous one. _State, changed under _Guard on the finder path, tells
 * OnFindCompleting and CompleteFindPoint which search just finished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Application.Common;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.Toolkit
{
  public class CComfortTargetingController : CToolController, ISpecialController
  {

    public const string NAME = "COMFORTTARGETING";
    /// <summary>
    /// SearchingTargetPointHor becomes WaitingForVertDelta, and SearchingTargetPointVert becomes
    /// Completing. CompleteFindPoint branches on those two values.
    /// </summary>
    private EComfortTargetingControllerState _State;
    /// <summary>
    /// Offered as the default in the horizontal delta dialog and remembered between runs until
    /// Reset restores 1.
    /// </summary>
    private double _HorDelta = 1;
    /// <summary>
    /// Default for the vertical delta dialog. It is remembered between runs until Reset restores 0.
    /// </summary>
    private double _VertDelta = 0;


    //ctor
    public CComfortTargetingController(CToolkitController p_Parent, log4net.ILog p_Logger, IWorkItemQueue p_WorkItemQueue)
      : base(p_Parent, p_Logger, p_WorkItemQueue)
    {
      _State = EComfortTargetingControllerState.Ready;
      NotifyStateChanged();
    }

    public string Name
    {
      get { return NAME; }
    }

    public bool IsReady
    {
      get
      {
        return _State == EComfortTargetingControllerState.Ready;
      }
    }

    public bool IsStarted
    {
      get { return !this.IsReady; }
    }

    public bool IsWaitingForMeasurement
    {
      get
      {
        // Only the base point is measured by the user; every later point comes from the point
        // finder.
        return _State == EComfortTargetingControllerState.WaitingForBasepoint;
      }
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
      get { return !this.IsStarted; }
    }

    public void Start()
    {
      // An existing ActivePoint lets the user continue targeting from it, or discard all lines and
      // measure a new base point.
      if (ActivePoint == null)
      {
        MeasureNewBasepoint();
      }
      else
      {
        string topResultId = ShowList(CPopupId.List_DefineNewBasepoint);
        if (topResultId == CComfortTargetingLoopPopup.NewLoop)
        {
          // Lines are cleared and ActivePoint is nulled before measuring, so AddTargetedLine
          // starts the new chain at the 2D origin.
          TargetedPoints.Clear();
          ActivePoint = null;
          MeasureNewBasepoint();
        }
        else if (topResultId == CComfortTargetingLoopPopup.ContinueLoop)
        {
          // Continuing searches again from the current active point, which may be the last found
          // point and not the original base point.
          StartSearchTarget(ActivePoint);
        }
      }

      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
    }

    /// <summary>
    /// Returns the text of the chosen item once Synchronize has blocked until the dispatcher
    /// answers. Start compares it with the CComfortTargetingLoopPopup constants.
    /// </summary>
    private string ShowList(uint p_Id)
    {
      var angleLoopPopup = new CComfortTargetingLoopPopup(this, string.Empty);
      var SO = CDispatcher.Instance.SendMessageAsync(angleLoopPopup);
      SO.Synchronize();
      var res = (CMessageResultList)SO.Result;
      return res.Result.Text;
    }

    private void MeasureNewBasepoint()
    {
      ClearResults();
      ShowAssistant(CPopupId.Assistant_TargetBasepoint);
      OpenViewfinder(false);
      ShowWaitingForMeasurement("targetfrom_on.png", "targetfrom_off.png");
      _State = EComfortTargetingControllerState.WaitingForBasepoint;
    }

    public void Abort()
    {
      Reset();
    }

    public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
    {
      bool retVal;
      // The response must hold a CSensorPoint; any other result makes this cast throw
      // InvalidCastException.
      CSensorPoint Pp = (CSensorPoint)p_Response.Result;
      switch (_State)
      {
        case EComfortTargetingControllerState.WaitingForBasepoint:
          // The face-one version of the measured point becomes the base point for all offsets in
          // this run.
          ActivePoint = Pp.GetInFaceOne();
          ClearWaitingForMeasurement();
          StartSearchTarget(ActivePoint);
          retVal = true;
          break;
        default:
          retVal = false;
          break;
      }

      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
      return retVal;
    }

    /// <summary>
    /// Asks for the deltas and picks the search. For example, horizontal 0.5 starts a horizontal
    /// search. Horizontal 0 with vertical 0.3 starts a vertical search. Horizontal 0 with vertical
    /// 0 ends in Ready without any search.
    /// </summary>
    private void StartSearchTarget(CSensorPoint p_Basepoint)
    {
      bool valueSet;
      _HorDelta = ShowData(CPopupId.Data_ComfortTargetingHorDelta,
        new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) },
        _HorDelta, GetValidator(),
        out valueSet);
      // valueSet is false when the dialog is left without a value; the branch below then ends the
      // run.
      if (valueSet)
      {
        // Deltas below 0.01 in magnitude are treated as no horizontal move. The validator still
        // lets zero through for exactly this case.
        if (Math.Abs(_HorDelta) >= 0.01)
        {
          SearchHorTargetPoint(p_Basepoint, _HorDelta);
        }
        else
        {
          //if hor distance needed to search hor target point is smaller than 1cm,
          //ask for vert delta
          _VertDelta = ShowData(CPopupId.Data_ComfortTargetingVertDelta,
            new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) },
            _VertDelta, GetValidator(),
            out valueSet);
          if (valueSet && Math.Abs(_VertDelta) >= 0.01)
          {
            //if vert distance needed to search vert target point is smaller than 1cm, don't start measuring
            SearchVertTargetPoint(p_Basepoint, _VertDelta);
          }
          else
          {
            _State = EComfortTargetingControllerState.Ready;
          }
        }
      }
      else
      {
        //no measured targets, so the model is still empty and can be cleared
        if (_TargetedPoints.Count == 0)
        { ActivePoint = null; }
        _State = EComfortTargetingControllerState.Ready;
      }
    }

    private void SearchHorTargetPoint(CSensorPoint p_Basepoint, double p_HorDelta)
    {
      lock (_Guard)
      {
        try
        {
          // Worked values: delta 1 gives 0.2, delta 0.1 gives max(0.05, 0.025) = 0.05, and delta
          // 0.03 gives max(0.015, 0.025) = 0.025. So the value stays between 0.025 and 0.2.
          double borderPoint = Math.Abs(p_HorDelta) >= 0.2 ? 0.2 : Math.Max(Math.Abs(p_HorDelta) * 0.5, 0.025);
          // The laser is switched to Continuous before the search. CompleteFindPoint sets it to
          // Blink once a point is found.
          _Parent.SensorLaserMode(ELaserMode.Continuous);
          _PointFinderSyncObj = _Parent.GetPointFinder().FindTargetPoint(p_Basepoint, p_HorDelta, 0, borderPoint);
          ShowProgress();
          _State = EComfortTargetingControllerState.SearchingTargetPointHor;
        }
        catch (Exception ex)
        {
          _Logger.Error("error returned by PointFinder::FindTargetPoint with horizontal delta!", ex);
          UndoPosition();
          ClearProgress();
          _State = EComfortTargetingControllerState.Ready;
        }
      }
    }

    private void SearchVertTargetPoint(CSensorPoint p_Basepoint, double p_VertDelta)
    {
      lock (_Guard)
      {
        try
        {
          _Parent.SensorLaserMode(ELaserMode.Continuous);
          // This overload gets no border value, unlike the horizontal search.
          _PointFinderSyncObj = _Parent.GetPointFinder().FindTargetPoint(p_Basepoint, 0, p_VertDelta);
          ShowProgress();
          _State = EComfortTargetingControllerState.SearchingTargetPointVert;
        }
        catch (Exception ex)
        {
          _Logger.Error("error returned by PointFinder::FindTargetPoint with vertical delta!", ex);
          UndoPosition();
          ClearProgress();
          _State = EComfortTargetingControllerState.Ready;
        }
      }
    }

    /// <summary>
    /// Moves the sensor to the end of the last targeted line or, with none yet, to ActivePoint, and
    /// sets the laser back to Point.
    /// </summary>
    private void UndoPosition()
    {
      CSensorPoint pt;
      if (_TargetedPoints.Count > 0)
      {
        pt = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
      }
      else
      {
        pt = ActivePoint;
      }

      _Parent.SensorPositionAbsolute(pt.Hz, pt.V);
      _Parent.SensorLaserMode(ELaserMode.Point);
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

    public override void AttachCallback()
    {
      _Parent.GetPointFinder().FindCompleting += new FindCompletingHandler(OnFindCompleting);
    }

    public override void DetachCallback()
    {
      _Parent.GetPointFinder().FindCompleting -= new FindCompletingHandler(OnFindCompleting);
    }

    /// <summary>
    /// Restores the delta defaults and Ready before base.Reset clears the shared state.
    /// </summary>
    public override void Reset()
    {
      _HorDelta = 1;
      _VertDelta = 0;
      _State = EComfortTargetingControllerState.Ready;
      base.Reset();
    }
    private void OnFindCompleting(CPointFinderInterface p_Sender)
    {
      if (_Parent.LastController == this)
      {//Don't do anything if it's not our active controller.
        lock (_Guard)
        {
          // The state reached tells CompleteFindPoint whether a horizontal result needs a
          // follow-up vertical prompt, or a vertical result finishes the run.
          if (_State == EComfortTargetingControllerState.SearchingTargetPointHor)
          {
            _State = EComfortTargetingControllerState.WaitingForVertDelta;
          }
          else if (_State == EComfortTargetingControllerState.SearchingTargetPointVert)
          {
            _State = EComfortTargetingControllerState.Completing;
          }
          else
          {
            _State = EComfortTargetingControllerState.Ready;
          }
        }
      }
      _WorkItemQueue.QueueWorkItem("CompleteFindPoint", new WaitCallback(CompleteFindPoint), null);
      this.NotifyStateChanged();
    }

    private void CompleteFindPoint(object p_State)
    {
      lock (_Guard)
      {
        if (_State == EComfortTargetingControllerState.WaitingForVertDelta)
        {
          try
          {
            // Blocks until the finder's result is available, then reads it.
            _PointFinderSyncObj.Synchronize();
            ClearProgress();
            object result = _PointFinderSyncObj.Result;
            CSensorPoint newTargetedPoint = result as CSensorPoint;
            if (newTargetedPoint == null)
            {
              //no point was found, so the targeting needs undo
              UndoPosition();
              _PointFinderSyncObj = null;
              _State = EComfortTargetingControllerState.Ready;
            }
            else
            {
              // AddTargetedLine starts the new line at the current ActivePoint, so ActivePoint
              // must be updated only after this call.
              AddTargetedLine(newTargetedPoint);
              //finder switched to direct measurement mode and set this back after locking onto the target has been completed
              _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Blink).Synchronize();
              ActivePoint = newTargetedPoint;

              //ask for vert delta
              bool valueSet;
              // The previous vertical delta is offered again as the default value.
              _VertDelta = ShowData(CPopupId.Data_ComfortTargetingVertDelta,
                new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) },
                _VertDelta, GetValidator(),
                out valueSet);
              // Starting the vertical search replaces _PointFinderSyncObj, so it is only nulled on
              // the path that stops here.
              if (valueSet && Math.Abs(_VertDelta) >= 0.01)
              {
                //start searching vert target point 
                SearchVertTargetPoint(newTargetedPoint, _VertDelta);
              }
              else
              {
                ShowResults();
                _PointFinderSyncObj = null;
                _State = EComfortTargetingControllerState.Ready;
              }
            }
          }
          catch (ExceptionCore e)
          {
            _Logger.Error("comfort targeting controller caught exception!", e);
            ClearProgress();
            ShowError(e, CPopupId.Error_PointNotMeasureable);
            //no point was found, so the targeting needs undo
            UndoPosition();
            _PointFinderSyncObj = null;
            _State = EComfortTargetingControllerState.Ready;
          }
        }
        else if (_State == EComfortTargetingControllerState.Completing)
        {
          // A vertical search result is final. Whatever happens, the finally block ends the run in
          // Ready.
          try
          {
            _PointFinderSyncObj.Synchronize();
            ClearProgress();

            object result = _PointFinderSyncObj.Result;

            CSensorPoint finalPp = result as CSensorPoint;
            if (finalPp == null)
            {
              //no point was found, so the targeting needs undo
              UndoPosition();
              _PointFinderSyncObj = null;
              _State = EComfortTargetingControllerState.Ready;
            }
            else
            {
              AddTargetedLine(finalPp);
              //finder switched to direct measurement mode and set this 
              //back after locking onto the target has been completed
              _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Blink).Synchronize();
              ActivePoint = finalPp;

              ShowResults();
            }
          }
          catch (ExceptionCore e)
          {
            _Logger.Error("comfort targeting controller caught exception!", e);
            ClearProgress();
            ShowError(e, CPopupId.Error_PointNotMeasureable);
            //no point was found, so the targeting needs undo
            UndoPosition();
          }
          finally
          {
            // Runs after success as well, so a found vertical point also ends the run.
            _PointFinderSyncObj = null;
            _State = EComfortTargetingControllerState.Ready;
          }
        }
        else
        {
          // Any other state, such as Ready set by OnFindCompleting for an unexpected search state,
          // is logged and left as Ready.
          _Logger.Warn("unhandled state in ComfortTargetingController::CompleteFindPoint");
          _State = EComfortTargetingControllerState.Ready;
        }
      }

      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
    }

    /// <summary>
    /// Lines chain in 2D: each starts at the end of the current active line, and the first one
    /// starts at the origin.
    /// </summary>
    private void AddTargetedLine(CSensorPoint p_NewTargetedPoint)
    {
      CPoint2D startPt = new CPoint2D(0, 0);
      if (ActiveLine != null)
      {
        startPt = ActiveLine.EndPt2D;
      }
      _TargetedPoints.Add(new CSensorPointLine(ActivePoint, p_NewTargetedPoint, startPt));
    }

    /// <summary>
    /// The three pairs span 0.01 to 99999.99999, -0.00001 to 0.00001, and -99999.99999 to -0.01.
    /// Zero fits the middle band, but magnitudes between 0.00001 and 0.01 fall in none of them.
    /// </summary>
    private IValidator GetValidator()
    {
      return new CRangedDistanceValidator(
        new List<CPair<double, double>>(3)
        {
          new CPair<double,double>(99999.99999,0.01),
          new CPair<double,double>(0.00001,-0.00001),
          new CPair<double,double>(-0.01,-99999.99999),
        });
    }
  }
}
