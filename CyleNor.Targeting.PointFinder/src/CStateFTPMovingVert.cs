using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Targeting.PointFinder
{
    // Find target point: move vert. to calculated target
    internal class CStateFTPMovingVert : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPMovingVert Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPMovingVert();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPMovingVert _Instance = null;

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

            // wait for move action
            Action lMoveAction = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
            SyncObject lMoveSyncObj = lMoveAction.GetServerSyncObj();
            SyncObject lClientSyncObj = p_Context.GetCurrentCommandContext().GetClientSyncObj();
            EInterruptReason lWaitResult = p_Context.WaitOnActionDone(lMoveSyncObj);

            // if it was not interrupted
            if (EInterruptReason.ActionsDone == lWaitResult)
            {
                CResponse lMoveResult = (CResponse)lMoveSyncObj.Result;
                lMoveAction.Done();
                // and the position call succeeded, change state to measure polar
                if (!lMoveResult.IsError)
                {
                    p_Context.ChangeState((State)CStateFTPMeasuringVert.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
                }
                // else handle error
                else
                {
                    lPointFinder.Logger.Error(string.Format("failed to position sensor: error={0} subsystem={1}",
                                                            lMoveResult.ErrorCode,
                                                            lMoveResult.ErrorSubsystem));
                    // on this error move to the lowest vertical target point and retry, else stop
                    if (lMoveResult.ErrorCode == 3153)
                    {
                        lPointFinder.CalculateLowestVertTargetPoint();
                        p_Context.ChangeState(Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
                    }
                    else
                    {
                        throw new ExceptionCleanupStop(ID.Id,
                                                   ID.IdePositionSensor);
                    }
                }
            }
            // else if it was cancelled by user
            else
            {
                lClientSyncObj.SetResult(new CResultUserCancel());
            }
        }

        /// <summary>
        /// stop target point finder
        /// </summary>
        /// <param name="p_Context">point finder context</param>
        public override void StopFind(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateMovingStopped.Instance);
        }

        #endregion
    }
}
