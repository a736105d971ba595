/*
 * Handles a skip request made while the sensor is moving. It waits for the positioning action to
 * end, signals the skip command, and prepares the target one extra spacing step further on.
 * Control then returns to measurement preparation, as after a skipped measurement.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRMovingSkipped.
    /// </summary>
    internal class CStateTRMovingSkipped : CStateTrackingRoom
    {
        private static CStateTRMovingSkipped _Instance;
        public static CStateTRMovingSkipped Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateTRMovingSkipped();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            Action action = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
    
		    SyncObject actionSyncObj = action.GetServerSyncObj();
		    EInterruptReason interruptReason = p_Context.WaitOnActionDone(actionSyncObj);

		    if (interruptReason == EInterruptReason.ActionsDone)
		    {
			    action.Done();
                mySuper.SignalPointSkipped();
    			
			    int skipCount = mySuper.SkipCount + 1;
			    // For example, SkipCount 1 gives skipCount 2 and a targeted distance of 3 ×
			    // DesiredDistance, and PrepareContext clears the iteration state.
			    mySuper.PrepareContext(mySuper.DesiredDistance * (skipCount + 1), mySuper.TrackedPlane != null, skipCount);
			    p_Context.ChangeState(CStateTRPreparingMeasurement.Instance);
		    }
	    }


        public override void SkipPoint(Core.AsyncSubsystem.StateMachineContext p_Context)
        {
            // Repeated skips during the wait re-enter this state without signalling again.
            p_Context.ChangeState(this);
	    }
    }
}
