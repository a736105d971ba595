/*
 * Ends a surface scan by notifying the interface and going back to CStateReady. Unlike the room
 * scan stop, it adds no closing line, because surface results go to the projection builder rather
 * than a polygon.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateStoppingSurfaceScan.
    /// </summary>
    internal class CStateStoppingSurfaceScan : CStateProcessing
    {
        private static CStateStoppingSurfaceScan _Instance;
        public static CStateStoppingSurfaceScan Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateStoppingSurfaceScan();
        }

        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            CRoomScanEngineInterface mySuperInterface = (CRoomScanEngineInterface) mySuper.GetInterface();
    
            // The finish notification is the only step here, so nothing is stored when this state
            // runs.
            mySuperInterface.NotifyScanFinished();
            p_Context.ChangeState(CStateReady.Instance);
        }
    }
}
