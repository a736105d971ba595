using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;


namespace CyleNor.Targeting.PointFinder
{
    // Find target point: calculate hor. target
    internal class CStateFTPCalculateHorTarget : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPCalculateHorTarget Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPCalculateHorTarget();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPCalculateHorTarget _Instance = null;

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
            CPointFinderImplementation lPointFinder = (CPointFinderImplementation) p_Context;

            lPointFinder.CalculateHorTargetPoint();
            p_Context.ChangeState((State) CStateFTPMovingHor.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
        }

        #endregion
    }
}
