using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find projection point: start processing
    internal class CStateFGPStarting : StateFindingProjectionPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFGPStarting Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFGPStarting();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFGPStarting _Instance = null;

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

            // clear find projection from last run
            lPointFinder.ClearFindProjectionPoint();

            // log start of projection point finder
            lPointFinder.Logger.Info("Find projection point started");

            // check level mode of sensor and suspend level compensator if it is on
            if (lPointFinder.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
            {
                // suspend level mode compensator action
                CActionSetLevelMode lSuspendCompensation = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                lSuspendCompensation.LevelMode = ELevelMode.Suspend;
                p_Context.ChangeState(CStateFGPSuspendingCompensator.Instance, lSuspendCompensation);
                return;
            }

            // else continue with calculate target
            p_Context.ChangeState((State)CStateFGPCalculateTarget.Instance);
        }

        #endregion
    }
}
