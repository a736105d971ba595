/*
 * Judges the latest measured iteration point against the scan plane and the spacing, and chooses
 * the next state. The point's distance from the scan plane is stored on it for later corner and
 * plane searches. Within tolerance, the point is accepted when its direction is valid and any
 * relaxing condition holds, and it then either clears tracking at a corner or sets a new tracked
 * plane. A rejected point leads to another try, or to error handling once the try count passes
 * MaxIterations.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTRCheckingMeasurement.
    /// </summary>
    internal class CStateTRCheckingMeasurement : CStateTrackingRoom
    {
        private static CStateTRCheckingMeasurement _Instance;
        public static CStateTRCheckingMeasurement Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateTRCheckingMeasurement();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;

            int count = mySuper.IterationPoints.Count;
    
            CModelPoint lastValidModelPoint = mySuper.LastValidPoint.ModelPoint;
            CIterationPoint lastIterationPoint = mySuper.IterationPoints[count-1];
            // DistanceFromLastPoint was set by AddIterationPoint as the in-plane distance from the
            // last valid point.
            double distanceError = lastIterationPoint.DistanceFromLastPoint - mySuper.DesiredDistance;
    
            double planeError = mySuper.Plane.GetDistance(lastIterationPoint.ModelPoint);
            // GetClosestToScanPlane, GetCornerFromIterations and FindScanPlane all read this
            // stored value, so it must be set before they run.
            lastIterationPoint.DistanceFromPlane = planeError;
    
            mySuper.Logger.Debug("Deviation from target distance=" + distanceError.ToString("F3"));
            mySuper.Logger.Debug("Deviation from plane=" + planeError.ToString("F3"));

            // MaxDeviation is the larger of AutoscanMaxDeviation × DesiredDistance and
            // AutoscanMinTolerance, for example max(0.05 × 0.5, 0.01) = 0.025.
            double maximumDeviation = mySuper.MaxDeviation;
    
            bool accepted = false;
            if (System.Math.Abs(planeError) > maximumDeviation) 
            {
                // With three or more tries, the corner of the try nearest the plane is kept, and
                // this makes FindingPlane true for the next target calculation.
                if ( count > 2)
                {
                    mySuper.CornerType = mySuper.GetCornerFromIterations();
                }
            }
            else
            {
                mySuper.CornerType = lastIterationPoint.Corner;
                // A point off the expected spacing is still accepted after more than two tries, at
                // a corner, or after a skip, but never when its direction runs backwards.
                accepted = lastIterationPoint.IsValidDirection  &&  // direction of projecting the plane was valid
                           (System.Math.Abs(distanceError) <= maximumDeviation  ||  // distance error is within range
                            mySuper.CornerType != ECornerType.None  ||  // corner
                            count > 2                                        ||  // after more than two iterations anyway
                            mySuper.SkipCount > 0);							     // or there was a skip
        
                if (accepted)
                {
                    if(mySuper.CornerType != ECornerType.None)
                    {
                        // The tracked plane is dropped at a corner because the next wall has a
                        // different normal, and the corner type is reset so FindingPlane does not
                        // stay set.
                        mySuper.ClearTrackedPlane();
                        mySuper.CornerType = ECornerType.None;
                    }
                    else
                    {
                        // The tracked plane passes through the last valid point, with its normal
                        // in the scan plane and perpendicular to the step toward this point.
                        mySuper.SetTrackedPlane(lastValidModelPoint);
                    }
                }
            }
           
            if (accepted)
            {
                p_Context.ChangeState(CStateTRAcceptingMeasurement.Instance);
            }
            else if (count > mySuper.MaxIterations)
            {
                if(mySuper.HasErrorSinceLastValidPoint)
                {
                    p_Context.ChangeState(CStateTRIgnoringError.Instance);
                }
                else
                {
                    p_Context.ChangeState(CStateTRRecordingError.Instance, 
                                          p_Context.GetAction((uint)EActionIdentifiers.ImageSnap),  
                                          new object[] { 0 });
                }
            }
            else
            {
                // The iteration points are kept, so the next target calculation can use
                // FindScanPlane on them.
                p_Context.ChangeState(CStateTRCalculatingTarget.Instance);
            }
        }
    }
}
