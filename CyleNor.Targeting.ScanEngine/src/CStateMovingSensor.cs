/*
 * Waits for the sensor-positioning action to finish, then picks the next state from the response
 * and the engine's StopScan and SkipPoint flags. The options are: measure, stop the room scan,
 * retarget farther away and prepare again, or record the error with an image snap. Any other
 * interrupt reason only logs a warning and leaves the state unchanged.
 */
namespace CyleNor.Targeting.ScanEngine
{
	using System;
	using Action = CyleNor.Core.AsyncSubsystem.Action;
	using CyleNor.Core.AsyncSubsystem;
	using CyleNor.GeoModel.Common;
	using CyleNor.Sensor.CommandInterface;

	internal class CStateMovingSensor : CStateTargeting
	{
		#region Static Members

		private static CStateMovingSensor _Instance;

		public static CStateMovingSensor Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateMovingSensor();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion //Static Members

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CStateMovingSensor"/> class.
		/// </summary>
		private CStateMovingSensor()
		{ }

		#endregion //Constructor

		#region Methods
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CScanEngineImplementation myImplementation = (CScanEngineImplementation)p_Context;

			#region Waiting for position complete
			Action myAction = p_Context.GetAction((uint)EActionIdentifiers.PositionSensor);
			SyncObject mySyncObj = myAction.GetServerSyncObj();

			// Blocks until an interrupt in the action mask arrives; only ActionsDone leads to
			// reading the response.
			EInterruptReason myReason = p_Context.WaitOnActionDone(mySyncObj, InterruptReasonMask.WakeMaskActionsAll, 0);
			switch (myReason)
			{
				case EInterruptReason.ActionsDone:
					CResponse myResponse = (CResponse)mySyncObj.Result;
					// The response is read from the sync object before the action is marked done.
					myAction.Done();

					// Order of precedence: a clean response with neither flag set measures;
					// StopScan beats SkipPoint and errors; SkipPoint beats an error.
					if (!myResponse.IsError && !myImplementation.StopScan && !myImplementation.SkipPoint)
					{
						p_Context.ChangeState(CStateMeasuring.Instance, p_Context.GetAction((uint)EActionIdentifiers.MeasurePolar));
					}
					else if (myImplementation.StopScan) p_Context.ChangeState(CStateStoppingRoomScan.Instance);
					else if (myImplementation.SkipPoint)
					{
						myImplementation.SkipPoint = false;

						myImplementation.PointsToSkip++;
						// Each skip moves the target one more sample further out, e.g. with
						// SampleDistance 0.5 and PointsToSkip going from 0 to 1, TargetedDistance
						// becomes 1.0, then 1.5 on the next skip.
						myImplementation.TargetedDistance = (myImplementation.PointsToSkip + 1) * myImplementation.SampleDistance;
						// The iteration history and temporary acceptance are dropped so the next
						// preparation starts fresh for the new distance.
						myImplementation.IterationPoints.Clear();
						myImplementation.SecondLastValidPoint = null;
						myImplementation.TemporaryAcceptedIteration = null;

						p_Context.ChangeState(CStatePreparingMeasurement.Instance); 
					}
					else
					{
						// Reached only for an error response with neither StopScan nor SkipPoint
						// set.
						myImplementation.LastError = myResponse.ErrorCode;
						p_Context.ChangeState(CStateRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap));
					}

					break;

				// The action is not marked done and no state change happens here.
				default:
					myImplementation.Logger.Warn(String.Format("StateMovingSensor - interrupt reason: {0}", System.Enum.GetName(typeof(EInterruptReason), myReason)));
					break;
			}
			#endregion //Waiting for position complete
		}
		#endregion //Methods
	}
}
