using System;
using System.Collections.Generic;
using System.Threading;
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

namespace CyleNor.Application.Toolkit
{
    /// <summary>
    /// Keeps the reference line at index 0 of _TargetedPoints and the line from the start point to
    /// the latest found point at index 1.
    /// </summary>
    public class CParallelController : CToolController, ISpecialController
    {
        #region definitions
        /// <summary>
        /// Name of the parallel controller.
        /// </summary>
        public const string NAME = "PARALLEL";

        /// <summary>
        /// Offset proposed in the distance prompt while no distance has been entered yet, that is,
        /// while _DistanceToParallel is NaN.
        /// </summary>
        private const double DEFAULT_DISTANCE = 1.0;
        #endregion

        #region private members
        /// <summary>
        /// Ready means not started; every other value makes IsStarted true and blocks measurement
        /// file editing.
        /// </summary>
        private EParallelControllerState _State = EParallelControllerState.Ready;

        /// <summary>
        /// Null until SetReferenceLine builds it from the two reference points. Every model-point
        /// conversion in this class depends on it.
        /// </summary>
        private CSensorLocation _SensorLocation = null;

        /// <summary>
        /// start point of the reference line.
        /// </summary>
        private CSensorPoint _StartPoint = null;

        /// <summary>
        /// end point of the reference line.
        /// </summary>
        private CSensorPoint _EndPoint = null;

        /// <summary>
        /// Start treats a non-null plane as proof that a reference line already exists.
        /// SetReferenceLine sets it first, and each found point then replaces it with a plane
        /// through the reference line.
        /// </summary>
        private CPlane _ReferencePlane = null;

        /// <summary>
        /// Rebuilt together with _ReferencePlane; it maps model points into the 2D coordinates
        /// stored in _TargetedPoints.
        /// </summary>
        private CProjection _Projection = null;

        /// <summary>
        /// Offset entered by the user. It stays NaN until the first prompt and survives a
        /// "continue" loop so that it can be proposed again.
        /// </summary>
        private double _DistanceToParallel = double.NaN;
        #endregion

        #region public methods and interface
        /// <summary>
        /// Index 0 is the line added by SetReferenceLine.
        /// </summary>
        public CSensorPointLine ReferenceLine { get { return _TargetedPoints[0]; } }

        public CPlane ReferencePlane { get { return _ReferencePlane; } }

        public CProjection Projection { get { return _Projection; } }

        /// <summary>
        /// Only valid between SetReferenceLine and the next Reset, because _SensorLocation is null
        /// otherwise.
        /// </summary>
        public CModelPoint SensorLocation3D { get { return _SensorLocation.Location; } }

