/*
 * Decides whether the latest accepted iteration point becomes a stored scan point. The point is
 * stored only when it moves the completed scan angle forward, or when it is the first point of the
 * scan. After storing, the last and second-last points shift, the skip, distance and error state
 * is reset, and control returns to measurement preparation. Otherwise the scan stops.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRAcceptingMeasurement.
    /// </summary>
    internal class CStateTRAcceptingMeasurement : CStateTrackingRoom
    {
        private static CStateTRAcceptingMeasurement _Instance;
        public static CStateTRAcceptingMeasurement Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRAcceptingMeasurement();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;

            int count = mySuper.IterationPoints.Count;
            // CStateTRCheckingMeasurement accepted this point, which is always the most recently
            // added one.
            CIterationPoint lastIterationPoint = mySuper.IterationPoints[count-1];
            double angle = mySuper.CalcAngleCompleted(lastIterationPoint.ModelPoint);
    
            // For example, a stored angle of 1.20 rad and a new angle of 1.35 rad give 0.15, so
            // the point is stored.
            double angleDeviation = angle - mySuper.AngleCompleted;
    
            if (mySuper.PointCounter == 0 || angleDeviation > 0)
            {
                // StoreMeasurement may substitute the end point when the scan has reached it, and
                // the returned point becomes the new reference for CalculateTarget.
                CPoint newPoint = mySuper.StoreMeasurement(lastIterationPoint);
                mySuper.PointCounter ++;
                mySuper.SecondLastValidPoint = mySuper.LastValidPoint;
                mySuper.LastValidPoint = newPoint;
                mySuper.SkipCount = 0;
                mySuper.TargetedDistance = mySuper.DesiredDistance;
                // The new angle becomes the baseline the next point must exceed.
                mySuper.AngleCompleted = angle;
                mySuper.HasErrorSinceLastValidPoint = false;
        
                p_Context.ChangeState(CStateTRPreparingMeasurement.Instance);
            }
            else if (angleDeviation < -System.Math.PI)
            { // end of circumference reached!
                // A drop of more than π, for example from 6.1 rad to 0.2 rad, is treated as coming
                // round past the start.
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
            else
            {
                // A point that does not advance the angle ends the scan.
                p_Context.ChangeState(CStateStoppingScan.Instance);
            }
        }
    }
}
