/*
 * Starts each new scan point. It checks whether the last stored point already finishes the scan,
 * clears the iteration points, and chooses between stopping and calculating a new target.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRPreparingMeasurement.
    /// </summary>
    internal class CStateTRPreparingMeasurement : CStateTrackingRoom
    {
        private static CStateTRPreparingMeasurement _Instance;
        public static CStateTRPreparingMeasurement Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRPreparingMeasurement();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
    
            bool scanFinished = false;
            // Before the first stored point, the last valid point is still the start point, so the
            // finish check is skipped.
            if (mySuper.PointCounter > 0)
            {
                CModelPoint lastValidPoint = mySuper.LastValidPoint.ModelPoint;
                // No angle approximation is added here, so the scan ends only once the completed
                // angle itself reaches the end angle, or 2π when there is no end point.
                scanFinished = mySuper.IsScanFinished(lastValidPoint, false);
            }

            // Clearing the points makes CStateTRCalculatingTarget see zero tries and step from the
            // last valid point.
            mySuper.IterationPoints.Clear();

            if (scanFinished)
            {
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
            else
            {
                p_Context.ChangeState(CStateTRCalculatingTarget.Instance);
            }
        }
    }
}
