using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find point to line: start processing
    internal class CStateFPLSuspendingCompensator : StateFindingPointToLine
    {
        #region Static

        //------ public attributes -------

        public static CStateFPLSuspendingCompensator Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        public static new void Create()
        {
            _Instance = new CStateFPLSuspendingCompensator();
        }

        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFPLSuspendingCompensator _Instance = null;

        #endregion

        #region Instance: State interface override

        //------ public methods -------

        public override void Do(StateMachineContext p_Context, object[] p_Parameters)
        {
            CPointFinderImplementation lPointFinder = (CPointFinderImplementation) p_Context;

            // wait for suspend compensator action
            Action lSuspendCompensatorAction = p_Context.GetAction((uint)EActionIdentifiers.LevelMode);
            SyncObject lSuspendCompensatorSyncObj = lSuspendCompensatorAction.GetServerSyncObj();
            EInterruptReason lWaitResult = p_Context.WaitOnActionDone(lSuspendCompensatorSyncObj);

            // if it was not interrupted
            if (EInterruptReason.ActionsDone == lWaitResult)
            {
                CResponse lSuspendCompensatorResult = (CResponse) lSuspendCompensatorSyncObj.Result;
                lSuspendCompensatorAction.Done();
                // and the suspending compensator call succeeded, change state to calculating target point
                if (!lSuspendCompensatorResult.IsError)
                {
                    p_Context.ChangeState((State) CStateFPLCalculateTarget.Instance);
                }
                // else change state to stop for reporting the error
                else
                {
                    lPointFinder.Logger.Error(string.Format("failed to suspend compensator: error={0} subsystem={1}",
                                                            lSuspendCompensatorResult.ErrorCode,
                                                            lSuspendCompensatorResult.ErrorSubsystem));
                    throw new ExceptionCleanupStop(ID.Id,
                                                   ID.IdePositionSensor);
                }
            }
            // else if it was cancelled by user
            else
            {
                p_Context.GetCurrentCommandContext().GetClientSyncObj().SetResult(new CResultUserCancel());
            }
        }

        #endregion
    }
}
