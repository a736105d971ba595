/*
 * Waits for the sensor positioning action to finish. On success it enters the measuring state
 * together with the polar measurement action; on failure it passes the error code to the
 * error-recording state. Stop and skip requests map to the moving-stopped and moving-skipped
 * states.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State of the Room Scan Engine for searching scan plane.
	/// </summary>
	internal class CStateSLMoving : CStateSearchingScanPlane
	{
		#region Singleton

		private static CStateSLMoving _Instance;
		public static CStateSLMoving Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLMoving();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			var currentAction = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
			var currentSyncObj = currentAction.GetServerSyncObj();

			// Returns without a state change unless the wait ends with ActionsDone.
			var interruptReason = p_Context.WaitOnActionDone(currentSyncObj);

			if (interruptReason == EInterruptReason.ActionsDone)
			{
				var response = (CResponse)currentSyncObj.Result;
				currentAction.Done();

				if (!response.IsError)
				{
					p_Context.ChangeState(CStateSLMeasuring.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
				}
				else
				{
					p_Context.ChangeState(CStateSLRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), new object[] { response.ErrorCode });
				}
			}
		}

		public override void StopScan(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateMovingStopped.Instance);
		}

		public override void SkipPoint(StateMachineContext p_Context)
		{
			// The skipped state adds one to SkipCount and moves again by DesiredDistance times
			// that count.
			p_Context.ChangeState(CStateSLMovingSkipped.Instance);
		}
	}
}