        public double DistanceToParallel { get { return _DistanceToParallel; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        public CParallelController(CToolkitController p_Parent, ILog p_Logger, IWorkItemQueue p_WorkItemQueue)
            : base(p_Parent, p_Logger, p_WorkItemQueue)
        {
            // Publishes the initial Ready state so that observers start in sync.
            NotifyStateChanged();
        }

        #region ISpecialController implementation
        /// <summary>
        /// Reference identifier.
        /// </summary>
        public string Name { get { return NAME; } }

        /// <summary>
        /// Return true, if the controller is ready (not started), else, false is returned.
        /// </summary>
        public bool IsReady { get { return _State == EParallelControllerState.Ready; } }

        /// <summary>
        /// Return true if the controller is started, else, return false.
        /// </summary>
        public bool IsStarted { get { return !IsReady; } }

        /// <summary>
        /// Return true if the controller is waiting for instrument measurement.
        /// </summary>
        public bool IsWaitingForMeasurement
        {
            get
            {
                // WaitingForDesiredPoint and Completing are excluded, because in those states the
                // point finder is working rather than waiting for an instrument measurement.
                return _State == EParallelControllerState.WaitingForEndPoint ||
                       _State == EParallelControllerState.WaitingForStartPoint ||
                       _State == EParallelControllerState.WaitingForTargetPoint;
            }
        }

        /// <summary>
        /// Return true if the controller is waiting for delayed command.
        /// </summary>
        public bool IsWaitingForDelayedCommand { get { return false; } }

        /// <summary>
        /// Return true if the <see cref="Abort"/> method can be called.
        /// </summary>
        public bool IsAbortable { get { return true; } }

        /// <summary>
        /// Return true if the measurement file editing is allowed, else, false is returned.
        /// </summary>
        public bool IsMeasurementEditingAllowed { get { return !IsStarted; } }

        /// <summary>
        /// Start the operation with the given settings.
        /// This method shall be called once. In this method the measurement process can really start.
        /// </summary>
        public void Start()
        {
            // With no reference plane there is nothing to reuse, so the user must measure a new
            // reference line.
            if (_ReferencePlane == null)
            {
                MeasureNewReferenceLineStartPoint();
            }
            else
            {
                // Asks the user whether to define a new reference line or continue with the
                // current one; the popup returns the text of the chosen menu item.
                string succ = ShowList(CPopupId.List_DefineNewReferenceLine);
                if (succ == "popups.4770.list_parallel_loop_new")
                {
                    // Reset clears the old line and points before the new start point is
                    // requested.
                    Reset();
                    MeasureNewReferenceLineStartPoint();
                }
                else if (succ == "popups.4770.list_parallel_loop_continue")
                {
                    // Continuing keeps the reference line and prompts again for the offset,
                    // defaulting to the previous value.
                    MeasureTargetPoint(true);
                }
            }

            // Runs for every branch, including a popup answer that matches neither key and leaves
            // the state unchanged.
            NotifyStateChanged();
            NotifyModelChanged(this);
        }

        /// <summary>
        /// Abort the execution of the controller.
        /// </summary>
        public void Abort()
        {
            Reset();
        }

        /// <summary>
        /// Process a distance measurement with the given response.
        /// </summary>
        /// <returns>
        /// Return true if the process succeed, else false.
        /// A process may return false for instance if the controller was not in the good state to process the response.
        /// </returns>
        public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
        {
            bool ret;
            // A direct cast, so any result type other than CSensorPoint raises
            // InvalidCastException before the state is examined.
            CSensorPoint sensPt = (CSensorPoint)p_Response.Result;

            switch (_State)
            {
                case EParallelControllerState.WaitingForStartPoint:
                    // Each measured point is stored in face one through GetInFaceOne so that all
                    // later geometry uses a consistent representation.
                    _StartPoint = sensPt.GetInFaceOne();
                    ClearWaitingForMeasurement();
                    MeasureNewReferenceLineEndPoint();
                    ret = true;
                    break;

                case EParallelControllerState.WaitingForEndPoint:
                    _EndPoint = sensPt.GetInFaceOne();
                    // Builds the sensor location, plane and projection. This must happen before
                    // MeasureTargetPoint, since the target geometry needs _SensorLocation.
                    SetReferenceLine(_StartPoint, _EndPoint);
                    ClearWaitingForMeasurement();
                    MeasureTargetPoint(true);
                    ret = true;
                    break;

                case EParallelControllerState.WaitingForTargetPoint:
                    CSensorPoint ptLoc = sensPt.GetInFaceOne();
                    ClearWaitingForMeasurement();
                    // Hands the aimed point to the point finder; the final result arrives later
                    // through OnFindCompleting.
                    StartSearchTarget(ptLoc);
                    ret = true;
                    break;

                default:
                    // A response that arrives in Ready, WaitingForDesiredPoint or Completing is
                    // rejected, but observers are still notified below.
                    ret = false;
                    break;
            }

            NotifyStateChanged();
            NotifyModelChanged(this);

            return ret;
        }

        #endregion

        public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
        {
            // Hidden point building is not offered by this controller.
            throw new NotSupportedException();
        }

        public bool ProcessDelayedCommand(object p_Parameter)
        {
            // IsWaitingForDelayedCommand is always false, so delayed commands are rejected.
            throw new NotSupportedException();
        }

        public void HandleConnectionLost()
        {
        }
        #endregion

        protected override void ShowResults()
        {
            // Compares references: results are shown only when the active line ends at something
            // other than the reference end point, that is, for the found target line.
            if ((ActiveLine != null) && (ActiveLine.EndPt != _EndPoint))
            {
                List<CResult> results = new List<CResult>();
                double o,a;
                GetResults(ActivePoint, out o, out a);
                // The ordinate is reported without sign; only the abscissa keeps its direction
                // along the line.
                results.Add(new CResult("ORDINATE", EResultValueType.eDistance, Math.Abs(o)));
                results.Add(new CResult("ABSCISSA", EResultValueType.eDistance, a));
                _Parent.SetResults(results);
            }
            else
            {
                _Parent.SetResults(new List<CResult>());
            }
        }

        /// <summary>
        /// The abscissa is measured along the line from the start point to the foot point, and the
        /// ordinate from the foot point to the target. Example: start (0,0,0), end (10,0,0), target
        /// (4,2,0). The plane x=4 projects the start point to (4,0,0), giving an abscissa of 4 and
        /// an ordinate of 2 times the sensor-side sign.
        /// </summary>
        private void GetResults(CSensorPoint p_TargetPoint, out double p_Ordinate, out double p_Abscissa)
        {
            //3D point
            CModelPoint startPt = new CModelPoint(_StartPoint, _SensorLocation);
            CModelPoint endPt = new CModelPoint(_EndPoint, _SensorLocation);
            CModelPoint targetPt = new CModelPoint(p_TargetPoint, _SensorLocation);
            
            //vectors
            CVector startToEnd = new CVector(startPt, endPt);
            CVector startToTarget = new CVector(startPt, targetPt);
            CVector startToSensor = new CVector(startPt, _SensorLocation.Location);

            //sign
            CVector orthogonal = CVector.CrossProduct(startToTarget, startToEnd);
            //cross product of orthogonal and startToEndLine
            //this cross product should be positive in case the point is has the desired sign
            //above the line, else it should be below
            int sign = Math.Sign(CVector.ScalarProduct(startToSensor, orthogonal));

            //vectors
            CPlane plane = new CPlane(targetPt, startToEnd);
            // Projecting the start point onto the plane through the target, perpendicular to the
            // line, gives the foot point of the target on the line.
            CModelPoint proj = plane.GetPointProjection(startPt);
            // The abscissa becomes negative when the foot point lies behind the start point,
            // opposite to the end point.
            int sign2D = (startToEnd.HasSameDirection(new CVector(startPt, proj)) ? 1 : -1);

            p_Ordinate = proj.GetSlopeDist(targetPt) * sign;
            p_Abscissa = proj.GetSlopeDist(startPt) * sign2D;
        }

        /// <summary>
        /// Works in the plane of the line and the target. axisOrd lies in that plane, perpendicular
        /// to the line; its east component gives the ordinate sign, and the north component of the
        /// target vector minus axisOrd gives the abscissa sign.
        /// </summary>
        private void GetSigns(CModelPoint startPt, CModelPoint endPt, CModelPoint targetPt, out int p_SignOrdinate, out int p_SignAbscissa)
        {
            //vectors
            CVector startToEnd = new CVector(startPt, endPt);
            CVector startToTarget = new CVector(startPt, targetPt);

            //sign
            CVector orthogonal = CVector.CrossProduct(startToTarget, startToEnd);
            //cross product of orthogonal and startToEndLine
            CVector axisOrd = CVector.CrossProduct(startToEnd, orthogonal);
            //this cross product should be positive in case the point is has the desired sign
            //above the line, else it should be below
            p_SignOrdinate = Math.Sign(axisOrd.DeltaEast);

            CVector target2D = startToTarget - axisOrd;//axis abscissa
            //if the point has the desired sign (axis abscissa), vector horizontal result should be positive
            p_SignAbscissa = Math.Sign(target2D.DeltaNorth);
        }

        /// <summary>
        /// Reset the controller.
        /// This method shall be called to return the controller in its state at construction time.
        /// </summary>
        public override void Reset()
        {
            // Geometry fields are cleared before base.Reset, so the controller matches its
            // construction state once the base part has reset.
            _StartPoint = null;
            _EndPoint = null;
            _ReferencePlane = null;
            _Projection = null;
            _SensorLocation = null;
            _DistanceToParallel = double.NaN;
            _State = EParallelControllerState.Ready;
            base.Reset();
        }

        public override void AttachCallback()
        {
            // Each attach must be paired with DetachCallback. A background controller still
            // receives the event, but OnFindCompleting ignores it.
            _Parent.GetPointFinder().FindCompleting += new FindCompletingHandler(OnFindCompleting);
        }

        public override void DetachCallback()
        {
            // A fresh delegate instance unsubscribes the earlier one, because delegates compare
            // equal on target and method.
            _Parent.GetPointFinder().FindCompleting -= new FindCompletingHandler(OnFindCompleting);
        }

        private void MeasureNewReferenceLineStartPoint()
        {
            ClearResults();
            ShowAssistant(CPopupId.Assistant_ParallelMeasureReferenceLine);
            OpenViewfinder(false);
            // The two image names are the icons passed to the waiting indicator for this step.
            ShowWaitingForMeasurement("parallel_on1.png", "parallel_off.png");
            _State = EParallelControllerState.WaitingForStartPoint;
        }

        private void MeasureNewReferenceLineEndPoint()
        {
            OpenViewfinder(false);
            ShowWaitingForMeasurement("parallel_on1.png", "parallel_on2.png");
            _State = EParallelControllerState.WaitingForEndPoint;
        }

        private void MeasureTargetPoint(bool p_GetDistance)
        {
            // Stays true when no prompt is shown, so the target step begins directly.
            bool valid = true;
            if (p_GetDistance)
            {
                // The prompt shows the localized distance unit. A cancelled or invalid entry makes
                // valid false, and the controller then returns to Ready.
                _DistanceToParallel = ShowData(CPopupId.Data_ParallelDistance, new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true, false) },
                    (double.IsNaN(_DistanceToParallel) ? DEFAULT_DISTANCE : _DistanceToParallel), true, out valid);
            }

            if (valid)
            {
                ShowAssistant(CPopupId.Assistant_ParallelMeasureExpectedPoint);
                OpenViewfinder(false);
                ShowWaitingForMeasurement("parallel_on3.png", "parallel_off3.png");
                _State = EParallelControllerState.WaitingForTargetPoint;
            }
            else
            {
                _State = EParallelControllerState.Ready;
            }
        }

