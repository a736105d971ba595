using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called during searching scan plane when a point is skipped.
	/// </summary>
	internal class CStateSLMovingSkipped : CStateSearchingScanPlane
	{

		#region Singleton

		private static CStateSLMovingSkipped _Instance;

		public static CStateSLMovingSkipped Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLMovingSkipped();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			var currentAction = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
			var syncObj = currentAction.GetServerSyncObj();
			var interruptReason = p_Context.WaitOnActionDone(syncObj);

			if (interruptReason == EInterruptReason.ActionsDone)
			{
				currentAction.Done();

				//increment the number of skipped points
				rsContext.SignalPointSkipped();

				//2 points required from start of the scan
				int skipCount = rsContext.SkipCount + 1;

				//prepare new movement parameters
				rsContext.PrepareContext(rsContext.DesiredDistance * skipCount, false, skipCount);

				//cand change to moving state because we are no longer waiting for input
				p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
			}
		}
	}
}
