/*
 * Ends a room scan. It adds the polygon's closing line when the scan builder offers one, notifies
 * the interface that the scan is finished, and goes back to CStateReady.
 */
#region USING

using CyleNor.Core.AsyncSubsystem;

#endregion


namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateStoppingScan.
    /// </summary>
    internal class CStateStoppingScan : CStateProcessing
    {
        private static CStateStoppingScan _Instance;
        public static CStateStoppingScan Instance
        {
            get { return _Instance; }
        }


        public static void Create()
        {
            _Instance = new CStateStoppingScan();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Do(Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
        {
            CRoomScanEngineImplementation mySuper = (CRoomScanEngineImplementation)p_Context;
            CRoomScanEngineInterface mySuperInterface = (CRoomScanEngineInterface) mySuper.GetInterface();
    
            // This runs before the notification, so the closing line, when there is one, is
            // already in the measurement file and the scan builder when the finish is reported.
            mySuper.CloseScanPolygon();
    
            mySuperInterface.NotifyScanFinished();
            p_Context.ChangeState(CStateReady.Instance);
        }
    }
}
