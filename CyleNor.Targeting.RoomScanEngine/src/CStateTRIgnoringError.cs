/*
 * Handles a failure when an error is already recorded for the current point. It skips one more
 * spacing step and prepares the next target without taking another image, so at most one error is
 * recorded for each accepted point.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;

#endregion


namespace CyleNor.Targeting.RoomScanEngine
{
    /// <summary>
    /// Summary description for CStateTRIgnoringError.
    /// </summary>
    internal class CStateTRIgnoringError : CStateTrackingRoom
    {
        private static CStateTRIgnoringError _Instance;
        public static CStateTRIgnoringError Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateTRIgnoringError();
        }

        public static void Delete()
        {
            _Instance = null;	
        }

        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            // PrepareForSkip raises SkipCount, which makes CalculateTarget take one more
            // DesiredDistance step and makes FindingPlane true. It also clears the iteration
            // points and the corner type.
            mySuper.PrepareForSkip();
            ((StateMachineContext)mySuper).ChangeState(CStateTRPreparingMeasurement.Instance);
        }
    }
}