        private string ShowList(uint p_Id)
        {
            CParallelLoopPopup dlg = new CParallelLoopPopup(this, String.Empty);
            // Synchronize blocks the calling thread until the user closes the popup.
            SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(dlg);
            syncObj.Synchronize();

            CMessageResultList msgResultList = (CMessageResultList)syncObj.Result;
            CMenuItem item = msgResultList.Result;
            // Start compares this text against the localization keys of the menu items.
            return item.Text;
        }

        private void StartSearchTarget(CSensorPoint p_TargetedPoint)
        {
            //define sense of line
            int side = GetSide(_StartPoint, _EndPoint, p_TargetedPoint);
            // _Guard serializes the finder request with CompleteFindPoint, which runs on the work
            // queue.
            lock (_Guard)
            {
                try
                {
                    //target off a given width in horizontal
                    _PointFinderSyncObj = _Parent.GetPointFinder().FindTargetPoint(_StartPoint, _EndPoint, _DistanceToParallel * side, p_TargetedPoint);
                    ShowProgress();
                    _State = EParallelControllerState.WaitingForDesiredPoint;
                }
                catch (Exception e)
                {
                    _Logger.Error("error returned by PointFinder::FindTargetPoint with reference line!", e);
                    ClearProgress();
                    UndoPosition();
                    _State = EParallelControllerState.Ready;
                }
            }
        }

