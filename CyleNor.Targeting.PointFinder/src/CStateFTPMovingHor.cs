using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find target point: move hor. to calculated target
    internal class CStateFTPMovingHor : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPMovingHor Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPMovingHor();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPMovingHor _Instance = null;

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
                    p_Context.ChangeState((State)CStateFTPMeasuringHor.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
                }
                // else change state to stop for reporting the error
                else
                {
                    lPointFinder.Logger.Error(string.Format("failed to position sensor: error={0} subsystem={1}",
                                                            lMoveResult.ErrorCode,
                                                            lMoveResult.ErrorSubsystem));
                    throw new CyleNor.Core.ExceptionManagement.ExceptionCleanupStop(ID.Id,
                                                        ID.IdePositionSensor);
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
