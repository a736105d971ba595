/*
 * Records a scan-plane failure. It waits for the image snap action, builds an error from the snap
 * response and the error code, stores it, increments SkipCount and restarts the plane search with
 * a larger step.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State of the Room Scan Engine for searching scan plane and recording errors.
	/// </summary>
	internal class CStateSLRecordingError : CStateSearchingScanPlane
	{

		#region Singleton

		private static CStateSLRecordingError _Instance;
		/// <summary>
		/// Kept on the shared singleton, so a re-entry without parameters, as from SkipPoint,
		/// reuses the code from the previous entry.
		/// </summary>
		private int _ErrorCode;
		public static CStateSLRecordingError Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLRecordingError();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			if (p_Parameters != null && p_Parameters.Length > 0)
				_ErrorCode = (int)p_Parameters[0];
			int errorCode = _ErrorCode;

			var currentAction = p_Context.GetAction((uint)EActionIdentifiers.ImageSnap);

			var currentSyncObj = currentAction.GetServerSyncObj();

			var interruptReason = p_Context.WaitOnActionDone(currentSyncObj);
			if (interruptReason == EInterruptReason.ActionsDone)
			{
				var response = (CResponse)currentSyncObj.Result;
				currentAction.Done();

				var error = rsContext.CreateMeasurementError(response, errorCode);

				rsContext.StoreError(error);

				// The preparing state sets TargetedDistance to DesiredDistance times SkipCount, so
				// with a desired distance of 0.5 and SkipCount rising from 1 to 2, the next target
				// is 1.0 away.
				rsContext.SkipCount++;
				p_Context.ChangeState(CStateSLPreparingMeasurement.Instance);
			}
		}

		public override void SkipPoint(StateMachineContext p_Context)
		{
			//cast to Room Scan Engine
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			// Completes the pending client command and re-enters this state, which waits on the
			// image snap again.
			rsContext.GetCurrentCommandContext().GetClientSyncObj().SignalCompletion();
			p_Context.ChangeState(this);
		}
	}
}
