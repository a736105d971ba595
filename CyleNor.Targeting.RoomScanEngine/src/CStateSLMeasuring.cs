/*
 * Waits for the polar measurement action this state was entered with. It then records the sensor
 * point with the current sensor location as a new iteration and passes it to checking, or hands
 * the sensor's error code to the error-recording state. Stop and skip requests redirect to the
 * stopped or skipped states.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State of the Room Scan Engine for searching scan plane and waiting for the measurement to complete.
	/// </summary>
	internal class CStateSLMeasuring : CStateSearchingScanPlane
	{

		#region Singleton

		private static CStateSLMeasuring _Instance;
		public static CStateSLMeasuring Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLMeasuring();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			var currentAction = p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar);
			var currentSyncObj = currentAction.GetServerSyncObj();

			// If the wait ends with any reason other than ActionsDone, Do returns without changing
			// state.
			var interruptReason = p_Context.WaitOnActionDone(currentSyncObj);

			if (interruptReason == EInterruptReason.ActionsDone)
			{
				var response = (CResponse)currentSyncObj.Result;
				// Done is called before the response is inspected, so it runs on both the success
				// path and the error path.
				currentAction.Done();

				if (!response.IsError)
				{
					rsContext.IterationPoints.Add(new CIterationPoint((CSensorPoint)response.Result, rsContext.CurrentSensorLocation));

					p_Context.ChangeState(CStateSLCheckingMeasurement.Instance);
				}
				else
				{
					p_Context.ChangeState(CStateSLRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), new object[] { response.ErrorCode });
				}
			}
		}

		public override void StopScan(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateMeasuringStopped.Instance);
		}

		public override void SkipPoint(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateSLMeasuringSkipped.Instance);
		}
	}
}