        /// <summary>
        /// Returns the sign computed by GetTargetedPlane for the aimed point: +1, -1 or 0.
        /// </summary>
        private int GetSide(CSensorPoint _StartPoint, CSensorPoint _EndPoint, CSensorPoint p_TargetedPoint)
        {
            int side;
            CPlane plane = GetTargetedPlane(p_TargetedPoint, out side);
            CProjection proj = plane.GetProjection(_SensorLocation.Location);
            return side;
        }

        private void OnFindCompleting(CPointFinderInterface p_Sender)
        {
            // LastController identifies the foreground controller; results for any other
            // controller are dropped.
            if (_Parent.LastController != this)
            {
                //we are in background
                //simply ignore
            }
            else
            {
                lock (_Guard)
                {
                    _State = EParallelControllerState.Completing;
                }
                // Completion work is moved to the work queue so that the point finder's event
                // thread is not blocked by Synchronize or popups.
                _WorkItemQueue.QueueWorkItem("CompleteFindPoint", new WaitCallback(CompleteFindPoint), null);
                NotifyStateChanged();
            }

        }

        private void CompleteFindPoint(object p_State)
        {
            lock (_Guard)
            {
                // Only a completion scheduled by OnFindCompleting is processed; any other state is
                // logged and forced back to Ready.
                if (_State == EParallelControllerState.Completing)
                {
                    try
                    {
                        _PointFinderSyncObj.Synchronize();
                        ClearProgress();

                        // A null or non-point result is treated as "not found", and the sensor is
                        // turned back to the last point.
                        CSensorPoint targetPoint = _PointFinderSyncObj.Result as CSensorPoint;
                        if (targetPoint != null)
                        {
                            // The new point is stored before ActivePoint is set, so ShowResults
                            // sees the updated _TargetedPoints and planes.
                            AddTargetedPoint(targetPoint);
                            ActivePoint = targetPoint;

                            // Waits until the laser is switched to point mode before showing
                            // results.
                            _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Point).Synchronize();

                            ShowResults();
                        }
                        else
                        {
                            UndoPosition();
                        }
                    }
                    catch (ExceptionCore e)
                    {
                        _Logger.Error("parallel controller caught exception!", e);
                        ClearProgress();
                        ShowError(e, CPopupId.Error_PointNotMeasureable);
                        UndoPosition();
                    }
                    finally
                    {
                        // Runs on success and on failure, so a stale sync object is never reused
                        // and the controller always ends in Ready.
                        _PointFinderSyncObj = null;
                        _State = EParallelControllerState.Ready;
                    }
                }
                else
                {
                    _Logger.Warn("unhandled state in ParallelController::CompleteFindPoint");
                    _State = EParallelControllerState.Ready;
                }
            }

