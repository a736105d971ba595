using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find point to line: compare measurement
    internal class CStateFPLCompareMeasurement : StateFindingPointToLine
    {
        #region Static

        //------ public attributes -------

        public static CStateFPLCompareMeasurement Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        public static new void Create()
        {
            _Instance = new CStateFPLCompareMeasurement();
        }

        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFPLCompareMeasurement _Instance = null;

        #endregion

        #region Instance: State interface override

        //------ public methods -------

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation lPointFinder = (CPointFinderImplementation) p_Context;

            // if iteration is finished
            if (lPointFinder.IsIterationFinished())
            {
                // if distances are equal
                if (lPointFinder.DistEqual())
                {
                    //  assign target point to sensor and control
                    lPointFinder.AssignTargetPoint();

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
                    // else wrong distances, abort finding point to line
                else
                {
                    lPointFinder.Logger.Warn(string.Format("aborting find point to line iteration(s) after {0} retries",
                                                           lPointFinder.IterationCount));
                    lPointFinder.Logger.Info(string.Format("reference: {0}", lPointFinder.P1));
                    lPointFinder.Logger.Info(string.Format("last targeted point: {0}", lPointFinder.P));
                    throw new ExceptionCleanupStop(ID.Id,
                                                   ID.IdePointNotFound);
                }
            }
            // else continue finding target point with new target point in iteration step
            else
            {
                p_Context.ChangeState((State) CStateFPLCalculateTarget.Instance);
            }
        }

        #endregion
    }
}
