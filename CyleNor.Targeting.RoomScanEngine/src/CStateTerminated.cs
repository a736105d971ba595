/*
 * Final state, entered from CStateReady on shutdown. It adds nothing to CStateConfiguring and is
 * reached through the single shared instance made by Create.
 */
namespace CyleNor.Targeting.RoomScanEngine {

    /// <summary>
    /// Summary description for CStateTerminated.
    /// </summary>
    internal class CStateTerminated : CStateConfiguring
    {
        private static CStateTerminated _Instance;
        public static CStateTerminated Instance
        {
            get { return _Instance; }
        }
        
        
        public static void Create()
        {
            _Instance = new CStateTerminated();
        }


        public static void Delete()
        {
            _Instance = null;
        }


        /// <summary>
        /// Private, so Create is the only way to make the instance.
        /// </summary>
        private CStateTerminated()
        {
        }
    }
}