            NotifyStateChanged();
            NotifyModelChanged(this);
        }

        private void SetReferenceLine(CSensorPoint p_StartPoint, CSensorPoint p_EndPoint)
        {
            //prepare 3D to 2D transform for first measure
            _SensorLocation = new CSensorLocation(p_StartPoint, p_EndPoint, CModelPoint.FirstPoint, 0.0, -1);
            CModelPoint startPt = new CModelPoint(p_StartPoint, _SensorLocation);
            CModelPoint endPt = new CModelPoint(p_EndPoint, _SensorLocation);
            //projection plane
            double maxDevSlope = CUnitConverter.GradToRad(40);
            // A flat line is projected onto a horizontal plane; a steeper line is projected onto a
            // plane whose normal points from FirstPoint to the sensor.
            if (Math.Abs(p_StartPoint.GetSlope(p_EndPoint)) < maxDevSlope)
            {
                _ReferencePlane = new CPlane(CModelPoint.FirstPoint, new CVector(0.0, 0.0, 1.0));//horizontal plane
            }
            else
            {
                _ReferencePlane = new CPlane(CModelPoint.FirstPoint, new CVector(CModelPoint.FirstPoint, _SensorLocation.Location));
            }
            _Projection = _ReferencePlane.GetProjection(_SensorLocation.Location, maxDevSlope);

            // The sensor's 2D position is kept consistent with the current projection.
            _SensorLocation2D = _Projection.Transform(_SensorLocation.Location);

            //store line
            _TargetedPoints.Add(new CSensorPointLine(p_StartPoint, p_EndPoint, _Projection.Transform(startPt), _Projection.Transform(endPt)));
        }

