using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called during searching scan plane when a point is skipped.
	/// </summary>
	internal class CStateSLMeasuringSkipped : CStateSearchingScanPlane
	{

		#region Singleton

		private static CStateSLMeasuringSkipped _Instance;

		public static CStateSLMeasuringSkipped Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLMeasuringSkipped();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			var currentAction = p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar);
			var syncObj = currentAction.GetServerSyncObj();
			var interruptReason = p_Context.WaitOnActionDone(syncObj);

			if (interruptReason == EInterruptReason.ActionsDone)
			{
				currentAction.Done();

				//increment the number of skipped points
				rsContext.SignalPointSkipped();

				//since one point is measured from the tracking plane, one point has to be skipped in that position
				int skipCount = 1 + rsContext.TrackingPlanePointsToSkip;

				//prepare new movement parameters
				rsContext.PrepareContext(rsContext.DesiredDistance * skipCount, false, skipCount);

				//cand change to moving state because we are no longer waiting for input
				p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
			}
		}
	}
}
