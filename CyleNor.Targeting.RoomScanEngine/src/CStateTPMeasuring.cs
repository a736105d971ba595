/*
 * Waits for the polar measurement issued while tracking the plane. It appends the result with the
 * current sensor location as an iteration point and passes it to the tracking check. Sensor errors
 * go to the tracking error state with their code, and stop and skip requests redirect to the
 * stopped or skipped states.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called when measuring from the Tracking plane.
	/// </summary>
	internal class CStateTPMeasuring : CStateTPTargeting
	{
		#region Singleton

		private static CStateTPMeasuring _Instance;
		public static CStateTPMeasuring Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateTPMeasuring();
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

			var interruptReason = p_Context.WaitOnActionDone(currentSyncObj);

			if (interruptReason == EInterruptReason.ActionsDone)
			{
				var response = (CResponse)currentSyncObj.Result;
				currentAction.Done();

				if (!response.IsError)
				{
					// Appending here gives the check state its newest entry at index Count - 1.
					rsContext.IterationPoints.Add(new CIterationPoint((CSensorPoint)response.Result, rsContext.CurrentSensorLocation));

					p_Context.ChangeState(CStateTPCheckingMeasurement.Instance);
				}
				else
				{
					p_Context.ChangeState(CStateTPRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), new object[] { response.ErrorCode });
				}
			}
		}

		public override void StopScan(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateMeasuringStopped.Instance);
		}

		public override void SkipPoint(StateMachineContext p_Context)
		{
			// The skipped state moves on by 2 plus TrackingPlanePointsToSkip steps and continues
			// in the scan-plane moving state.
			p_Context.ChangeState(CStateTPMeasuringSkipped.Instance);
		}
	}
}
