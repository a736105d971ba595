/*
 * Takes a camera image after a failure and then skips the current point. It sets
 * HasErrorSinceLastValidPoint, so later failures before the next accepted point go to
 * CStateTRIgnoringError. A skip request during the wait is confirmed at once.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRRecordingError.
    /// </summary>
    internal class CStateTRRecordingError : CStateTrackingRoom
    {
        private static CStateTRRecordingError _Instance;
        public static CStateTRRecordingError Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRRecordingError();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            Action action = ((StateMachineContext)mySuper).GetAction((uint)EActionIdentifiers.ImageSnap);
    
            SyncObject actionSyncObj = action.GetServerSyncObj();
            // For any reason other than ActionsDone, Do returns without changing state.
            EInterruptReason interruptReason = ((StateMachineContext)mySuper).WaitOnActionDone(actionSyncObj);

            if (interruptReason == EInterruptReason.ActionsDone)
            {
                action.Done();
                // PrepareForSkip raises SkipCount, so the next target is one more DesiredDistance
                // away.
                mySuper.PrepareForSkip();
                // The flag stays set until CStateTRAcceptingMeasurement stores a point.
                mySuper.HasErrorSinceLastValidPoint = true;
                ((StateMachineContext)mySuper).ChangeState(CStateTRPreparingMeasurement.Instance);
            }
        }


        /// <summary>
        /// The skip command completes at once, because the point is skipped anyway once the image
        /// snap ends.
        /// </summary>
        public override void SkipPoint(Core.AsyncSubsystem.StateMachineContext p_Context)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
    
            ((StateMachineContext)mySuper).GetCurrentCommandContext().GetClientSyncObj().SignalCompletion();
    
            p_Context.ChangeState(this);
	    }
    }
}
