/*
 * Runs a two-measurement plumbing workflow. The user first measures the point to plumb, then a
 * rough expected plumbing point; that second point takes the horizontal direction of the first.
 * The point finder then searches for the plumbing point asynchronously. When it raises
 * FindCompleting, the active controller marks itself Completing and queues CompleteFindPoint on
 * the work item queue. CompleteFindPoint waits for the finder result and records a line from the
 * point to plumb to the found point, or moves the sensor back. _State, guarded by _Guard on the
 * finder path, decides how each incoming measurement and completion is handled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Application.Common;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.Toolkit
{
  public class CComfortPlumbingController : CToolController, ISpecialController
  {
    public const string NAME = "COMFORTPLUMBING";

    /// <summary>
    /// Read by every public query and by ProcessDistMeasurement. It is written under _Guard in
    /// StartPlumbing, OnFindCompleting and CompleteFindPoint, so a completion cannot interleave
    /// with the start of a search.
    /// </summary>
    private EComfortPlumbingControllerState _State;
    /// <summary>
    /// Face-one point measured first. It is kept after a successful plumb, so a later Start can
    /// offer to continue with it. Only Reset clears it.
    /// </summary>
    private CSensorPoint _PointToPlumb = null;

    //ctor
    public CComfortPlumbingController(CToolkitController p_Parent, log4net.ILog p_Logger, IWorkItemQueue p_WorkItemQueue)
      : base(p_Parent, p_Logger, p_WorkItemQueue)
    {
      _State = EComfortPlumbingControllerState.Ready;
      NotifyStateChanged();
    }
    public string Name
    {
      get { return NAME; }
    }
    public bool IsReady
    {
      get { return _State == EComfortPlumbingControllerState.Ready; }
    }
    public bool IsStarted
    {
      get { return !this.IsReady; }
    }
    public bool IsWaitingForMeasurement
    {
      // True in both measuring steps, before the first point and before the expected plumbing
      // point. It is false while the finder is searching or completing.
      get { return _State == EComfortPlumbingControllerState.WaitingForPointToPlumb || _State == EComfortPlumbingControllerState.WaitingForExpectedPlumbingPoint; }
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
      // Editing is only allowed in Ready, so a stored measurement cannot change while a plumbing
      // run depends on it.
      get { return !this.IsStarted; }
    }

    public void Start()
    {
      // With no stored point to plumb, the run starts with the first measurement. Otherwise the
      // user picks new, continue or cancel from the loop popup.
      if (_PointToPlumb == null)
      {
        MeasureNewPointToPlumb();
      }
      else
      {
        // Cancel, or any other text, matches neither branch, so the controller stays in its
        // current state and only notifications are sent.
        string resultId = ShowList(CPopupId.List_DefineNewPointToPlumb);
        if (resultId == CComfortPlumbingLoopPopup.NewLoop)
        {
          Reset();
          MeasureNewPointToPlumb();
        }
        else if (resultId == CComfortPlumbingLoopPopup.ContinueLoop)
        {
          DefinePlumbToArea();
        }
      }
      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
    }

    public void Abort()
    {
      Reset();
    }

    public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
    {
      bool retVal;
      // The response must carry a CSensorPoint; any other result makes this cast throw
      // InvalidCastException.
      CSensorPoint sensorPoint = (CSensorPoint)p_Response.Result;
      switch (_State)
      {
        case EComfortPlumbingControllerState.WaitingForPointToPlumb:
          _PointToPlumb = sensorPoint.GetInFaceOne();
          // With a null plumbed point, AddTargetedLine records a zero-length line at the point to
          // plumb. That gives ActiveLine and UndoPosition something to work with before any
          // plumbing result exists.
          AddTargetedLine(_PointToPlumb, null);
          ActivePoint = _PointToPlumb;
          ClearWaitingForMeasurement();
          DefinePlumbToArea();
          retVal = true;
          break;
        case EComfortPlumbingControllerState.WaitingForExpectedPlumbingPoint:
          CSensorPoint tmp = sensorPoint.GetInFaceOne();//in any case use face one
          ClearWaitingForMeasurement();
          //apply the horizontal direction of the point to plumb
          tmp.Hz = _PointToPlumb.Hz;
          tmp.NiHz = _PointToPlumb.NiHz;
          StartPlumbing(tmp);
          retVal = true;
          break;
        default:
          // A measurement arriving in any other state, for example while searching, is reported as
          // not handled.
          retVal = false;
          break;
      }

      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
      return retVal;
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
    protected override void ShowResults()
    {
      if (ActiveLine != null)
      {
        List<CResult> results = ActiveLine.GetResults();
        // Drops the horizontal distance result, if present, before the list is handed to the
        // parent. With no active line, an empty list is sent so earlier results are cleared.
        CResult resultHorDist = results.Find(res => "DISTHOR" == res.ResultID);
        if (resultHorDist != null)
        {
          results.Remove(resultHorDist);
        }
        _Parent.SetResults(results);
      }
      else
      {
        _Parent.SetResults(new List<CResult>());
      }
    }
    public override void Reset()
    {
      // The own fields are cleared before base.Reset runs.
      _PointToPlumb = null;
      _State = EComfortPlumbingControllerState.Ready;
      base.Reset();
    }

    public override void AttachCallback()
    {
      _Parent.GetPointFinder().FindCompleting += new FindCompletingHandler(OnFindCompleting);
    }

    public override void DetachCallback()
    {
      // Removing a new delegate instance works because delegates compare equal when target and
      // method match.
      _Parent.GetPointFinder().FindCompleting -= new FindCompletingHandler(OnFindCompleting);
    }

    private void MeasureNewPointToPlumb()
    {
      // Resets the 2D sensor location held by the base class to the origin before a fresh run.
      _SensorLocation2D = new CPoint2D(0.0, 0.0);
      ClearResults();
      ShowAssistant(CPopupId.Assistant_TargetPointToPlumb);
      OpenViewfinder(false);
      ShowWaitingForMeasurement("plumbfrom_on.png", "plumbfrom_off.png");
      _State = EComfortPlumbingControllerState.WaitingForPointToPlumb;
    }

    private string ShowList(uint p_Id)
    {
      // The selected popup item's text comes back after Synchronize blocks until the dispatcher
      // delivers a result. It is compared against the CComfortPlumbingLoopPopup constants.
      var plumbingLoopPopup = new CComfortPlumbingLoopPopup(this, string.Empty);
      var SO = CDispatcher.Instance.SendMessageAsync(plumbingLoopPopup);
      SO.Synchronize();
      var res = (CMessageResultList)SO.Result;
      return res.Result.Text;
    }

    private EResultConfirm ShowConfirm(uint p_PopupId)
    {
      // Blocks in the same way as ShowList and returns the user's confirm choice.
      var confirmPopup = new CPopupConfirm(this, p_PopupId);
      var SO = CDispatcher.Instance.SendMessageAsync(confirmPopup);
      SO.Synchronize();
      CMessageResultConfirm ret = (CMessageResultConfirm)SO.Result;
      return ret.Result;
    }

    private void DefinePlumbToArea()
    {
      ShowAssistant(CPopupId.Assistant_TargetExpectedPlumbingPoint);
      OpenViewfinder(false);
      ShowWaitingForMeasurement("plumbto_on.png", "plumbto_off.png");
      // Reached after the first point is measured, after ContinueLoop, and after a confirmed
      // retry. Each time, _PointToPlumb stays as it was.
      _State = EComfortPlumbingControllerState.WaitingForExpectedPlumbingPoint;
    }

    private void StartPlumbing(CSensorPoint p_ExpectedPlumbingPoint)
    {
      lock (_Guard)
      {
        try
        {
          // FindPlumbingPoint returns a sync object. CompleteFindPoint later waits on it for the
          // result; the completion itself is announced through FindCompleting.
          _PointFinderSyncObj = _Parent.GetPointFinder().FindPlumbingPoint(_PointToPlumb, p_ExpectedPlumbingPoint);
          ShowProgress();
          _State = EComfortPlumbingControllerState.SearchingPlumbingPoint;
        }
        catch (Exception ex)
        {
          CCommonSensorCommands.ShowErrorMessage("PointFinder::FindPlumbingPoint", ex, _Logger);

          // If the finder cannot be started, the sensor goes back to the last targeted position
          // and the controller returns to Ready.
          UndoPosition();
          ClearProgress();
          _State = EComfortPlumbingControllerState.Ready;
        }
      }
    }

    private void UndoPosition()
    {
      // Moves the sensor to the end of the most recent targeted line. With no lines recorded,
      // nothing is moved.
      if (_TargetedPoints.Count > 0)
      {
        CSensorPoint sensorPoint = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
        // When that end point is the point to plumb itself, the laser is set to Point. When it is
        // a found plumbing point, the laser is set to Blink.
        ELaserMode laserMode = (sensorPoint == _PointToPlumb) ? ELaserMode.Point : ELaserMode.Blink;
        _Parent.SensorPositionAbsolute(sensorPoint.Hz, sensorPoint.V);
        _Parent.SensorLaserMode(laserMode);
      }
    }

    private void OnFindCompleting(CPointFinderInterface p_Sender)
    {
      // Every subscribed controller receives FindCompleting, so only the parent's last controller
      // reacts.
      if (_Parent.LastController == this)
      {//Don't do anything if it's not our active controller.
        lock (_Guard)
        {
          _State = EComfortPlumbingControllerState.Completing;
        }

        // The blocking Synchronize and any popups run on the work item queue, not in the event
        // handler.
        _WorkItemQueue.QueueWorkItem("CompleteFindPoint",
          new WaitCallback(CompleteFindPoint), null);
        this.NotifyStateChanged();
      }
    }

    private void CompleteFindPoint(object p_State)
    {
      lock (_Guard)
      {
        // For example, Abort resetting the state to Ready after the event fired ends up here, and
        // the controller simply stays Ready.
        if (_State != EComfortPlumbingControllerState.Completing)
        {
          _Logger.Warn("unhandled state in ComfortPlumbingController::CompleteFindPoint");
          _State = EComfortPlumbingControllerState.Ready;
        }
        else
        {
          try
          {
            _PointFinderSyncObj.Synchronize();
            ClearProgress();

            object result = _PointFinderSyncObj.Result;

            CSensorPoint finalPp = result as CSensorPoint;
            if (finalPp != null)
            {
              // The finder result is accepted only as a CSensorPoint. Any other result, including
              // null, leads to UndoPosition.
              _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Blink).Synchronize();
              AddTargetedLine(_PointToPlumb, finalPp);
              ActivePoint = finalPp;
              _State = EComfortPlumbingControllerState.Ready;
            }
            else
            {
              UndoPosition();
              _State = EComfortPlumbingControllerState.Ready;
            }
          }
          catch (ExceptionCore ex)
          {
            _Logger.Error("comfort plumbing controller caught exception!", ex);
            ClearProgress();
            // For these two exception identifiers the user is offered a retry. Every other
            // ExceptionCore is shown as an error.
            if (ex.ExceptionID == 11204 || ex.ExceptionID == 11202)
            {
              var result = ShowConfirm(CPopupId.Confirm_RetryPlumbPoint);
              if (result == EResultConfirm.eOk)
              {
                // A retry goes back to measuring the expected plumbing point, so the state becomes
                // WaitingForExpectedPlumbingPoint, not Ready.
                DefinePlumbToArea();
              }
              else
              {
                UndoPosition();
                _State = EComfortPlumbingControllerState.Ready;
              }
            }
            else
            {
              CCommonSensorCommands.ShowErrorMessage("PointFinder::FindPlumbingPoint", ex, _Logger);

              UndoPosition();
              _State = EComfortPlumbingControllerState.Ready;
            }
          }
          catch (Exception ex)
          {
            CCommonSensorCommands.ShowErrorMessage("PointFinder::FindPlumbingPoint", ex, _Logger);

            ClearProgress();
            UndoPosition();
            _State = EComfortPlumbingControllerState.Ready;
          }
          finally
          {
            // The sync object is dropped on every path, so a later completion cannot reuse a
            // finished search.
            _PointFinderSyncObj = null;
          }
        }
      }
      this.NotifyStateChanged();
      this.NotifyModelChanged(this);
    }

    /// <summary>
    /// The 2D ends are each point's horizontal and vertical distance, giving a side-view line from
    /// the point to plumb down or up to the plumbed point.
    /// </summary>
    private void AddTargetedLine(CSensorPoint p_PointToPlumb, CSensorPoint p_PlumbedPoint)
    {
      CPoint2D startPt, endPt;
      if (p_PlumbedPoint != null)
      {
        startPt = new CPoint2D(p_PointToPlumb.GetHorDist(), p_PointToPlumb.GetVertDist());
        endPt = new CPoint2D(p_PlumbedPoint.GetHorDist(), p_PlumbedPoint.GetVertDist());
        _TargetedPoints.Add(new CSensorPointLine(p_PointToPlumb, p_PlumbedPoint, startPt, endPt));
      }
      else
      {
        CPoint2D pt = new CPoint2D(p_PointToPlumb.GetHorDist(), p_PointToPlumb.GetVertDist());
        _TargetedPoints.Add(new CSensorPointLine(p_PointToPlumb, p_PointToPlumb, pt, pt));
      }
    }
  }
}
