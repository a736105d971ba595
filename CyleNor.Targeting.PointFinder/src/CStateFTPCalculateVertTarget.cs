using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Targeting.PointFinder
{
    // Find target point: calculate vert. target
    internal class CStateFTPCalculateVertTarget : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPCalculateVertTarget Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPCalculateVertTarget();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPCalculateVertTarget _Instance = null;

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

            if (!lPointFinder.IsVertIterationFinished())
            {
                lPointFinder.CalculateVertTargetPoint();
                p_Context.ChangeState(CStateFTPMovingVert.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
            }
            else
            {
                p_Context.ChangeState(CStateFTPCompareVertMeasurement.Instance);
            }
        }

        #endregion
    }
}
