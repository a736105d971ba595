/*
 * Resets the engine before a surface scan, loads the grid of projected targets from the surface
 * builder's alignment, and passes to CStatePreparingPoint. It shares the reset steps of the room
 * scan start, but it also clears the scan plane and the last valid point.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateStartingSurfaceScan.
    /// </summary>
    internal class CStateStartingSurfaceScan : CStateProcessing
    {
        private static CStateStartingSurfaceScan _Instance;
        public static CStateStartingSurfaceScan Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateStartingSurfaceScan();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            mySuper.Logger.Info("Surface scan started");

            mySuper.PointCounter = 0;
            // With no plane, AddIterationPoint skips the corner, distance and direction
            // calculation that only the room scan uses.
            mySuper.Plane = null;
            // A null last valid point makes GetSupposedSurface return the initial projection
            // surface rather than a plane moved to a previous hit.
            mySuper.LastValidPoint = null;
            mySuper.SecondLastValidPoint  = null;
            mySuper.TemporaryAcceptedIteration = null;
            mySuper.IterationPoints.Clear();
            mySuper.SkipCount = 0;
            mySuper.TrackingPlanePointsToSkip = 0;
            mySuper.AngleCompleted = 0;
            mySuper.RemoveLastPoint = false;
            mySuper.HasErrorSinceLastValidPoint = false;
            mySuper.SurfaceTargets = mySuper.SurfaceScanBuilder.Alignement.GetMeanderGrid();
            // Index 0 starts the scan at the first target of the meander grid.
            mySuper.SurfacePointIndex = 0;
    
            p_Context.ChangeState(CStatePreparingPoint.Instance);
        }
    }
}
