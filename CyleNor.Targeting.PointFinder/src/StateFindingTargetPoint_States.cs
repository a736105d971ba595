/*
 * Implements the measure-and-compare steps of the target-point search as singleton states. The
 * states share data through the CPointFinderImplementation passed in as context. Once the
 * compensator is suspended, the search runs a horizontal loop that returns to the horizontal
 * target calculation until finished, then a vertical loop that measures a polar point, stores it
 * as a sample and compares. Each compare state either loops back, hands over to the next phase, or
 * gives up with a cleanup exception. Each Create must run before its Instance is passed to
 * ChangeState.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// Waits for the polar measurement of the vertical phase and feeds the result to the vertical
    /// comparison.
    /// </summary>
    class CStateFTPMeasuringVert : StateFindingTargetPoint
    {
        #region Singleton methods

        /// <summary>
        /// Instance returns null before Create and after Delete.
        /// </summary>
        private static CStateFTPMeasuringVert _Instance;
        public static CStateFTPMeasuringVert Instance { get { return _Instance; } }
        public static void Create()
        {
            _Instance = new CStateFTPMeasuringVert();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation pfImpl;

            pfImpl = (CPointFinderImplementation)p_Context;

            Action action = p_Context.GetAction(
                (uint)EActionIdentifiers.MeasurePolar);

            // The server sync object receives the sensor's reply; the client sync object belongs
            // to the caller and is used here only to report a cancel.
            SyncObject syncObj = action.GetServerSyncObj();
            SyncObject clientSync = p_Context.GetCurrentCommandContext().GetClientSyncObj();

            // waiting for the measurement to be done...
            EInterruptReason reason = p_Context.WaitOnActionDone(syncObj);
            // No timeout is passed, so any reason other than ActionsDone is treated as an
            // interruption of the call.
            if (reason == EInterruptReason.ActionsDone)
            {
                CResponse rsp = (CResponse)syncObj.Result;
                // The action is released before the error check, so it is freed on both outcomes.
                action.Done();

                // On success the reply's result is a CSensorPoint, which is added as a sample
                // before the compare state reads it.
                if (!rsp.IsError)
                {
                    // assign measured value to read-point
                    pfImpl.AddSamplePoint((CSensorPoint)rsp.Result);

                    // next step: compare vertical measurement
                    p_Context.ChangeState(CStateFTPCompareVertMeasurement.Instance);
                }
                else
                {
                    pfImpl.Logger.Error(String.Format(
                        "failed to measure polar: error={0} subsystem={1}",
                        rsp.ErrorCode, rsp.ErrorSubsystem));
                    // 11203 is raised after the device's error code and subsystem are logged.
                    throw new ExceptionCleanupStop(
                        "CyleNor.Targeting.PointFinder", 11203u);
                }
            }
            else
            {
                // signal interrupting call
                clientSync.SetResult(new CResultUserCancel());
            }
        }

        /// <summary>
        /// Overrides StopFind so that a stop request while measuring moves to
        /// CStateMeasuringStopped.
        /// </summary>
        public override void StopFind(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMeasuringStopped.Instance);
        }
    }

    /// <summary>
    /// Decides after each horizontal step whether to iterate again, switch to the vertical phase or
    /// abort.
    /// </summary>
    class CStateFTPCompareHorMeasurement : StateFindingTargetPoint
    {
        #region Singleton methods

        private static CStateFTPCompareHorMeasurement _Instance;
        public static CStateFTPCompareHorMeasurement Instance { get { return _Instance; } }
        public static void Create()
        {
            _Instance = new CStateFTPCompareHorMeasurement();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation pfImpl = (CPointFinderImplementation)p_Context;

            // While the iteration is unfinished, control loops back to compute the next horizontal
            // target.
            if (!pfImpl.IsHorIterationFinished())
            {
                p_Context.ChangeState(CStateFTPCalculateHorTarget.Instance);
            }
            else
            {
                // check if the last hor-distance was within limit

                if (pfImpl.HorDistEqual())
                {
                    // store measured hz of plumbed target
                    pfImpl.ActualHz = pfImpl.P.Hz;

                    // The plumbed point's Hz and V become the fixed Hz and the starting V of the
                    // vertical phase; both are read from P before P is passed to
                    // ClearFindTargetPoint.
                    pfImpl.StartV = pfImpl.P.V;

                    pfImpl.ClearFindTargetPoint(pfImpl.P, true);

                    p_Context.ChangeState(CStateFTPCalculateVertTarget.Instance);
                }
                else
                {
                    pfImpl.Logger.Warn(String.Format(
                        "aborting horizontal iteration(s) after {0} retries",
                        pfImpl.IterationCount));
                    pfImpl.Logger.Info(String.Format(
                        "reference: {0}",
                        pfImpl.P1));
                    pfImpl.Logger.Info(String.Format(
                        "last targeted point: {0}",
                        pfImpl.P));
                    // The same code 11204 ends both the horizontal and the vertical loop, so the
                    // warning text is what tells them apart in the log.
                    throw new ExceptionCleanupStop(
                        "CyleNor.Targeting.PointFinder", 11204u);
                }
            }
        }
    }

    /// <summary>
    /// Decides after each vertical measurement whether to iterate again, finish or abort.
    /// </summary>
    class CStateFTPCompareVertMeasurement : StateFindingTargetPoint
    {
        #region Singleton methods

        private static CStateFTPCompareVertMeasurement _Instance;
        public static CStateFTPCompareVertMeasurement Instance { get { return _Instance; } }
        public static void Create()
        {
            _Instance = new CStateFTPCompareVertMeasurement();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation pfImpl = (CPointFinderImplementation)p_Context;

            if (!pfImpl.IsVertIterationFinished())
            {
                p_Context.ChangeState(CStateFTPCalculateVertTarget.Instance);
            }
            else
            {
                // check if the last vert-distance was within limit and the wall slope acceptable

                if (pfImpl.VertDistEqual() && pfImpl.IsWallSlopeAcceptable())
                {
                    // Runs only if VertDistEqual holds and IsWallSlopeAcceptable then also holds;
                    // the slope check is skipped when the distance check fails.
                    pfImpl.AssignTargetPoint();

                    // check current level-mode
                    if (pfImpl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                    {                        
                        // When the level mode is anything but Disabled, the compensator is resumed
                        // first: the level-mode action is set to Resume and passed to
                        // CStateResumingCompensator as a parameter.
                        CActionSetLevelMode action = (CActionSetLevelMode)p_Context.GetAction(
                            (uint) EActionIdentifiers.LevelMode);
                    
                        action.LevelMode = ELevelMode.Resume;
                        p_Context.ChangeState(CStateResumingCompensator.Instance, action);
                    }
                    else
                    {
                        // With the level mode disabled there is nothing to resume, so the search
                        // goes straight to stopping.
                        p_Context.ChangeState(CStateStopping.Instance);
                    }
                }
                else
                {
                    pfImpl.Logger.Warn(String.Format(
                        "aborting vertical iteration(s) after {0} retries",
                        pfImpl.IterationCount));
                    pfImpl.Logger.Info(String.Format(
                        "reference: {0}",
                        pfImpl.P1));
                    pfImpl.Logger.Info(String.Format(
                        "last targeted point: {0}",
                        pfImpl.P));
                    throw new ExceptionCleanupStop(
                        "CyleNor.Targeting.PointFinder", 11204u);
                }
            }
        }
    }

    /// <summary>
    /// Waits for the level-mode action that suspends the compensator, then picks the first search
    /// phase.
    /// </summary>
    class CStateFTPSuspendingCompensator : StateFindingTargetPoint
    {
        #region Singleton methods

        private static CStateFTPSuspendingCompensator _Instance;
        public static CStateFTPSuspendingCompensator Instance
        {
            get
            {
                return _Instance;
            }
        }
        public static void Create()
        {
            _Instance = new CStateFTPSuspendingCompensator();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation pfImpl;

            pfImpl = (CPointFinderImplementation)p_Context;

            Action action = p_Context.GetAction(
                (uint)EActionIdentifiers.LevelMode);

            SyncObject syncObj = action.GetServerSyncObj();

            // waiting for the level-mode to be set...
            EInterruptReason reason = p_Context.WaitOnActionDone(syncObj);
            if (reason == EInterruptReason.ActionsDone)
            {
                // Unlike the vertical measurement, this reply stores no sample; only its error
                // flag is used.
                CResponse rsp = (CResponse)syncObj.Result;
                action.Done();

                if (!rsp.IsError)
                {
                    // A HorDelta above 0.00001 in magnitude starts with the horizontal phase; for
                    // example, 0.00002 goes horizontal, while 0.0, as set by FindVertTargetPoint,
                    // goes straight to the vertical target.
                    if (Math.Abs(pfImpl.HorDelta) > 0.00001)
                    {                        
                        p_Context.ChangeState(CStateFTPCalculateHorTarget.Instance);
                    }
                    else
                    {
                        p_Context.ChangeState(CStateFTPCalculateVertTarget.Instance);
                    }
                }
                else
                {
                    pfImpl.Logger.Error(String.Format(
                        "failed to suspend compensator: error={0} subsystem={1}",
                        rsp.ErrorCode, rsp.ErrorSubsystem));
                    // 11202 marks a failed suspend, distinct from the measuring and iteration
                    // codes.
                    throw new ExceptionCleanupStop(
                        "CyleNor.Targeting.PointFinder", 11202u);
                }
            }
            else
            {
                // signal interrupting call
                p_Context.GetCurrentCommandContext().GetClientSyncObj().SetResult(new CResultUserCancel());
            }
        }
    }

    /// <summary>
    /// Only the singleton plumbing is defined here; with no Do override, its behaviour comes from
    /// StateFindingTargetPoint.
    /// </summary>
    class CStateFTPInitialisingCompensator : StateFindingTargetPoint
    {
        #region Singleton methods

        private static CStateFTPInitialisingCompensator _Instance;
        public static CStateFTPInitialisingCompensator Instance { get { return _Instance; } }
        public static void Create()
        {
            _Instance = new CStateFTPInitialisingCompensator();
        }
        public static void Delete()
        {
            _Instance = null;
        }

        #endregion Singleton methods
    }
}
