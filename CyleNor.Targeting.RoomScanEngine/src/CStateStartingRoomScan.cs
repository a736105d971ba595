/*
 * Resets the engine before a continuous room scan and passes straight to target preparation
 * without waiting on any action. The start point becomes the last valid point, and counters,
 * iteration points, skip and error flags and the tracked plane are cleared.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateStartingRoomScan.
    /// </summary>
    internal class CStateStartingRoomScan : CStateProcessing
    {
        private static CStateStartingRoomScan _Instance;
        public static CStateStartingRoomScan Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateStartingRoomScan();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            mySuper.Logger.Info("Autoscan started");
    
            // A zero counter makes CStateTRPreparingMeasurement skip the finish check and
            // CStateTRAcceptingMeasurement store the first point whatever its angle.
            mySuper.PointCounter = 0;
            // CalculateTarget steps away from LastValidPoint, so the first target is placed one
            // DesiredDistance from the start point.
            mySuper.LastValidPoint = mySuper.StartPoint;
            mySuper.SecondLastValidPoint  = null;
            mySuper.TemporaryAcceptedIteration = null;
            mySuper.IterationPoints.Clear();
            mySuper.SkipCount = 0;
            mySuper.TrackingPlanePointsToSkip = 0;
            mySuper.AngleCompleted = 0;
            mySuper.RemoveLastPoint = false;
            mySuper.HasErrorSinceLastValidPoint = false;
            mySuper.ClearTrackedPlane();
            // A skip raises TargetedDistance to a multiple of DesiredDistance through
            // PrepareContext, so it is set back to the plain spacing here.
            mySuper.TargetedDistance = mySuper.DesiredDistance;

            p_Context.ChangeState(CStateTRPreparingMeasurement.Instance);
        }
    }
}
