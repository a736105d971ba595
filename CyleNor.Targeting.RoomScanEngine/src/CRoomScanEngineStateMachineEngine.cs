/*
 * Builds and tears down the room-scan state machine. BuildStateMachine creates the singleton
 * instance of every state class and returns CStateCreated as the start state, DeleteStateMachine
 * clears those same instances, and CreateActions supplies the actions that the states fetch by
 * index. The states read each other's Instance properties when they change state, so every state
 * must be created before the machine runs and none may be used after deletion. Each state change
 * is logged at debug level through the implementation's logger.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.RoomScanEngine
{
    internal class CRoomScanEngineStateMachineEngine : StateMachineEngine
    {
        /// <summary>
        /// Construct the specified context for this engine
        /// </summary>
        public CRoomScanEngineStateMachineEngine(StateMachineContext p_Context)
            : base(p_Context)
        {
        }

        #region StateMachine Generated code
        protected override State BuildStateMachine()
        {
            // Each Create call replaces the static instance of its class; a state left out here
            // would keep a null Instance for every state that moves to it.
            CStateCreated.Create();
            CStateTerminated.Create();

            CStateReady.Create();
            CStateStartingRoomScan.Create();
            CStateStoppingScan.Create();
            CStateMovingStopped.Create();
            CStateMeasuringStopped.Create();
            CStateRecordingErrorStopped.Create();
            CStateFindProjectionPointStopped.Create();

            CStateStartingSurfaceScan.Create();
            CStatePreparingPoint.Create();
            CStateFindingProjectionPoint.Create();
            CStateSkippingFindingPoint.Create();
            CStateStoringPoint.Create();
            CStateStoringError.Create();
            CStateStoppingSurfaceScan.Create();
            
            CStatePaused.Create();

            CStateTRPreparingMeasurement.Create();
            CStateTRCalculatingTarget.Create();
            CStateTRMoving.Create();
            CStateTRMovingSkipped.Create();
            CStateTRMeasuring.Create();
            CStateTRMeasuringSkipped.Create();
            CStateTRCheckingMeasurement.Create();
            CStateTRRecordingError.Create();
            CStateTRIgnoringError.Create();
            CStateTRAcceptingMeasurement.Create();

            // The machine starts in CStateCreated, whose Startup moves it to CStateReady.
            return CStateCreated.Instance;
        }

        protected override Action[] CreateActions()
        {
            // The states fetch actions by position in this array: 0 is CActionPositionSensor, 1
            // CActionMeasurePolar, 2 CActionImageSnap, 3 CActionFindProjectionPoint and 4
            // CActionStopFindProjectionPoint. Reordering it changes which action each state waits
            // on.
            Action[] lActions = new Action[]
                                    {
                                     new CActionPositionSensor(_Context),
                                     new CActionMeasurePolar(_Context),
                                     new CActionImageSnap(_Context),
                                     new CActionFindProjectionPoint(_Context),
                                     new CActionStopFindProjectionPoint(_Context)
                                    };
            return lActions;
        }

        public override void DeleteStateMachine()
        {
            // Mirrors BuildStateMachine, setting every Instance back to null.
            CStateCreated.Delete();
            CStateTerminated.Delete();

            CStateReady.Delete();
            CStateStartingRoomScan.Delete();
            CStateStoppingScan.Delete();
            CStateMovingStopped.Delete();
            CStateMeasuringStopped.Delete();
            CStateRecordingErrorStopped.Delete();
            CStateFindProjectionPointStopped.Delete();

            CStateStartingSurfaceScan.Delete();
            CStatePreparingPoint.Delete();
            CStateFindingProjectionPoint.Delete();
            CStateSkippingFindingPoint.Delete();
            CStateStoringPoint.Delete();
            CStateStoringError.Delete();
            CStateStoppingSurfaceScan.Delete();
            
            CStatePaused.Delete();

            CStateTRPreparingMeasurement.Delete();
            CStateTRCalculatingTarget.Delete();
            CStateTRMoving.Delete();
            CStateTRMovingSkipped.Delete();
            CStateTRMeasuring.Delete();
            CStateTRMeasuringSkipped.Delete();
            CStateTRCheckingMeasurement.Delete();
            CStateTRRecordingError.Delete();
            CStateTRIgnoringError.Delete();
            CStateTRAcceptingMeasurement.Delete();

            _StepSyncObj.SignalCompletion();
            _StepSyncObj.Synchronize();
        }
        #endregion

        protected override void OnStateChange(State p_State, object[] p_Parameters)
        {
            // The context given to this engine is the CRoomScanEngineImplementation, whose logger
            // records the new state.
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)_Context;
            implementation.Logger.Debug("StateChange: " + p_State);
        }
    }
}
