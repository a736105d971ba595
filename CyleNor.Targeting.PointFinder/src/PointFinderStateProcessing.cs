/*
 * Processing-phase states for finding a plumbing point and for starting a point-to-line search.
 * The plumbing run goes Starting, then SuspendingCompensator if level mode is not Disabled, then a
 * loop of CalculateTarget, Moving, Measuring and CompareMeasurement that repeats until the
 * iteration is finished, ending in ResumingCompensator or Stopping. Each waiting state blocks on
 * its action's server sync object and reports any interrupt other than ActionsDone to the client
 * as CResultUserCancel. Errors throw ExceptionCleanupStop; the shared cleanup resumes level mode
 * where needed and changes to Stopping.
 */
using System;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.CommandInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// Implements all PointFinder states, part "Processing".
    /// </summary>
    abstract class CStateProcessing : CStatePointFinder
    {
        /// <summary>
        /// Any processing state can be suspended; it goes straight to Paused.
        /// </summary>
        public override void Suspend(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStatePaused.Instance);
        }

        /// <summary>
        /// The history value returned is the processing state itself in which the call is made.
        /// </summary>
        public override State SaveHistory(StateMachineContext p_Context)
        {
            return this;
        }

        /// <summary>
        /// Callback is called when SkipPoint command is aborted.
        /// </summary>
        /// <param name="p_Context">Abstract interface to the StateMachine query engine</param>
        public void SignalPointSkipped(StateMachineContext p_Context)
        {
            // The current command context must be a CCommandSkip, or the cast throws before
            // anything is signalled.
            CCommandSkip cmdCtxt = (CCommandSkip)p_Context.GetCurrentCommandContext();
            SyncObject ClientSyncObj = cmdCtxt.GetClientSyncObj();
            ClientSyncObj.SignalCompletion();
        }

        /// <summary>
        /// Called when an error appears while processing.
        /// </summary>
        /// <param name="p_Context"></param>
        /// <param name="p_ExceptionContext"></param>
        public override void CleanupStop(StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            CPointFinderInterface iface = (CPointFinderInterface)impl.GetInterface();

            // The as-cast gives null for an exception that is not an ExceptionCore; _Finished
            // treats that like no exception and still resumes level mode.
            ExceptionCore exCore = p_ExceptionContext as ExceptionCore;
            // Release resources:
            impl.Logger.Warn(String.Format("handling CleanupStop in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()), p_ExceptionContext);
            _Finished(p_Context, exCore);
        }

        public override void CleanupInitialize(StateMachineContext p_Context, Exception p_ExceptionContext)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            CPointFinderInterface iface = (CPointFinderInterface)impl.GetInterface();

            ExceptionCore exCore = p_ExceptionContext as ExceptionCore;
            // Release resources
            impl.Logger.Warn(String.Format("handling CleanupInitialize in state {0} due to error", p_Context.GetStateMachineEngine().GetCurrentState()), p_ExceptionContext);
            // Same handling as CleanupStop; only the logged text differs.
            _Finished(p_Context, exCore);
        }

        /// <summary>
        /// Shared cleanup for both cleanup events: resumes level mode when needed, then changes to
        /// Stopping.
        /// </summary>
        private void _Finished(StateMachineContext p_Context, ExceptionCore p_ExceptionContext)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            CPointFinderInterface iface = (CPointFinderInterface)impl.GetInterface();
            try
            {
                if (impl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                {
                    // Resume is skipped only for an ExceptionCore whose ID is 10403u; a null
                    // exception or any other ID leads to a resume. For example, an ID of 10403u
                    // skips the resume, while a null exception resumes.
                    if (p_ExceptionContext == null || p_ExceptionContext.ExceptionID != 10403u)
                    {
                        // restore the original level mode
                        try
                        {
                            // Synchronize waits for the resume call; a failure is logged and
                            // swallowed so cleanup continues.
                            impl.Sensor.SetLevelMode(ELevelMode.Resume).Synchronize();
                        }
                        catch (Exception e)
                        {
                            impl.Logger.Error("Resuming level mode failed", e);
                        }
                    }
                }
            }
            finally
            {
                // In finally so the change to Stopping happens even if reading SensorData or the
                // resume throws.
                p_Context.ChangeState(CStateStopping.Instance);
            }
        }
    }

    /// <summary>
    /// Implements all FindingPlumbingPoint states, part "Processing".
    /// </summary>
    abstract class StateFindingPlumbingPoint : CStateProcessing
    {
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "Starting".
    /// </summary>
    class CStateFPPStarting : StateFindingPlumbingPoint
    {
        /// <summary>
        /// Singleton slot: null until Create and again after Delete; the same pattern holds for
        /// every state class below.
        /// </summary>
        private static CStateFPPStarting _Instance;

        public static CStateFPPStarting Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPStarting();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            // The reset happens once per run, before the compensator step, so the CalculateTarget
            // to CompareMeasurement loop does not repeat it.
            impl.ClearFindPlumbingPoint();
            impl.Logger.Info("Find plumbing point started");

            // With level mode enabled, the LevelMode action is set to Suspend and passed along
            // with the change to SuspendingCompensator, which waits on it. With level mode
            // Disabled, the run goes straight to target calculation.
            if (impl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
            {
                CActionSetLevelMode setAction = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                setAction.LevelMode = ELevelMode.Suspend;

                p_Context.ChangeState(CStateFPPSuspendingCompensator.Instance, setAction);
            }
            else
            {
                p_Context.ChangeState(CStateFPPCalculateTarget.Instance);
            }
        }
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "CalculatingTarget".
    /// </summary>
    class CStateFPPCalculateTarget : StateFindingPlumbingPoint
    {
        private static CStateFPPCalculateTarget _Instance;

        public static CStateFPPCalculateTarget Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPCalculateTarget();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            // The target is computed first; the PositionSensor action is then passed along to
            // Moving, which waits for it to finish.
            impl.CalculatePlumbingTarget();

            p_Context.ChangeState(CStateFPPMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
        }
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "Moving".
    /// </summary>
    class CStateFPPMoving : StateFindingPlumbingPoint
    {
        private static CStateFPPMoving _Instance;

        public static CStateFPPMoving Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPMoving();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            Action actPosition = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
            SyncObject SensorSyncObj = actPosition.GetServerSyncObj();
            SyncObject ClientSyncObj = p_Context.GetCurrentCommandContext().GetClientSyncObj();
            // Blocks until the position action's server sync object completes or the wait is
            // interrupted; only ActionsDone means the result can be read.
            EInterruptReason Intr = p_Context.WaitOnActionDone(SensorSyncObj);
            if (Intr == EInterruptReason.ActionsDone)
            {
                // check if command successful:
                CResponse resp = (CResponse)SensorSyncObj.Result;
                // Done is called before the error check, so the action is finished on both the
                // success path and the error path.
                actPosition.Done();
                if (!resp.IsError)
                {
                    p_Context.ChangeState(CStateFPPMeasuring.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
                }
                else
                {
                    impl.Logger.Error(String.Format("failed to position sensor: error={0} subsystem={1}", resp.ErrorCode, resp.ErrorSubsystem));
                    // The error code and subsystem are logged before the throw, which carries
                    // IdePositionSensor as the ID.
                    throw new ExceptionCleanupStop("CyleNor.Targeting.PointFinder", ID.IdePositionSensor);
                }
            }
            else
            {
                // Any other interrupt reason gives the client CResultUserCancel, and no state
                // change is made here.
                ClientSyncObj.SetResult(new CResultUserCancel());
            }
        }

        /// <summary>
        /// StopFind is accepted only while moving or measuring; in the other plumbing states it
        /// falls through to the base and throws ExceptionInvalidState.
        /// </summary>
        public override void StopFind(StateMachineContext p_Context)
        {
            // Stopping the positioning. 
            p_Context.ChangeState(CStateMovingStopped.Instance);
        }
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "Measuring".
    /// </summary>
    class CStateFPPMeasuring : StateFindingPlumbingPoint
    {
        private static CStateFPPMeasuring _Instance;

        public static CStateFPPMeasuring Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPMeasuring();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            Action aMP = p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar);
            SyncObject SensorSyncObj = aMP.GetServerSyncObj();
            SyncObject ClientSyncObj = p_Context.GetCurrentCommandContext().GetClientSyncObj();
            EInterruptReason Intr = p_Context.WaitOnActionDone(SensorSyncObj);
            if (Intr == EInterruptReason.ActionsDone)
            {
                // check if command successful:
                CResponse resp = (CResponse)SensorSyncObj.Result;
                aMP.Done();
                if (!resp.IsError)
                {
                    // The measured CSensorPoint is stored as a sample before CompareMeasurement
                    // evaluates the iteration.
                    impl.AddSamplePoint((CSensorPoint)resp.Result);
                    p_Context.ChangeState(CStateFPPCompareMeasurement.Instance);
                }
                else
                {
                    impl.Logger.Error(String.Format("failed to measure polar: error={0} subsystem={1}", resp.ErrorCode, resp.ErrorSubsystem));
                    throw new ExceptionCleanupStop("CyleNor.Targeting.PointFinder", ID.IdeMeasurePolar);
                }
            }
            else
            {
                ClientSyncObj.SetResult(new CResultUserCancel());
            }
        }

        /// <summary>
        /// Goes to the measuring-specific stopped state instead of the moving one.
        /// </summary>
        public override void StopFind(StateMachineContext p_Context)
        {
            // Stopping the measuring.
            p_Context.ChangeState(CStateMeasuringStopped.Instance);
        }
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "CompareMeasurement".
    /// </summary>
    class CStateFPPCompareMeasurement : StateFindingPlumbingPoint
    {
        private static CStateFPPCompareMeasurement _Instance;

        public static CStateFPPCompareMeasurement Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPCompareMeasurement();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            // While the iteration is not finished, control loops back to CalculateTarget. Once it
            // is finished, HorDistEqual decides between success and abort. For example, three
            // passes with the third finishing give CalculateTarget, Moving, Measuring and Compare
            // three times, with only the last pass reaching HorDistEqual.
            if (impl.IsPlumbingIterationFinished())
            {
                if (impl.HorDistEqual())
                {
                    // The result is assigned before the compensator is resumed, so it is set even
                    // if the resume then fails.
                    impl.AssignPlumbingPoint();

                    // Mirrors the suspend in Starting: the LevelMode action is reused with Resume
                    // and passed to the shared ResumingCompensator state.
                    if (impl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                    {
                        CActionSetLevelMode setAction = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                        setAction.LevelMode = ELevelMode.Resume;
                        p_Context.ChangeState(CStateResumingCompensator.Instance, setAction);
                    }
                    else
                    {
                        p_Context.ChangeState(CStateStopping.Instance);
                    }
                }
                else
                {
                    // The iteration count, the reference P1 and the last targeted P are logged
                    // before the run is aborted with IdePointNotFound.
                    impl.Logger.Warn(String.Format("aborting find plumbing point iteration(s) after {0} retries", impl.IterationCount));
                    impl.Logger.Info(String.Format("reference: {0}", impl.P1));
                    impl.Logger.Info(String.Format("last targeted point: {0}", impl.P));
                    throw new ExceptionCleanupStop("CyleNor.Targeting.PointFinder", ID.IdePointNotFound);
                }
            }
            else
            {
                p_Context.ChangeState(CStateFPPCalculateTarget.Instance);
            }
        }
    }

    /// <summary>
    /// Implements the FindingPlumbingPoint state "SuspendingCompensator".
    /// </summary>
    class CStateFPPSuspendingCompensator : StateFindingPlumbingPoint
    {
        private static CStateFPPSuspendingCompensator _Instance;

        public static CStateFPPSuspendingCompensator Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPPSuspendingCompensator();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;
            // Waits on the LevelMode action that Starting set to Suspend.
            Action actSetLevel = p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
            SyncObject SensorSyncObj = actSetLevel.GetServerSyncObj();
            EInterruptReason Intr = p_Context.WaitOnActionDone(SensorSyncObj);
            if (Intr == EInterruptReason.ActionsDone)
            {
                // check if command successful:
                CResponse resp = (CResponse)SensorSyncObj.Result;
                actSetLevel.Done();
                if (!resp.IsError)
                {
                    // After a successful suspend, the first target calculation begins.
                    p_Context.ChangeState(CStateFPPCalculateTarget.Instance);
                }
                else
                {
                    impl.Logger.Error(String.Format("failed to suspend compensator: error={0} subsystem={1}", resp.ErrorCode, resp.ErrorSubsystem));
                    // The error is logged with its code and subsystem, and the throw uses the
                    // IdePositionSensor ID.
                    throw new ExceptionCleanupStop("CyleNor.Targeting.PointFinder", ID.IdePositionSensor);
                }
            }
            else
            {
                // Same as the other waiting states: an interrupted wait gives the client
                // CResultUserCancel and leaves the state unchanged.
                p_Context.GetCurrentCommandContext().GetClientSyncObj().SetResult(new CResultUserCancel());
            }
        }
    }


    /// <summary>
    /// Implements all FindingPointToLine states, part "Processing".
    /// </summary>
    abstract class StateFindingPointToLine : CStateProcessing
    {
    }

    /// <summary>
    /// Implements the FindingPointToLine state "Starting".
    /// </summary>
    class CStateFPLStarting : StateFindingPointToLine
    {
        private static CStateFPLStarting _Instance;

        public static CStateFPLStarting Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateFPLStarting();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)p_Context;

            // Logs the reference line and the parallel distance to three decimals; for example,
            // 1.5 is written as 1.500 under a culture that uses a dot separator.
            impl.Logger.Info("Find target point to line started");
            impl.Logger.Debug(String.Format("  ref-line P1={0} P2={1}", impl.P1, impl.P2));
            impl.Logger.Debug(String.Format("  distance of parallel d={0}", impl.DistanceToParallel.ToString("F3")));

            // The reset runs after the logging, so the log shows the values as they were before
            // ClearFindPointToLine.
            impl.ClearFindPointToLine();

            // Uses the same compensator choice as the plumbing start, with the point-to-line
            // suspend and calculate states instead.
            if (impl.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
            {
                CActionSetLevelMode setAction = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                setAction.LevelMode = ELevelMode.Suspend;

                p_Context.ChangeState(CStateFPLSuspendingCompensator.Instance, setAction);
            }
            else
            {
                p_Context.ChangeState(CStateFPLCalculateTarget.Instance);
            }
        }
    }
}
