using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;


namespace CyleNor.Targeting.PointFinder
{
    // Find target point: measuring hor.
    internal class CStateFTPMeasuringHor : StateFindingTargetPoint
    {
        #region Static

        //------ public attributes -------

        /// <summary>
        /// instance
        /// </summary>
        public static CStateFTPMeasuringHor Instance
        {
            get { return _Instance; }
        }

        //------ public methods -------

        /// <summary>
        /// create instance
        /// </summary>
        public static new void Create()
        {
            _Instance = new CStateFTPMeasuringHor();
        }

        /// <summary>
        /// delete instance
        /// </summary>
        public static new void Delete()
        {
            _Instance = null;
        }

        //------ private: instance -------

        private static CStateFTPMeasuringHor _Instance = null;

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

            // wait for measure action
            Action lMeasureAction = p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar);
            SyncObject lMeasureSyncObj = lMeasureAction.GetServerSyncObj();
            SyncObject lClientSyncObj = p_Context.GetCurrentCommandContext().GetClientSyncObj();
            EInterruptReason lWaitResult = p_Context.WaitOnActionDone(lMeasureSyncObj);

            // if it was not interrupted
            if (EInterruptReason.ActionsDone == lWaitResult)
            {
                CResponse lMeasureResult = (CResponse)lMeasureSyncObj.Result;
                lMeasureAction.Done();
                // and the polar measurement call succeeded, store measurement and change state to compare measurment
                if (!lMeasureResult.IsError)
                {
                    lPointFinder.AddSamplePoint((CSensorPoint)lMeasureResult.Result);
                    p_Context.ChangeState((State)CStateFTPCompareHorMeasurement.Instance);
                }
                // else change state to stop for reporting the error
                else
                {
                    lPointFinder.Logger.Error(string.Format("failed to measure polar: error={0} subsystem={1}",
                                                            lMeasureResult.ErrorCode,
                                                            lMeasureResult.ErrorSubsystem));
                    throw new CyleNor.Core.ExceptionManagement.ExceptionCleanupStop(ID.Id,
                                                        ID.IdeMeasurePolar);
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
            p_Context.ChangeState(CStateMeasuringStopped.Instance);
        }


        #endregion
    }
}
