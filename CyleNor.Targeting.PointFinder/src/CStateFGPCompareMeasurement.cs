using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find projection point: compare measurement
    internal class CStateFGPCompareMeasurement : StateFindingProjectionPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFGPCompareMeasurement Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFGPCompareMeasurement();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFGPCompareMeasurement _Instance = null;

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

            //  check if projection point has been found
            if (lPointFinder.IsProjectedPointFound())
            {
                // assign target point to projection point, sensor and control
                lPointFinder.AssignProjectionPoint();

                // check compensator
                if (lPointFinder.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
                {
                    // resume level mode compensator action
                    CActionSetLevelMode lResumeCompensation = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                    lResumeCompensation.LevelMode = ELevelMode.Resume;
                    p_Context.ChangeState(CStateResumingCompensator.Instance, lResumeCompensation);
                    return;
                }

                // else change to stop
                p_Context.ChangeState(CStateStopping.Instance);
            }
            // else check if maximum number of iterations reached
            else if (lPointFinder.IterationCount >= lPointFinder.MaxIterations)
            {
                throw new ExceptionCleanupStop(ID.Id,
                                               ID.IdePointNotFound);
            }
            // else continue finding target point with new input point in iteration step
            else
            {
                p_Context.ChangeState(CStateFGPCalculateTarget.Instance);
            }
        }

        #endregion
    }
}
