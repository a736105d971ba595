/*
 * Defines the states of the room-scan engine's state machine, each one a singleton that the engine
 * creates and clears. The abstract base rejects every scan command with ExceptionInvalidState, and
 * each concrete state overrides only the commands and lifecycle hooks it accepts. The surface scan
 * cycles through CStatePreparingPoint, CStateFindingProjectionPoint and then CStateStoringPoint or
 * CStateStoringError, advancing SurfacePointIndex after each stored point or error until it
 * reaches the number of targets. Pausing keeps the interrupted state as history; stopping from
 * CStatePaused chooses a stopped state that waits for the pending action before stopping. All
 * states share data through the CRoomScanEngineImplementation passed as the context.
 */
using System;
using System.Diagnostics;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
    /// <summary>
    /// Every command defaults to throwing ExceptionInvalidState with the context ID, so a command
    /// sent to a state that does not override it fails instead of being ignored.
    /// </summary>
    internal abstract class CStateRoomScanEngine : SubsystemState
    {
        protected const double RECOVERY_SAMPLE_DISTANCE = 0.02;
        protected const double MIN_SAMPLE_DISTANCE = 0.005;
        protected const double LASER_RADIUS = 0.005;

        public virtual void StartRoomScan(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void StartSurfaceScan(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void StopScan(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void SkipPoint(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void ChangeSampleDistance(StateMachineContext p_Context, double p_SampleDistance)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }
    }

    /// <summary>
    /// Base for states that run scan work: suspending moves to CStatePaused, and SaveHistory
    /// returns the running state itself so CStatePaused.Resume can go back to it.
    /// </summary>
    internal abstract class CStateProcessing : CStateRoomScanEngine
    {
        public override void Suspend(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStatePaused.Instance);
        }

        public override State SaveHistory(StateMachineContext p_Context)
        {
            return this;
        }

        /// <summary>
        /// The failure is logged, the shell is told the scan finished, and the machine returns to
        /// CStateReady instead of staying in the state that failed.
        /// </summary>
        public override void CleanupStop(StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;
            CRoomScanEngineInterface interf = (CRoomScanEngineInterface)implementation.GetInterface();

            implementation.Logger.Warn(
                String.Format("handling CleanupStop in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()),
                p_ExceptionContext);

            // tell the shell that the scan is finished
            interf.NotifyScanFinished();

            // change state
            p_Context.ChangeState(CStateReady.Instance);
        }

        /// <summary>
        /// Same handling as CleanupStop, for errors raised during initialize cleanup.
        /// </summary>
        public override void CleanupInitialize(StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;
            CRoomScanEngineInterface interf = (CRoomScanEngineInterface)implementation.GetInterface();

            implementation.Logger.Warn(
                String.Format("handling CleanupInitialize in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()),
                p_ExceptionContext);

            interf.NotifyScanFinished();
            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    /// <summary>
    /// Groups the surface-scan loop states; it adds no behaviour of its own.
    /// </summary>
    internal abstract class CScanningSurface : CStateProcessing
    {
    }

    internal class CStatePreparingPoint : CScanningSurface
    {
        /// <summary>
        /// Singleton slot filled by Create and cleared by Delete from the state machine engine;
        /// every concrete state class in this file follows this pattern.
        /// </summary>
        private static CStatePreparingPoint _Instance;
        public static CStatePreparingPoint Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStatePreparingPoint();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Loads the target at SurfacePointIndex into the implementation, then moves to
        /// CStateFindingProjectionPoint together with action 3, CActionFindProjectionPoint. An
        /// empty SurfaceTargets array makes the indexing throw.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;

            // prepare the point
            implementation.SetSurfaceTarget(implementation.SurfaceTargets[implementation.SurfacePointIndex]);
            p_Context.ChangeState(CStateFindingProjectionPoint.Instance, implementation.GetAction(3));
        }
    }

    internal class CStateFindingProjectionPoint : CScanningSurface
    {
        private static CStateFindingProjectionPoint _Instance;
        public static CStateFindingProjectionPoint Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFindingProjectionPoint();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Waits for the projection-point search, and only an ActionsDone wake-up moves on; any
        /// other interrupt reason leaves the state unchanged. Any error other than a lost sensor
        /// connection is recorded as a failed point instead of ending the scan.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;

            // fetch the action
            Action lActionFindPoint = p_Context.GetAction(3);
            SyncObject lSyncFindPoint = lActionFindPoint.GetServerSyncObj();

            try
            {
                // wait for the action
                EInterruptReason interruptReason = p_Context.WaitOnActionDone(lSyncFindPoint);
                if (interruptReason == EInterruptReason.ActionsDone)
                {
                    // The search result is taken as the measured point; Done is called on the
                    // action before the point is used, and it is also called on both error paths
                    // below.
                    CSensorPoint point = (CSensorPoint)lSyncFindPoint.GetResult();

					lActionFindPoint.Done();//because of exception on Reset

                    // add the point
                    implementation.AddIterationPoint(point);

                    // start the storing the point
                    p_Context.ChangeState(CStateStoringPoint.Instance);
                }
            }
            catch (ExceptionCore)
            {
                // A lost connection ends the scan. The ExceptionCleanupStop thrown here is not
                // caught by the catch (Exception) below, because one catch clause of a try does
                // not catch exceptions thrown by another.
                if (implementation.Sensor.SensorData.State == CyleNor.Sensor.HardwareInterface.ESensorState.Disconnected)
                {
                    Exception innerException = new ExceptionDeviceConnectionLost("CyleNor.Targeting.RoomScanEngine", ID.IdeConnectionLost);
                    throw new ExceptionCleanupStop("CyleNor.Targeting.RoomScanEngine", ID.IdeConnectionLost, innerException);
                }
                else
                {
                    // this didn't work, try taking the next point
					lActionFindPoint.Done();//because of exception on Reset
                    p_Context.ChangeState(CStateStoringError.Instance);
                }
            }
            catch (Exception)
            {
                // this didn't work, try taking the next point
				lActionFindPoint.Done();//because of exception on Reset
                p_Context.ChangeState(CStateStoringError.Instance);
            }
        }

        /// <summary>
        /// A skip during the search moves to CStateSkippingFindingPoint together with action 4,
        /// CActionStopFindProjectionPoint.
        /// </summary>
        public override void SkipPoint(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateSkippingFindingPoint.Instance, p_Context.GetAction(4));
        }
    }

    internal class CStateSkippingFindingPoint : CScanningSurface
    {
        private static CStateSkippingFindingPoint _Instance;
        public static CStateSkippingFindingPoint Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateSkippingFindingPoint();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Waits for both the search action and its stop action, releases both, and records the
        /// point as an error so the loop goes on to the next target.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;
            // The command context is fetched before waiting so the finally block can signal it;
            // the skip command therefore completes even when the wait throws or ends for another
            // reason.
            Command context = implementation.GetCurrentCommandContext();

            // fetch the action
            Action actionStop = p_Context.GetAction(4);
            Action actionMeasure = p_Context.GetAction(3);
            SyncObject synctMeasure = actionMeasure.GetServerSyncObj();
            SyncObject synctStop = actionStop.GetServerSyncObj();
            SyncObjArray waitArray = new SyncObjArray() { synctMeasure, synctStop };
            try
            {
                // wait for the action
                EInterruptReason interruptReason = p_Context.WaitOnActionDone(waitArray);

                if (interruptReason == EInterruptReason.ActionsDone)
                {
                    actionStop.Done();
                    actionMeasure.Done();
                    p_Context.ChangeState(CStateStoringError.Instance);
                }
            }
            catch (Exception)
            {
                // this didn't work, try taking the next point
                actionStop.Done();
                actionMeasure.Done();
                p_Context.ChangeState(CStateStoringError.Instance);
            }
            finally
            {
                context.SignalCompletion();
            }
        }
    }

    internal class CStateStoringPoint : CScanningSurface
    {
        private static CStateStoringPoint _Instance;
        public static CStateStoringPoint Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateStoringPoint();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Stores the newest iteration point, the one CStateFindingProjectionPoint has just added,
        /// and removes it so IterationPoints does not grow from target to target.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;

            // store the point
            CIterationPoint point = implementation.IterationPoints[implementation.IterationPoints.Count - 1];
            implementation.StoreSurfaceMeasurement(point);
            implementation.IterationPoints.Remove(point);

            // prepare the next point in the sequence
            if (++implementation.SurfacePointIndex < implementation.SurfaceTargets.Length)
            {
                // The index is incremented before the test. For example, with 3 targets and index
                // 2 it becomes 3, which is not below 3, so the scan ends in
                // CStateStoppingSurfaceScan; with index 1 it becomes 2 and the next target is
                // prepared.
                p_Context.ChangeState(CStatePreparingPoint.Instance);
            }
            else
            {
                // we're done
                p_Context.ChangeState(CStateStoppingSurfaceScan.Instance);
            }
        }
    }

    internal class CStateStoringError : CScanningSurface
    {
        private static CStateStoringError _Instance;
        public static CStateStoringError Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateStoringError();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Records an error for the current target and advances the index the same way
        /// CStateStoringPoint does, so a failed or skipped point does not halt the surface scan.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;

            // store the error
            implementation.StoreSurfaceMeasurementError();

            // prepare the next point in the sequence
            if (++implementation.SurfacePointIndex < implementation.SurfaceTargets.Length)
            {
                p_Context.ChangeState(CStatePreparingPoint.Instance);
            }
            else
            {
                // we're done
                p_Context.ChangeState(CStateStoppingSurfaceScan.Instance);
            }
        }
    }

    /// <summary>
    /// Groups the states used before any scanning starts.
    /// </summary>
    internal abstract class CStateConfiguring : CStateRoomScanEngine
    {
    }

    internal class CStateCreated : CStateConfiguring
    {
        private static CStateCreated _Instance;
        public static CStateCreated Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCreated();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Moves straight from creation to CStateReady.
        /// </summary>
        public override void Startup(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    internal class CStatePaused : CStateRoomScanEngine
    {
        private static CStatePaused _Instance;
        public static CStatePaused Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStatePaused();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Does nothing; this state is left through the handlers below.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
        }

        public override void Resume(StateMachineContext p_Context)
        {
            // Goes back to the state that was running when the scan was paused.
            p_Context.RestoreHistory();
        }

        public override void StopScan(StateMachineContext p_Context)
        {
            // stopping the scan from within paused means stopping the action done previously
            State lState = p_Context.GetStateMachineEngine().HistoryState;
            Trace.Assert(lState != null);

            // Each branch picks a stopped state that waits for the pending action of the
            // interrupted state. The recording-error branch passes 0 as the error type that
            // CStateRecordingErrorStopped reads from its first parameter, and the projection-point
            // branch passes action 4.
            if (lState is CStateTRMoving)
                p_Context.ChangeState(CStateMovingStopped.Instance);
            else if (lState is CStateTRMeasuring)
                p_Context.ChangeState(CStateMeasuringStopped.Instance);
            else if (lState is CStateTRRecordingError)
                p_Context.ChangeState(CStateRecordingErrorStopped.Instance, new object[] { 0 });
            else if (lState is CStateFindingProjectionPoint)
                p_Context.ChangeState(CStateFindProjectionPointStopped.Instance, p_Context.GetAction(4));
            else
                p_Context.ChangeState(CStateStoppingScan.Instance);
        }

        /// <summary>
        /// Applies a new sample distance while paused: the desired and targeted distances both take
        /// the new value, all iterations but the first are dropped, and re-entering this state
        /// keeps the machine paused.
        /// </summary>
        public override void ChangeSampleDistance(StateMachineContext p_Context, double p_SampleDistance)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;
            implementation.DesiredDistance = p_SampleDistance;
            implementation.ClearAllIterationsButFirst();
            implementation.TargetedDistance = implementation.DesiredDistance;
            p_Context.ChangeState(this);
        }

        /// <summary>
        /// Returns the history the engine already holds rather than this state, so CStatePaused is
        /// not recorded as history and Resume still returns to the interrupted state.
        /// </summary>
        public override State SaveHistory(StateMachineContext p_Context)
        {
            return p_Context.GetStateMachineEngine().HistoryState;
        }
    }

    internal class CStateMovingStopped : CStateProcessing
    {
        private static CStateMovingStopped _Instance;
        public static CStateMovingStopped Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateMovingStopped();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Waits for the pending action 0, CActionPositionSensor, then releases it and continues to
        /// CStateStoppingScan; any other interrupt reason leaves the state unchanged.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            // fetch the action
            Action lActionPositionSensor = p_Context.GetAction(0);
            SyncObject lSyncMove = lActionPositionSensor.GetServerSyncObj();

            // wait for the action
            EInterruptReason lInterruptReason = p_Context.WaitOnActionDone(lSyncMove);
            if (lInterruptReason == EInterruptReason.ActionsDone)
            {
                lActionPositionSensor.Done();
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
        }

        /// <summary>
        /// A repeated stop re-enters this state instead of throwing ExceptionInvalidState; the
        /// other stopped states below handle StopScan the same way.
        /// </summary>
        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(this);
        }
    }

    internal class CStateMeasuringStopped : CStateProcessing
    {
        private static CStateMeasuringStopped _Instance;
        public static CStateMeasuringStopped Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateMeasuringStopped();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Waits for action 1, CActionMeasurePolar, in the same way CStateMovingStopped waits for
        /// action 0.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            // fetch the action
            Action lActionMeasurePolar = p_Context.GetAction(1);
            SyncObject lSyncMeasure = lActionMeasurePolar.GetServerSyncObj();

            // wait for the action
            EInterruptReason lInterruptReason = p_Context.WaitOnActionDone(lSyncMeasure);
            if (lInterruptReason == EInterruptReason.ActionsDone)
            {
                lActionMeasurePolar.Done();
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
        }

        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(this);
        }
    }

    internal class CStateFindProjectionPointStopped : CStateProcessing
    {
        private static CStateFindProjectionPointStopped _Instance;
        public static CStateFindProjectionPointStopped Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFindProjectionPointStopped();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Waits for both the search action 3 and its stop action 4, releases both, and ends
        /// through CStateStoppingSurfaceScan rather than CStateStoppingScan.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            // fetch the action
            Action lActionFindPoint = p_Context.GetAction(3);
            SyncObject lSyncFindPoint = lActionFindPoint.GetServerSyncObj();
            Action lActionStopFindPoint = p_Context.GetAction(4);
            SyncObject lSyncStopFindPoint = lActionStopFindPoint.GetServerSyncObj();
            SyncObjArray lWaitArray = new SyncObjArray() { lSyncFindPoint, lSyncStopFindPoint };

            // wait for the action
            EInterruptReason lInterruptReason = p_Context.WaitOnActionDone(lWaitArray);
            if (lInterruptReason == EInterruptReason.ActionsDone)
            {
                lActionFindPoint.Done();
                lActionStopFindPoint.Done();
                p_Context.ChangeState(CStateStoppingSurfaceScan.Instance);
            }
        }

        public override void StopScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(this);
        }
    }

    internal class CStateRecordingErrorStopped : CStateProcessing
    {
        private static CStateRecordingErrorStopped _Instance;
        public static CStateRecordingErrorStopped Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateRecordingErrorStopped();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Completes the error recording that the stop interrupted before stopping the scan; a
        /// failure while building the error is only logged, and the scan still moves to
        /// CStateStoppingScan.
        /// </summary>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)p_Context;
            // Error type given on entry; CStatePaused.StopScan and StopScan below both pass 0, and
            // a missing parameter throws here.
            int errorType = (int)p_Parameters[0];

            // fetch the action
            Action lActionMeasurePolar = p_Context.GetAction(2);
            // Index 2 is CActionImageSnap in the engine's action array.
            SyncObject lSyncMeasure = lActionMeasurePolar.GetServerSyncObj();

            // wait for the action
            EInterruptReason lInterruptReason = p_Context.WaitOnActionDone(lSyncMeasure);
            // The wait sits outside the try, so an exception from it propagates instead of being
            // logged below.
            try
            {
                if (lInterruptReason == EInterruptReason.ActionsDone)
                {
                    CResponse lExternalResponse = (CResponse)lSyncMeasure.Result;
                    lActionMeasurePolar.Done();

                    // create the measurement error
                    CMeasurementError me = implementation.CreateMeasurementError(lExternalResponse, errorType);
                    me.Dispose();

                    p_Context.ChangeState(CStateStoppingScan.Instance);
                }
            }
            catch (Exception ex)
            {
                implementation.Logger.Warn("error when stopping scan while recording error", ex);
                lActionMeasurePolar.Done();
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
        }

        public override void StopScan(StateMachineContext p_Context)
        {
            // Re-enters with error type 0 so that Do still finds its parameter.
            p_Context.ChangeState(this, new object[] { 0 });
        }
    }
}