        /// <summary>
        /// Gives the plane that contains both the line and the sensor, with its normal taken from
        /// the cross product.
        /// </summary>
        private CPlane GetProjectionPlane(CModelPoint p_StartPoint, CModelPoint p_EndPoint, CModelPoint p_SensorLocation)
        {
            //vectors
            CVector startToEnd = new CVector(p_StartPoint, p_EndPoint);
            CVector startToSensor = new CVector(p_StartPoint, p_SensorLocation);

            //sign cross product
            CVector orthogonal = CVector.CrossProduct(startToSensor, startToEnd);

            //define plane
            return new CPlane(p_StartPoint, orthogonal);
        }

        private void AddTargetedPoint(CSensorPoint p_TargetPoint)
        {
            // Replaces the reference plane with the plane through the line and the found point,
            // oriented toward the sensor.
            _ReferencePlane = GetTargetedPlane(p_TargetPoint);//new side of line
            _Projection = _ReferencePlane.GetProjection(_SensorLocation.Location, CUnitConverter.GradToRad(40));

            _SensorLocation2D = _Projection.Transform(_SensorLocation.Location);

            //define new point
            CPoint2D startPt = _Projection.Transform(new CModelPoint(_TargetedPoints[0].StartPt, _SensorLocation));
            CPoint2D endPt = _Projection.Transform(new CModelPoint(p_TargetPoint, _SensorLocation));

            CSensorPointLine newLine = new CSensorPointLine(_StartPoint, p_TargetPoint, startPt, endPt);
            //prior last
            if (_TargetedPoints.Count == 1)
            {
                _TargetedPoints.Add(newLine);
            }
            else
            {
                _TargetedPoints[1] = newLine;
            }

            //and adapt last
            endPt = _Projection.Transform(new CModelPoint(_TargetedPoints[0].EndPt, _SensorLocation));
            _TargetedPoints[0] = new CSensorPointLine(_TargetedPoints[0].StartPt, _TargetedPoints[0].EndPt, startPt, endPt);
        }

        /// <summary>
        /// Builds the plane through the reference line and the new point. The normal is flipped by
        /// p_Side so that it always points to the sensor side; a zero side leaves a zero normal.
        /// </summary>
        private CPlane GetTargetedPlane(CSensorPoint p_NewPoint, out int p_Side)
        {
            //3D point
            CModelPoint startPt = new CModelPoint(_StartPoint, _SensorLocation);
            CModelPoint endPt = new CModelPoint(_EndPoint, _SensorLocation);
            CModelPoint targetPt = new CModelPoint(p_NewPoint, _SensorLocation);

            //vectors
            CVector startToEnd = new CVector(startPt, endPt);
            CVector startToTarget = new CVector(startPt, targetPt);
            CVector startToSensor = new CVector(startPt, _SensorLocation.Location);

            //sign
            CVector orthogonal = CVector.CrossProduct(startToTarget, startToEnd);
            //cross product of orthogonal and startToEndLine
            p_Side = Math.Sign(CVector.ScalarProduct(startToSensor, orthogonal));
            //reset sign
            orthogonal *= p_Side;//one direction or the other
            //this cross product should be positive in case the point is has the desired sign
            //above the line, else it should be below

            //define plane
            return new CPlane(startPt, orthogonal);
        }

        private CPlane GetTargetedPlane(CSensorPoint p_NewPoint)
        {
            int side;
            return GetTargetedPlane(p_NewPoint, out side);
        }

        private void UndoPosition()
        {
            // With no stored lines there is no position to return to, so the sensor is not moved.
            if (_TargetedPoints.Count > 0)
            {
                // The last stored line ends at the most recently found point, or at the reference
                // end point before any target is found.
                CSensorPoint undoPoint = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
                _Parent.SensorPositionAbsolute(undoPoint.Hz, undoPoint.V);
                _Parent.SensorLaserMode(ELaserMode.Point);
            }
        }
    }
}
