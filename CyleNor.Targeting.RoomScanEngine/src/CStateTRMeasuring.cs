/*
 * Waits for the polar distance measurement at the current target. A good result is added as an
 * iteration point and passed on for checking. A failed result is recorded, with the sensor's error
 * code, or skipped if an error is already pending. Stop and skip requests during the wait lead to
 * separate states.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRMeasuring.
    /// </summary>
    internal class CStateTRMeasuring : CStateTrackingRoom
    {
        private static CStateTRMeasuring _Instance;
        public static CStateTRMeasuring Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRMeasuring();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            Action action = p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar);

            SyncObject actionSyncObj = action.GetServerSyncObj();
            // For any reason other than ActionsDone, Do returns without changing state.
            EInterruptReason interruptReason = p_Context.WaitOnActionDone(actionSyncObj);

            if (interruptReason == EInterruptReason.ActionsDone)
            {
                CResponse resp = (CResponse) actionSyncObj.Result;
                action.Done();
    			
                if (resp.IsError == false)
			    {
                    // AddIterationPoint computes the corner, the distance from the last point and
                    // the direction validity against the scan plane.
                    mySuper.AddIterationPoint((CSensorPoint) resp.Result);
                    p_Context.ChangeState(CStateTRCheckingMeasurement.Instance);
			    }
			    else if (mySuper.HasErrorSinceLastValidPoint)
			    {		
				    p_Context.ChangeState(CStateTRIgnoringError.Instance);
			    }
			    else 
			    {		
                    // The sensor's error code is passed on as the state parameter.
                    p_Context.ChangeState(CStateTRRecordingError.Instance, 
                                          p_Context.GetAction((uint)EActionIdentifiers.ImageSnap),  
                                          new object[] { resp.ErrorCode });			
			    }
		    }
	    }


        public override void StopScan(Core.AsyncSubsystem.StateMachineContext p_Context)
        {
            // A stop during a measurement goes to CStateMeasuringStopped rather than straight to
            // CStateStoppingScan.
            p_Context.ChangeState(CStateMeasuringStopped.Instance);
	    }


        public override void SkipPoint(Core.AsyncSubsystem.StateMachineContext p_Context)
        {
            // The skip state still waits for this same MeasurePolar action before acting.
            p_Context.ChangeState(CStateTRMeasuringSkipped.Instance);
	    }
    }
}
