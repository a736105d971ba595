/*
 * One step of the point-to-line search loop. Do has the context calculate the next target point,
 * then hands over to CStateFPLMoving together with the position-sensor action. The nested
 * CStateFTPMovingHor waits on a move action of the same kind. When the move succeeds it advances
 * to horizontal measuring with the measure-polar action; when it fails it logs the error and ends
 * the run by throwing ExceptionCleanupStop. Each state is a static singleton that exists only
 * between its Create and Delete calls.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Targeting.PointFinder
{
    // Find point to line: calculate target
    internal class CStateFPLCalculateTarget : StateFindingPointToLine
    {
        #region Static

        //------ public attributes -------

        public static CStateFPLCalculateTarget Instance
        {
            // Null before Create and after Delete, so any ChangeState that reads it must run
            // between those two calls.
            get { return _Instance; }
        }

        //------ public methods -------

        public static new void Create()
        {
            // Replaces any earlier instance; the new modifier hides the base class's static Create
            // rather than overriding it.
            _Instance = new CStateFPLCalculateTarget();
        }

        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFPLCalculateTarget _Instance = null;

        #endregion

        #region Instance: State interface override

        //------ public methods -------

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            // The cast throws InvalidCastException if the machine runs with any other context
            // type.
            CPointFinderImplementation lPointFinder = (CPointFinderImplementation) p_Context;

            // Calculated before the state change, since CStateFPLMoving only waits on the move
            // action and calculates nothing itself.
            lPointFinder.CalculateTargetPointToLine();
            // CStateFPLMoving looks this action up again by the same identifier to wait on its
            // server sync object.
            p_Context.ChangeState((State) CStateFPLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
        }

        #endregion


        #region StateFindingTargetPoint

        //=============================================
        // moving hor. action supervising
        // ------------------------------

        internal class CStateFTPMovingHor : StateFindingTargetPoint
        {
            #region Static

            //------ public attributes -------

            public static CStateFTPMovingHor Instance
            {
                get { return _Instance; }
            }

            //------ public methods -------

            public static new void Create()
            {
                _Instance = new CStateFTPMovingHor();
            }

            public static new void Delete()
            {
                _Instance = null;
            }

            //------ private: instance -------

            private static CStateFTPMovingHor _Instance = null;

            #endregion

            #region Instance: State interface override

            //------ public methods -------

            public override void Do(StateMachineContext p_Context, object[] p_Parameters)
            {
                CPointFinderImplementation lPointFinder = (CPointFinderImplementation)p_Context;

                // wait for move action
                Action lMoveAction = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
                SyncObject lMoveSyncObj = lMoveAction.GetServerSyncObj();
                // Blocks until the move completes or the wait is interrupted; only ActionsDone
                // goes on to read the result.
                EInterruptReason lWaitResult = p_Context.WaitOnActionDone(lMoveSyncObj);

                // if it was not interrupted
                if (EInterruptReason.ActionsDone == lWaitResult)
                {
                    CResponse lMoveResult = (CResponse)lMoveSyncObj.Result;
                    // Done is called after reading the result and before branching, so both the
                    // success path and the error path release the action.
                    lMoveAction.Done();
                    // and the position call succeeded, change state to measure polar
                    if (!lMoveResult.IsError)
                    {
                        // CStateFTPMeasuringHor waits on this measure-polar action and stores the
                        // returned sample point.
                        p_Context.ChangeState((State)CStateFTPMeasuringHor.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
                    }
                    // else change state to stop for reporting the error
                    else
                    {
                        lPointFinder.Logger.Error(string.Format("failed to position sensor: error={0} subsystem={1}",
                                                                lMoveResult.ErrorCode,
                                                                lMoveResult.ErrorSubsystem));
                        // Throwing instead of changing state lets the cleanup-stop handling report
                        // IdePositionSensor.
                        throw new ExceptionCleanupStop(ID.Id,
                                                       ID.IdePositionSensor);
                    }
                }
            }

            /// <summary>
            /// stop target point finder
            /// </summary>
            /// <param name="p_Context">point finder context</param>
            public override void StopFind(StateMachineContext p_Context)
            {
                // A stop request during the move switches to the moving-stopped state instead of
                // letting this state finish.
                p_Context.ChangeState(CStateMovingStopped.Instance);
            }


            #endregion
        }

        #endregion
    }
}
