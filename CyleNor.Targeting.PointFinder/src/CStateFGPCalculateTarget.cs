using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Targeting.PointFinder
{
    // Find projection point: calculate target
    internal class CStateFGPCalculateTarget : StateFindingProjectionPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFGPCalculateTarget Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFGPCalculateTarget();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFGPCalculateTarget _Instance = null;

        #endregion

        #region Instance: State interface implementation

        //------ public methods -------

        /// <summary>
        /// do state
        /// </summary>
        /// <param name="p_Context">point finder context</param>
        /// <param name="p_Parameters">optional parameters</param>
        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation lPointFinder = (CPointFinderImplementation)p_Context;

            lPointFinder.CalculateProjectionTarget();
            p_Context.ChangeState((State)CStateFGPMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
        }

        #endregion
    }
}
