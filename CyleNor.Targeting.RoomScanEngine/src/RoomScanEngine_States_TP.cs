/*
 * Runs the plane-tracking phase that follows a found plane, as singleton states working on the
 * shared CRoomScanEngineImplementation context. CStateTPPreparingMeasurement clears the iterations
 * and either stops a finished scan or goes to CStateTPCalculatingTarget, which aims
 * TargetedDistance along a normal and passes the move action 0 to CStateTPMoving. A good move
 * continues to CStateTPMeasuring with action 1. CStateTPAcceptingMeasurement stores a point,
 * resets TargetedDistance to DesiredDistance and loops back while the swept angle keeps growing.
 * Move errors go through CStateTPRecordingError, which lengthens the next step through
 * TrackingPlanePointsToSkip, and skipped moves jump ahead through CStateSLMoving.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
    internal class CStateTPPreparingMeasurement : CStateTrackingPlane
    {
        #region Singelton

        private static CStateTPPreparingMeasurement _Instance = null;

        public static CStateTPPreparingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPPreparingMeasurement(); }
        public static void Delete() { _Instance = null; }

        /// <summary>
        /// The private constructor leaves Create as the only way to build the shared instance.
        /// </summary>
        private CStateTPPreparingMeasurement()
            : base()
        {
        }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Begins each tracked point with the same finish test as the search phase, run once more
        /// than one point is stored. Clearing IterationPoints makes CStateTPCalculatingTarget use
        /// the tracked plane's normal.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            bool scanFinished = false;
            if (context.PointCounter > 1)
                scanFinished = context.IsScanFinished(context.LastValidPoint.ModelPoint, false);

            context.IterationPoints.Clear();

            if (scanFinished)
                p_Context.ChangeState(CStateStoppingScan.Instance);
            else
                p_Context.ChangeState(CStateTPCalculatingTarget.Instance);
        }
        #endregion 
    }

    internal class CStateTPAcceptingMeasurement : CStateTrackingPlane
    {
        #region Singelton

        private static CStateTPAcceptingMeasurement _Instance = null;

        public static CStateTPAcceptingMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPAcceptingMeasurement(); }
        public static void Delete() { _Instance = null; }

        private CStateTPAcceptingMeasurement()
            : base()
        {
        }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Stores the newest iteration point and loops to the next point when the swept angle has
        /// grown or PointCounter is 0; otherwise it stops the scan.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            int iterations = context.IterationPoints.Count;
            // Reads the last iteration, so at least one must exist.
            CIterationPoint iterp = context.IterationPoints[iterations - 1];
            double angle = context.CalcAngleCompleted(iterp.ModelPoint);
            if (context.PointCounter == 0 || angle > context.AngleCompleted)
            {
                CPoint curValPoint = context.StoreMeasurement(iterp);
                context.PointCounter++;

                context.SecondLastValidPoint = context.LastValidPoint;
                context.LastValidPoint = curValPoint;
                // A stored point ends any run of errors: the skip count returns to 0 and the next
                // step to one DesiredDistance.
                context.TrackingPlanePointsToSkip = 0;
                context.TargetedDistance = context.DesiredDistance;
                context.AngleCompleted = angle;

                p_Context.ChangeState(CStateTPPreparingMeasurement.Instance);
            }
            else
                p_Context.ChangeState(CStateStoppingScan.Instance);            
        }
        #endregion 
    }
    //--------------------------------------

    internal class CStateTPRecordingError : CStateTrackingPlane
    {
        #region Singelton

        private static CStateTPRecordingError _Instance = null;
        /// <summary>
        /// Kept on the instance so that a re-entry from SkipPoint, which passes no parameters,
        /// reuses the stored code.
        /// </summary>
        private int _ErrorCode;

        public static CStateTPRecordingError Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPRecordingError(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Waits on action 2 and records the error, then retries the next point further away while
        /// staying in the tracking phase.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            // get parameters
            if (p_Parameters != null && p_Parameters.Length > 0)
                _ErrorCode = (int)p_Parameters[0];
            int errorCode = _ErrorCode;
            Action moveAction = context.GetAction(2);
            SyncObject move = moveAction.GetServerSyncObj();

            try
            {
                if (p_Context.WaitOnActionDone(move) == EInterruptReason.ActionsDone)
                {
                    CResponse move_resp = (CResponse)move.Result;
                    moveAction.Done();

                    CMeasurementError error = context.CreateMeasurementError(move_resp, errorCode);
                    context.StoreError(error);

                    // Each recorded error widens the next step; with DesiredDistance 0.1, the
                    // first error gives 0.2 and the second 0.3, until a point is accepted.
                    context.TrackingPlanePointsToSkip++;
                    context.TargetedDistance = context.DesiredDistance * (context.TrackingPlanePointsToSkip + 1);

                    context.IterationPoints.Clear();
                    context.ChangeState(CStateTPPreparingMeasurement.Instance);
                    return;
                }
            }
            catch
            {
                // An exception while waiting or handling the response still completes the action
                // and stores an error built from a set code and the passed one.
                moveAction.Done();

                CMeasurementError error = new CMeasurementError(900, (uint)errorCode);
                context.StoreError(error);

                // This path does not raise the skip count on the context; it hands the widened
                // distance and count to PrepareContext, e.g. a count of 0 gives one
                // DesiredDistance and 1.
                int pointsToSkip = context.TrackingPlanePointsToSkip + 1;
                context.PrepareContext(context.DesiredDistance * pointsToSkip, true, pointsToSkip);
                context.ChangeState(CStateTPPreparingMeasurement.Instance);
                return;
            }
        }

        /// <summary>
        /// Completes the current command's client sync object, then re-enters so that Do waits on
        /// action 2 again.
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

    internal abstract class CStateTPTargeting : CStateTrackingPlane
	{
        protected CStateTPTargeting()
            : base() { }
	}

	internal class CStateTPCalculatingTarget : CStateTPTargeting
	{
        #region Singelton

        private static CStateTPCalculatingTarget _Instance = null;

        public static CStateTPCalculatingTarget Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPCalculatingTarget(); }
        public static void Delete() { _Instance = null; }

        private CStateTPCalculatingTarget()
            : base()
        {
        }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Aims the next tracked point TargetedDistance along a normal in the scan plane and starts
        /// the move with action 0.
        /// </summary>
        public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
        {
            CRoomScanEngineImplementation context = (CRoomScanEngineImplementation)p_Context;

            int iterations = context.IterationPoints.Count;
            context.Logger.Debug("TrackingPlane: iterations=" + iterations.ToString());

            // Der letzte gültige Messpunkt
            CModelPoint lastPoint = context.LastValidPoint.ModelPoint;
            CVector normal, normal2;
            // With no iterations, the tracked plane's normal is used, so TrackedPlane must already
            // be set, as CStateSPCheckingMeasurement does when it accepts a point.
            if (iterations == 0)
                normal = context.TrackedPlane.Normal;
            else
            {
                // With iterations, the normal lies in the scan plane at right angles to the vector
                // between the last valid point and the newest iteration.
                normal2 = new CVector(lastPoint, context.IterationPoints[iterations - 1].ModelPoint);
	            // Die Normale der Suchebene senkrecht zur neuen Suchebene wird nach rechts gedreht da der Skaner links ist.
	            normal = CVector.CrossProduct(context.Plane.Normal, normal2);
            }
            context.SupposedWall = new CPlane(lastPoint, normal);

            // calc target and distance
            CModelPoint tp = context.CalculateTarget(context.TargetedDistance, normal);
            context.SetTarget(tp);

            p_Context.ChangeState(CStateTPMoving.Instance, p_Context.GetAction(0));
        }
        #endregion 
    }

    internal class CStateTPMoving : CStateTPTargeting
	{
        #region Singelton

        private static CStateTPMoving _Instance = null;

        public static CStateTPMoving Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPMoving(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Waits on the move action 0. Success continues to CStateTPMeasuring with action 1, an
        /// error response goes to CStateTPRecordingError with action 2 and its code, and other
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
                    p_Context.ChangeState(CStateTPMeasuring.Instance, p_Context.GetAction(1));
                }

                else p_Context.ChangeState(CStateTPRecordingError.Instance, p_Context.GetAction(2), new object[] { move_resp.ErrorCode });
            }
        }

        /// <summary>
        /// Stop and skip requests during the move go to CStateMovingStopped or
        /// CStateTPMovingSkipped.
        /// </summary>
        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMovingStopped.Instance);
        }

        public override void SkipPoint(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateTPMovingSkipped.Instance);
        }

        #endregion 
    }
    //--------------------------------------


    internal class CStateTPMovingSkipped : CStateTrackingPlane
    {
        #region Singelton

        private static CStateTPMovingSkipped _Instance = null;

        public static CStateTPMovingSkipped Instance
        {
            get { return _Instance; }
        }

        public static void Create() { _Instance = new CStateTPMovingSkipped(); }
        public static void Delete() { _Instance = null; }

        #endregion

        #region Event-Handlers

        /// <summary>
        /// Completes a skip during the move: waits on action 0 and signals the skip. It then
        /// resumes sampling in CStateSLMoving two steps past the current skip count.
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
                // With no prior errors, the count is 2 and the distance is twice DesiredDistance.
                int pointsToSkip = context.TrackingPlanePointsToSkip + 2;
                context.PrepareContext(context.DesiredDistance * pointsToSkip, true, pointsToSkip);
                p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
            }
        }

        #endregion 
    }
    //--------------------------------------
}
