/*
 * Defines the engine that builds the PointFinder state machine and the abstract base that every
 * PointFinder state derives from. BuildStateMachine creates each state singleton through its
 * static Create and returns the Created state as the root. DeleteStateMachine clears the same
 * singletons and then signals and waits on the step sync object. CreateActions supplies the shared
 * actions, which states later fetch through the context's GetAction by an EActionIdentifiers
 * value. The base state turns each find, stop and skip event into ExceptionInvalidState, so a
 * state accepts only the events it overrides.
 */
using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.CommandInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// PointFinder StateMachine Engine.
    /// </summary>
    class CPointFinderStateMachineEngine : StateMachineEngine
    {
        /// <summary>
        /// Only hands the context to the base engine; OnStateChange later casts _Context to
        /// CPointFinderImplementation, so the context used must be of that type or that cast
        /// throws.
        /// </summary>
        public CPointFinderStateMachineEngine(StateMachineContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Builds the state machine hierarchically and returns the root state.
        /// </summary>
        /// <returns></returns>
        protected override State BuildStateMachine()
        {
            // Every Create must run before any transition, because each Instance property returns
            // null until then; for example, CStateCreated.Startup changes to CStateReady.Instance
            // and would get null if CStateReady.Create had not run.
            CStateCreated.Create();
            CStateTerminated.Create();
            CStateReady.Create();
            CStateMovingStopped.Create();
            CStateMeasuringStopped.Create();
            CStateResumingCompensator.Create();
            CStateStopping.Create();
            CStateFPPStarting.Create();
            CStateFPPSuspendingCompensator.Create();
            CStateFPPCalculateTarget.Create();
            CStateFPPMoving.Create();
            CStateFPPMeasuring.Create();
            CStateFPPCompareMeasurement.Create();
            CStateFGPStarting.Create();
            CStateFGPSuspendingCompensator.Create();
            CStateFGPCalculateTarget.Create();
            CStateFGPMoving.Create();
            CStateFGPMeasuring.Create();
            CStateFGPCompareMeasurement.Create();
            CStateFTPStarting.Create();
            CStateFTPSuspendingCompensator.Create();
            CStateFTPCalculateHorTarget.Create();
            CStateFTPMovingHor.Create();
            CStateFTPMeasuringHor.Create();
            CStateFTPCompareHorMeasurement.Create();
            CStateFTPCalculateVertTarget.Create();
            CStateFTPMovingVert.Create();
            CStateFTPMeasuringVert.Create();
            CStateFTPCompareVertMeasurement.Create();
            CStateFPLStarting.Create();
            CStateFPLSuspendingCompensator.Create();
            CStateFPLCalculateTarget.Create();
            CStateFPLMoving.Create();
            CStateFPLMeasuring.Create();
            CStateFPLCompareMeasurement.Create();
            CStatePaused.Create();

            // Created is the root; its Startup moves straight on to Ready.
            return CStateCreated.Instance;
        }

        /// <summary>
        /// Creates the actions.
        /// </summary>
        /// <returns></returns>
        protected override Action[] CreateActions()
        {
            // Every action is built with the same context; states look them up by identifier, for
            // example PositionSensor for moving, MeasurePolar for measuring and LevelMode for
            // suspending or resuming the compensator.
            Action[] p_Actions =
            {
                new CActionPositionSensor(_Context),
                new CActionMeasurePolar(_Context),
                new CActionImageSnap(_Context),
                new CActionSetLevelMode(_Context)       // for find plumbing point
            };

            return p_Actions;
        }

        /// <summary>
        /// Deletes the state machine.
        /// </summary>
        public override void DeleteStateMachine()
        {
            // Sets each singleton back to null, so any Instance read after this returns null and
            // no further state change can reach a real state.
            CStateCreated.Delete();
            CStateTerminated.Delete();
            CStateReady.Delete();
            CStateMovingStopped.Delete();
            CStateMeasuringStopped.Delete();
            CStateResumingCompensator.Delete();
            CStateStopping.Delete();
            CStateFPPStarting.Delete();
            CStateFPPSuspendingCompensator.Delete();
            CStateFPPCalculateTarget.Delete();
            CStateFPPMoving.Delete();
            CStateFPPMeasuring.Delete();
            CStateFPPCompareMeasurement.Delete();
            CStateFGPStarting.Delete();
            CStateFGPSuspendingCompensator.Delete();
            CStateFGPCalculateTarget.Delete();
            CStateFGPMoving.Delete();
            CStateFGPMeasuring.Delete();
            CStateFGPCompareMeasurement.Delete();
            CStateFTPStarting.Delete();
            CStateFTPSuspendingCompensator.Delete();
            CStateFTPCalculateHorTarget.Delete();
            CStateFTPMovingHor.Delete();
            CStateFTPMeasuringHor.Delete();
            CStateFTPCompareHorMeasurement.Delete();
            CStateFTPCalculateVertTarget.Delete();
            CStateFTPMovingVert.Delete();
            CStateFTPMeasuringVert.Delete();
            CStateFTPCompareVertMeasurement.Delete();
            CStateFPLStarting.Delete();
            CStateFPLSuspendingCompensator.Delete();
            CStateFPLCalculateTarget.Delete();
            CStateFPLMoving.Delete();
            CStateFPLMeasuring.Delete();
            CStateFPLCompareMeasurement.Delete();
            CStatePaused.Delete();

            // After the states are cleared, completion is signalled on the step sync object and
            // then the call synchronizes on that same object.
            _StepSyncObj.SignalCompletion();
            _StepSyncObj.Synchronize();
        }

        /// <summary>
        /// Called when [state change].
        /// </summary>
        /// <param name="p_State">State of the p_.</param>
        /// <param name="p_Parameters">The parameters.</param>
        protected override void OnStateChange(State p_State, Object[] p_Parameters)
        {
            // Each state change is logged at debug level, using the state's string form.
            CPointFinderImplementation impl = (CPointFinderImplementation)_Context;

            impl.Logger.Debug("StateChange: " + p_State);
        }
    }

    /// <summary>
    /// Base class of all PointFinder states; every event is invalid unless a state overrides it.
    /// </summary>
    abstract class CStatePointFinder : SubsystemState
    {
        /// <summary>
        /// Default for every event: throw ExceptionInvalidState with the context ID. For example,
        /// StopFind in CStateFPPCalculateTarget lands here, because neither it nor its base classes
        /// override StopFind.
        /// </summary>
        public virtual void FindPlumbingPoint(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        /// <summary>
        /// p_SecondPoint and p_RetainActualHz are not read here; only an overriding state can use
        /// them.
        /// </summary>
        public virtual void FindTargetPoint(StateMachineContext p_Context, CSensorPoint p_SecondPoint, bool p_RetainActualHz)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void FindTargetPointToLine(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void FindProjectionPoint(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void StopFind(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        public virtual void SkipPoint(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }
    }
}
