/*
 * Chooses where to aim the sensor for the next try at a scan point, then starts positioning. With
 * no tries yet, it steps DesiredDistance from the last valid point, following the tracked plane if
 * there is one. During the first tries, while no plane is being found, it aims along the scan
 * plane toward the latest measured point. Otherwise it asks FindScanPlane for a point. A
 * wrong-direction exception raised by the displacement check is recorded as an error, or skipped
 * if an error is already pending for this point.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {
    /// <summary>
    /// Summary description for CStateTRCalculatingTarget.
    /// </summary>
    internal class CStateTRCalculatingTarget : CStateTrackingRoom
    {
        private static CStateTRCalculatingTarget _Instance;
        public static CStateTRCalculatingTarget Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRCalculatingTarget();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;

            // CalculateTarget and FindScanPlane both call CheckDisplacementDirection, which throws
            // CExceptionTargetingRoomScan when a step would go backwards around the sensor.
            try
            {
                int iterationCount = mySuper.IterationPoints.Count;
                mySuper.Logger.Debug(string.Format("TrackingRoom: iterations={0}", iterationCount));

                CModelPoint lastValidModelPoint = mySuper.LastValidPoint.ModelPoint;
                CModelPoint target;
                if (iterationCount == 0)
                {
                    CVector normalToFollow = mySuper.GetNormalToFollow(mySuper.TrackedPlane != null);
                    target = mySuper.CalculateTarget(mySuper.DesiredDistance, normalToFollow);
                }
                else
                {
                    // FindingPlane is true after a skip or while an inner or outer corner is set,
                    // and in those cases the plane search takes over from the first try.
                    if (iterationCount < 3 && mySuper.FindingPlane == false)
                    {
                        CVector toPreviousPoint = new CVector(lastValidModelPoint, mySuper.IterationPoints[iterationCount-1].ModelPoint);
                        // CalculateTarget crosses this with the plane normal, and (n×d)×n is d
                        // with its n component removed, so the step follows the in-plane direction
                        // toward the latest measured point, scaled to DesiredDistance.
                        CVector vectorInPlaneAtRightAngle = CVector.CrossProduct(mySuper.Plane.Normal, toPreviousPoint);
                        target = mySuper.CalculateTarget(mySuper.DesiredDistance, vectorInPlaneAtRightAngle);
                    }
                    else
                    {
                        target = mySuper.FindScanPlane();
                    }
                }
            
                // SetTarget converts the model point into sensor angles in the nearest face.
                mySuper.SetTarget(target);
                p_Context.ChangeState(CStateTRMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
            }
            catch (CExceptionTargetingRoomScan exc)
            {
                mySuper.Logger.Warn("wrong direction detected!", exc);
                if (mySuper.HasErrorSinceLastValidPoint)
                {
                    p_Context.ChangeState(CStateTRIgnoringError.Instance);
                }
                else 
                {
                    // Zero is passed as the error code because no sensor response exists for a
                    // geometric failure.
                    p_Context.ChangeState(CStateTRRecordingError.Instance, 
                        p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), 
                        new object[] { 0 });
                }
            }
        }
    }
}
