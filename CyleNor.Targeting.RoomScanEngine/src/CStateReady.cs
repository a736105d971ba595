/*
 * Idle state of the room scan engine's state machine. It keeps one shared instance made by Create
 * and dropped by Delete, sends a shutdown request to the terminated state, and sends each
 * scan-start request to the matching starting state.
 */
using CyleNor.Core.AsyncSubsystem;



namespace CyleNor.Targeting.RoomScanEngine {
    /// <summary>
    /// Summary description for CStateReady.
    /// </summary>
    internal class CStateReady : CStateProcessing
    {
        private static CStateReady _Instance;
        /// <summary>
        /// Null until Create runs and again after Delete, so Create must run before any transition
        /// here.
        /// </summary>
        public static CStateReady Instance
        {
            get { return _Instance; }
        }
        
        
        public static void Create()
        {
            _Instance = new CStateReady();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        public override void Shutdown(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateTerminated.Instance);
        }


        public override void StartRoomScan(Core.AsyncSubsystem.StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateStartingRoomScan.Instance);
	    }


        public override void StartSurfaceScan(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateStartingSurfaceScan.Instance);
	    }
   }
}
