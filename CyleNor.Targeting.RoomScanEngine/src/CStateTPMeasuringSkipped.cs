using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called during automatic validation when a point is skipped.
	/// </summary>
	internal class CStateTPMeasuringSkipped : CStateTrackingPlane
	{
		#region Singleton

		private static CStateTPMeasuringSkipped _Instance;

		public static CStateTPMeasuringSkipped Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateTPMeasuringSkipped();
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

				//since two points are measured from the tracking plane, two points have to be skipped in that position
				int skipCount = 2 + rsContext.TrackingPlanePointsToSkip;

				//prepare new movement parameters
				rsContext.PrepareContext(rsContext.DesiredDistance * skipCount, true, skipCount);

				//cand change to moving state because we are no longer waiting for input
				p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
			}
		}
	}
}
