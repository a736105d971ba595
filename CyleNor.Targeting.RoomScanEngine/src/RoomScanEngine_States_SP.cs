/*
 * Runs the plane-search phase of a room scan as singleton states, each doing its work in Do on the
 * shared CRoomScanEngineImplementation context and ending with ChangeState.
 * CStateSPPreparingMeasurement resets the search and either stops a finished scan or goes to
 * CStateSPCalculatingTarget, which aims a target. CStateSPMoving waits on the move action 0,
 * CStateSPMeasuring waits on the measure action 1, and CStateSPCheckingMeasurement judges the new
 * iteration point. Accepted points double TargetedDistance up to DesiredDistance; then
 * CStateSPAcceptingMeasurement stores the point and hands over to the tracking states, a found
 * corner goes to CStateSEPreparingMeasurement, and too many iterations fall back to
 * CStateSLMoving. Failed actions pass through CStateSPRecordingError on action 2, skip requests
 * through the two skipped states, and IterationPoints, TargetedDistance, CornerType, TrackedPlane
 * and LastValidPoint on the context carry data between steps.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Core.Configuration;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
    /// <summary>
    /// Groups the plane-search states; it adds nothing to CStateProcessing but a protected
    /// constructor.
    /// </summary>
    internal abstract class CStateSearchingPlane : CStateProcessing
	{
        protected CStateSearchingPlane()
            : base() { }
	}


    internal class CStateSPPreparingMeasurement : CStateSearchingPlane
	{
        #region Singelton

        /// <summary>
        /// Shared instance: Instance returns null until Create runs and again after Delete, so a
        /// transition made outside that window passes null. Every state in these files follows this
        /// pattern.
        /// </summary>
        private static CStateSPPreparingMeasurement _Instance = null;

        public static CStateSPPreparingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPPreparingMeasurement(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Starts a new search by deciding whether the scan is done, then resets the per-search
        /// values that CStateSPCalculatingTarget and CStateSPCheckingMeasurement read.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            bool scanFinished = false;
            // The finish test runs only once more than one point is stored; with 0 or 1 point,
            // scanFinished stays false and the search always proceeds.
            if (context.PointCounter > 1)
                scanFinished = context.IsScanFinished(context.LastValidPoint.ModelPoint, false);

            // First step length of the search; CStateSPCheckingMeasurement doubles it after each
            // accepted iteration until DesiredDistance is reached.
            context.TargetedDistance = 0.01;
            // Without a tracked plane, the first target calculation aims along the sensor
            // direction instead of a stored normal.
            context.ClearTrackedPlane();
            context.CornerType = ECornerType.None;
            context.IterationPoints.Clear();

            if (scanFinished)
                p_Context.ChangeState(CStateStoppingScan.Instance);
            else
                p_Context.ChangeState(CStateSPCalculatingTarget.Instance);
        }
        #endregion 
    }
	internal class CStateSPAcceptingMeasurement : CStateSearchingPlane
	{
        #region Singelton

        private static CStateSPAcceptingMeasurement _Instance = null;

        public static CStateSPAcceptingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPAcceptingMeasurement(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            int lastIterationcount = context.IterationPoints.Count;
            // Set by CStateSPCheckingMeasurement when it accepts an iteration, which is the only
            // shown path into this state.
            CIterationPoint iter = context.TemporaryAcceptedIteration;
            double angle = context.CalcAngleCompleted(iter.ModelPoint);
            // A point is stored only when PointCounter is 1 or the swept angle has grown; e.g.
            // with AngleCompleted 90, an angle of 92 is stored, while 89 stops the scan.
            if (context.PointCounter == 1 || angle > context.AngleCompleted)
            {
                CPoint curValPoint = context.StoreMeasurement(iter);
                context.PointCounter++;

                // Shifted before the overwrite, so SecondLastValidPoint keeps the previous
                // LastValidPoint.
                context.SecondLastValidPoint = context.LastValidPoint;
                context.LastValidPoint = curValPoint;
                context.AngleCompleted = angle;

                // A found plane point hands control to the tracking phase.
                p_Context.ChangeState(CStateTPPreparingMeasurement.Instance);
            }
            else
                p_Context.ChangeState(CStateStoppingScan.Instance);            
        }
        #endregion 
    }
    //--------------------------------------

	internal abstract class CStateTrackingPlane : CStateProcessing
	{
        protected CStateTrackingPlane()
            : base() { }
	}


	internal class CStateSPRecordingError : CStateTrackingPlane
	{
        #region Singelton

        private static CStateSPRecordingError _Instance = null;
        /// <summary>
        /// Kept on the shared instance because SkipPoint re-enters this state without parameters;
        /// Do then reuses the code stored on the earlier entry.
        /// </summary>
        private int _ErrorCode;

        public static CStateSPRecordingError Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPRecordingError(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            // get parameters
            if (p_Parameters != null && p_Parameters.Length > 0)
                _ErrorCode = (int)p_Parameters[0];
            int errorCode = _ErrorCode;
            // Action 2 is the one CStateSPMoving and CStateSPMeasuring pass along when they report
            // an error.
            Action moveAction = context.GetAction(2);

            SyncObject move = moveAction.GetServerSyncObj();
            // Blocks until the action ends; for any reason other than ActionsDone, Do returns
            // without a transition.
            EInterruptReason move_status = p_Context.WaitOnActionDone(move);

            if (move_status == EInterruptReason.ActionsDone)
            {
                CResponse move_resp = (CResponse)move.Result;
                moveAction.Done();

                CMeasurementError error = context.CreateMeasurementError(move_resp, errorCode);
                context.StoreError(error);

                // After the error is stored, this search is abandoned: the context is prepared
                // with RECOVERY_SAMPLE_DISTANCE and control goes to CStateSLMoving with the move
                // action 0.
                context.PrepareContext(RECOVERY_SAMPLE_DISTANCE, false, 0);
                p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
            }
        }

        /// <summary>
        /// Signals completion on the current command's client sync object, then re-enters this
        /// state so that Do waits on action 2 again with the stored error code.
        /// </summary>
        public override void SkipPoint(StateMachineContext p_Context)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;
            context.GetCurrentCommandContext().GetClientSyncObj().SignalCompletion();
            p_Context.ChangeState(this);
        }

        #endregion 
    }
    //--------------------------------------
	internal abstract class CStateSPTargeting : CStateSearchingPlane
	{
        protected CStateSPTargeting()
            : base() { }
	}

	internal class CStateSPCalculatingTarget : CStateSPTargeting
	{
        #region Singelton

        private static CStateSPCalculatingTarget _Instance = null;

        public static CStateSPCalculatingTarget Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPCalculatingTarget(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Chooses a wall normal in the scan plane and stores the supposed wall through the last
        /// valid point. It then sets a target TargetedDistance away along that normal before
        /// starting the move.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            int iterations = context.IterationPoints.Count;
            context.Logger.Debug("SearchingPlane Calc.Target iterations=" + iterations.ToString());

            // Der letzte gültige Messpunkt
            CModelPoint lastPoint = context.LastValidPoint.ModelPoint;
            CVector normal, normal2;
            
            // With no iterations yet, the normal comes from the tracked plane or the sensor
            // direction. Otherwise it is Plane.Normal crossed with the vector between the last
            // valid point and the newest iteration point, which lies in the scan plane at right
            // angles to that vector.
            if (iterations == 0)
            {
                // For a vector v, Plane.Normal × (v × Plane.Normal) equals v·|n|² − n·(n·v).
                // Applied to the vector between the last point and the sensor location, this
                // removes v's component along the scan-plane normal.
                if (context.TrackedPlane == null)
                {
                    // Die letzte Laserposition, um die Richtung auf die kommende Wand zu ermitteln
                    CSensorLocation lastLocation = context.CurrentSensorLocation;

                    // Linie auf die kommende Wand
                    normal2 = new CVector(lastPoint, lastLocation.Location);
                    // Die Normale der Suchebene senkrecht zur neuen Suchebene wird nach rechts gedreht da der Skaner links ist.
                    normal = CVector.CrossProduct(context.Plane.Normal, CVector.CrossProduct(normal2, context.Plane.Normal));
                    
                    context.Logger.Debug("  TrackedPlane=null, normal=" + normal.ToString());
                }
                else
                {
                    // Once a plane has been accepted, new searches with no iterations reuse its
                    // normal.
                    normal = context.TrackedPlane.Normal;
                    context.Logger.Debug("  TrackedPlane.Normal=" + normal.ToString());
                }
            }
            else
            {
                // Linie auf die kommende Wand
                CVector p1p2 = new CVector(lastPoint, context.IterationPoints[iterations - 1].ModelPoint);
                // Die Normale der Suchebene senkrecht zur neuen Suchebene wird nach rechts gedreht da der Skaner links ist.
                normal = CVector.CrossProduct(context.Plane.Normal, p1p2);

                context.Logger.Debug("  LastPoint=" + lastPoint.ToString());
                context.Logger.Debug("  iter.Point=" + context.IterationPoints[iterations - 1].ModelPoint.ToString());
                context.Logger.Debug("  p1p2=" + p1p2.ToString());
                context.Logger.Debug("  normal=" + normal.ToString());
            }
            // SupposedWall passes through the last valid point with the chosen normal.
            context.SupposedWall = new CPlane(lastPoint, normal);

            // calc target and distance
            CModelPoint tp = context.CalculateTarget(context.TargetedDistance, normal);
            // The target is set before the transition hands action 0 to CStateSPMoving, which
            // waits for that move.
            context.SetTarget(tp);

            p_Context.ChangeState(CStateSPMoving.Instance, p_Context.GetAction(0));
        }
        #endregion 
    }

    internal class CStateSPMoving : CStateSPTargeting
	{
        #region Singelton

        private static CStateSPMoving _Instance = null;

        public static CStateSPMoving Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPMoving(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Waits on the move action 0. A good response leads to measuring with action 1, an error
        /// response to CStateSPRecordingError with action 2 and the sensor's error code, and other
        /// interrupt reasons return without a transition.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;
            
            Action moveAction = p_Context.GetAction(0);
            
            SyncObject move = moveAction.GetServerSyncObj();
            EInterruptReason move_status = p_Context.WaitOnActionDone(move);

            if (move_status == EInterruptReason.ActionsDone)
            {
                CResponse move_resp = (CResponse)move.Result;
                moveAction.Done();

                if (move_resp.IsError == false)
                {
                    p_Context.ChangeState(CStateSPMeasuring.Instance, p_Context.GetAction(1));
                }

                else p_Context.ChangeState(CStateSPRecordingError.Instance, p_Context.GetAction(2), new object[] { move_resp.ErrorCode });
            }
        }

        /// <summary>
        /// A stop request during the move goes to CStateMovingStopped instead of waiting further.
        /// </summary>
        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMovingStopped.Instance);
        }

        /// <summary>
        /// A skip during the move is completed in CStateSPMovingSkipped, which still waits on
        /// action 0.
        /// </summary>
        public override void SkipPoint(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateSPMovingSkipped.Instance);
        }

        #endregion 
    }
    //--------------------------------------

    internal class CStateSPMeasuring : CStateSPTargeting
	{
        #region Singelton

        private static CStateSPMeasuring _Instance = null;

        public static CStateSPMeasuring Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPMeasuring(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Waits on the measure action 1. A good result is appended to IterationPoints for
        /// checking; an error goes to CStateSPRecordingError with action 2.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;
            Action measureAction = p_Context.GetAction(1);

            SyncObject measure = measureAction.GetServerSyncObj();
            EInterruptReason measure_status = p_Context.WaitOnActionDone(measure);

            if (measure_status == EInterruptReason.ActionsDone)
            {
                CResponse measure_resp = (CResponse)measure.Result;
                measureAction.Done();

                // store response
                if (measure_resp.IsError == false)
                {
                    // Pairs the sensor point with the current sensor location, so the iteration
                    // keeps the position it was measured from.
                    context.IterationPoints.Add(new CIterationPoint((CSensorPoint)measure_resp.Result, context.CurrentSensorLocation));
                    p_Context.ChangeState(CStateSPCheckingMeasurement.Instance);
                }

                else p_Context.ChangeState(CStateSPRecordingError.Instance, p_Context.GetAction(2), new object[] { measure_resp.ErrorCode });
            }
        }

        /// <summary>
        /// Stop and skip requests during measuring go to the measuring counterparts of the moving
        /// handlers.
        /// </summary>
        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringStopped.Instance);
        }

        public override void SkipPoint(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateSPMeasuringSkipped.Instance);
        }

        #endregion 
    }

    internal class CStateSPCheckingMeasurement : CStateSPTargeting
	{
        #region Singelton

        private static CStateSPCheckingMeasurement _Instance = null;

        public static CStateSPCheckingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPCheckingMeasurement(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Judges the newest iteration point against the target step and the scan plane. It then
        /// accepts the point, hands a detected corner to CStateSEPreparingMeasurement, retries, or
        /// falls back to recovery.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            // At least one iteration exists here, because CStateSPMeasuring adds one just before
            // entering this state.
            int iterations = context.IterationPoints.Count;
            context.Logger.Debug("  Iterations=" + iterations.ToString());

            CModelPoint tempAccepted = null;
            // Reference point: the last temporarily accepted iteration if there is one, otherwise
            // the last valid point.
            if (context.TemporaryAcceptedIteration == null)
                tempAccepted = context.LastValidPoint.ModelPoint;
            else
                tempAccepted = context.TemporaryAcceptedIteration.ModelPoint;

            // calc distance of iteration from last valid point
            context.IterationPoints[iterations - 1].DistanceFromLastPoint = new CVector(context.LastValidPoint.ModelPoint, context.IterationPoints[iterations - 1].ModelPoint).Length;

            // deviation from target point
            double deviation = context.IterationPoints[iterations - 1].DistanceFromLastPoint - context.TargetedDistance;

            // deviation from plane
            double deviationPlane = context.Plane.GetDistance(context.IterationPoints[iterations - 1].ModelPoint);
            // Stores the distance to the scan plane. The step deviation above is the distance from
            // the last valid point minus TargetedDistance; e.g. 0.043 measured against a 0.04 step
            // gives 0.003.
            context.IterationPoints[iterations - 1].DistanceFromPlane = deviationPlane;
            context.Logger.Debug("  Deviation from target distance=" + deviation.ToString("F3"));
            context.Logger.Debug("  Deviation from plane=" + deviationPlane.ToString("F3"));

            // Toleranz aus der Anwendungskonfiguration
            double tolerance = CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation;

            // A point is accepted only when both deviations are within tolerance and no corner is
            // found; e.g. with tolerance 0.005, deviations of 0.003 and 0.002 accept the point.
            bool pointAccepted = false;
            // Off the scan plane, corner detection needs at least three iterations; with fewer,
            // CornerType is not reassigned here.
            if (Math.Abs(deviationPlane) > tolerance)
            {
                if (iterations >= 3)
                {
                    // Falls zwei Punkte vorher die Grenze von außen angefahren wurde, wird hier versucht, die Kante auf der Wand zu finden.
                    // Es wird von dem Ender oder Beginn der Ebene aus über diese Linie überprüft, welcher der ist, deren Abstand
                    // zur aktuellen Ebene am höchsten ist.

                    CModelPoint nextPoint2 = context.GetClosestToScanPlane().ModelPoint;

                    // Linie auf die kommende Wand
                    CVector p1p2 = new CVector(tempAccepted, nextPoint2);
                    // Die Normale der Suchebene senkrecht zur neuen Suchebene wird nach rechts gedreht da der Skaner links ist.
                    CVector orto = CVector.CrossProduct(context.Plane.Normal, p1p2);
                    // Scales the direction to unit length before GetCornerType classifies it
                    // against the reference point.
                    orto *= 1.0 / orto.Length;

                    context.CornerType = context.GetCornerType(orto, tempAccepted);
                }
            }
            else
            {
                // Eine Ecke kann möglich sein, wenn der Vorgänger und der aktuelle den gleichen Abstand zur Ebene hat aber einen anderen
	            // zur letzten Position.
                CVector p1p2 = new CVector(context.LastValidPoint.ModelPoint, context.IterationPoints[iterations - 1].ModelPoint);
                // Even within tolerance of the plane, a corner is checked using the vector between
                // the last valid point and the newest iteration.
                CVector orto = CVector.CrossProduct(context.Plane.Normal, p1p2);

                context.CornerType = context.GetCornerType(orto, tempAccepted);

                // accept point?
                if (context.CornerType == ECornerType.None && Math.Abs(deviationPlane) <= tolerance && Math.Abs(deviation) <= tolerance)
                {
                    // Remembers this iteration as the new reference point and as the point
                    // CStateSPAcceptingMeasurement will store.
                    context.TemporaryAcceptedIteration = context.IterationPoints[iterations - 1];
                    pointAccepted = true;
                }
            }

            if (pointAccepted)
            {
                // tempAccepted was read before the update above, so the tracked plane is set from
                // the previous reference point, not from the iteration just accepted.
                context.SetTrackedPlane(tempAccepted);

                // Clearing the iterations makes the next target calculation start from the tracked
                // plane's normal.
                context.IterationPoints.Clear();
                // With DesiredDistance 0.05, the steps run 0.01, 0.02, 0.04, then Math.Min gives
                // 0.05; accepting at 0.05 moves on to CStateSPAcceptingMeasurement.
                if (context.TargetedDistance >= context.DesiredDistance)
                    p_Context.ChangeState(CStateSPAcceptingMeasurement.Instance);
                else
                {
                    context.TargetedDistance = Math.Min(context.DesiredDistance, context.TargetedDistance * 2);
                    p_Context.ChangeState(CStateSPCalculatingTarget.Instance);
                }
            }
            else if (context.CornerType != ECornerType.None)
                p_Context.ChangeState(CStateSEPreparingMeasurement.Instance);
            else
            {
                // Wand neu bestimmen
                if (iterations > context.MaxIterations)
                {
                    // More iterations than MaxIterations without acceptance or a corner abandon
                    // this search; with MaxIterations 5, the sixth failed iteration leads here.
                    context.PrepareContext(RECOVERY_SAMPLE_DISTANCE, false, 0);
                    p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
                }

                else p_Context.ChangeState(CStateSPCalculatingTarget.Instance);
            }
        }

        #endregion 
    }
    //--------------------------------------

    internal class CStateSPMovingSkipped : CStateSearchingPlane
	{
        #region Singelton

        private static CStateSPMovingSkipped _Instance = null;

        public static CStateSPMovingSkipped Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPMovingSkipped(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Finishes a skip requested while moving: waits for the move action 0 to end and signals
        /// the skip. It then resumes sampling in CStateSLMoving with action 0, after preparing the
        /// context with DesiredDistance and a count of 1.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            Action measureAction = p_Context.GetAction(0);
            SyncObject measure = measureAction.GetServerSyncObj();
            EInterruptReason measure_status = p_Context.WaitOnActionDone(measure);

            if (measure_status == EInterruptReason.ActionsDone)
            {
                measureAction.Done();

                context.SignalPointSkipped();
                context.PrepareContext(context.DesiredDistance, false, 1);
                p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
            }
        }

        #endregion 
    }
	internal class CStateSPMeasuringSkipped : CStateSearchingPlane
	{
        #region Singelton

        private static CStateSPMeasuringSkipped _Instance = null;

        public static CStateSPMeasuringSkipped Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateSPMeasuringSkipped(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Works like CStateSPMovingSkipped, but waits on the measure action 1 that was running
        /// when the skip arrived.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            Action measureAction = p_Context.GetAction(1);
            SyncObject measure = measureAction.GetServerSyncObj();
            EInterruptReason measure_status = p_Context.WaitOnActionDone(measure);

            if (measure_status == EInterruptReason.ActionsDone)
            {
                measureAction.Done();

                context.SignalPointSkipped();
                context.PrepareContext(context.DesiredDistance, false, 1);
                p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
            }
        }
        #endregion 
    }

    //--------------------------------------
}
