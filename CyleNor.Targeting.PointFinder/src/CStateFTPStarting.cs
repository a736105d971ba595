using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Targeting.PointFinder
{
    // Find target point: start processing
    internal class CStateFTPStarting : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPStarting Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPStarting();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPStarting _Instance = null;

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

            // first parameter basepoint is overridden if isn't null
            CSensorPoint lBaseSensorPoint = p_Parameters[0] as CSensorPoint;
            
            // second parameter ignoreLeveling
            bool lIgnoreLeveling = (bool) p_Parameters[1];

            // clear find target from last run with optional base point
            lPointFinder.ClearFindTargetPoint(lBaseSensorPoint, lIgnoreLeveling);

            // log start of target point finder incl. reference point and deltas
            lPointFinder.Logger.Info("Find target point started");
            lPointFinder.Logger.Debug(String.Format("  basepoint: hz={0:e} v={1:e}", lPointFinder.P1.Hz, lPointFinder.P1.V));
            lPointFinder.Logger.Debug(String.Format("  deltas: hor={0:e} vert={1:e}", lPointFinder.HorDelta, lPointFinder.VertDelta));

            // check level mode of sensor and suspend level compensator if it is on
            if (lPointFinder.Sensor.SensorData.LevelMode != ELevelMode.Disabled)
            {
                // suspend level mode compensator action
                CActionSetLevelMode lSuspendCompensation = (CActionSetLevelMode)p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
                lSuspendCompensation.LevelMode = ELevelMode.Suspend;
                p_Context.ChangeState(CStateFTPSuspendingCompensator.Instance, lSuspendCompensation);
                return;
            }

            // else continue with horizontal check
            if (Math.Abs(lPointFinder.HorDelta) > 1e-05)
            {
                p_Context.ChangeState((State)CStateFTPCalculateHorTarget.Instance);
            }
            else
            {
                p_Context.ChangeState((State)CStateFTPCalculateVertTarget.Instance);
            }
        }

        #endregion
    }
}
