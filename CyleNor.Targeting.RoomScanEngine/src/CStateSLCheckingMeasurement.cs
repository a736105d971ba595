/*
 * Checks the newest scan-plane measurement against the target plane. It then accepts the point,
 * retries with a corrected target, or records a failure once the iteration budget is spent.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called checking the meassured point.
	/// </summary>
	internal class CStateSLCheckingMeasurement : CStateSearchingScanPlane
	{
		#region Singleton

		private static CStateSLCheckingMeasurement _Instance;
		public static CStateSLCheckingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLCheckingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			var iterationIndex = rsContext.IterationPoints.Count;

			// Check deviation from plane limits
			var distance2TrackPlaneError = rsContext.Plane.GetDistance(rsContext.IterationPoints[iterationIndex - 1].ModelPoint);
			// The stored signed deviation is compared with the previous one by the target
			// calculation, which switches to a line-plane intersection when two successive
			// deviations agree within 1e-3.
			rsContext.IterationPoints[iterationIndex - 1].DistanceFromPlane = distance2TrackPlaneError;

			rsContext.Logger.Debug("deviation from plane:           " + distance2TrackPlaneError.ToString("F3"));

			//compute the maximum allowed deviation from plane
			var maxDeviation = CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation;

			// Only the plane deviation matters here; the distance to the last point is not checked
			// in this phase.
			if (Math.Abs(distance2TrackPlaneError) <= maxDeviation)
			{
				p_Context.ChangeState(CStateSLAcceptingMeasurement.Instance);
			}
			else if (iterationIndex > rsContext.MaxIterations * 2) // There is no valid point
			{
				// Allows twice MaxIterations measurements, so with MaxIterations 5 the failure is
				// recorded on the eleventh. Error code 0 marks a deviation failure, and the error
				// state then waits on the image snap action.
				p_Context.ChangeState(CStateSLRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), new object[] { 0 }); // Point failure distance deviation
			}
			else
			{
				p_Context.ChangeState(CStateSLCalculatingTarget.Instance);
			}
		}
	}
}
