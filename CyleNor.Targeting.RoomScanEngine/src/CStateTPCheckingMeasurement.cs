/*
 * Evaluates the newest plane-tracking measurement. It measures the step from the last valid point,
 * the signed deviation from the tracked plane and the corner type implied by the step direction.
 * From these it accepts the point, switches to edge search, records a failure or retries.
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
	internal class CStateTPCheckingMeasurement : CStateTPTargeting
	{
		#region Singleton

		private static CStateTPCheckingMeasurement _Instance;
		public static CStateTPCheckingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateTPCheckingMeasurement();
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

			var modelPreviousPoint = rsContext.LastValidPoint.ModelPoint;

			// The distance error is the step length minus TargetedDistance, so 0.52 measured
			// against 0.5 gives 0.02.
			rsContext.IterationPoints[iterationIndex - 1].DistanceFromLastPoint =
				new CVector(modelPreviousPoint, rsContext.IterationPoints[iterationIndex - 1].ModelPoint).Length;
			var distance2PointError = rsContext.IterationPoints[iterationIndex - 1].DistanceFromLastPoint - rsContext.TargetedDistance;

			//error to target plane
			var distance2TrackPlaneError = rsContext.Plane.GetDistance(rsContext.IterationPoints[iterationIndex - 1].ModelPoint);
			rsContext.IterationPoints[iterationIndex - 1].DistanceFromPlane = distance2TrackPlaneError;

			//get corner 
			var diffVector = new CVector(modelPreviousPoint, rsContext.IterationPoints[iterationIndex - 1].ModelPoint);
			// Crossing the plane normal with the step gives a direction parallel to the plane and
			// perpendicular to the step, which GetCornerType evaluates from the previous point.
			var normVector = CVector.CrossProduct(rsContext.Plane.Normal, diffVector);

			rsContext.IterationPoints[iterationIndex - 1].Corner = rsContext.GetCornerType(normVector, modelPreviousPoint);

			rsContext.Logger.Debug("Deviation from target distance=" + distance2PointError.ToString("F3"));
			rsContext.Logger.Debug("Deviation from plane=" + distance2TrackPlaneError.ToString("F3"));

			var maxDeviation = CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation;

			bool accepted = false;
			// When the point is off the plane, CornerType is refitted from the iterations only
			// once three or more exist. With fewer, it keeps whatever value it already had, and
			// that value drives the branch below.
			if (Math.Abs(distance2TrackPlaneError) > maxDeviation)
			{
				if (iterationIndex >= 3) //at least 3 iterations are needed
				{
					//The target plane (tracked) no longer fits the measurement, so determine 
					//the corner type from the iteratoion data by fitting a plane 
					rsContext.CornerType = rsContext.GetCornerFromIterations();
				}
			}
			else
			{
				rsContext.CornerType = rsContext.IterationPoints[iterationIndex - 1].Corner;
				// The plane test repeats the enclosing condition, so acceptance needs no corner
				// and a step error within maxDeviation, for example an error of 0.02 against a
				// limit of 0.03.
				accepted = (rsContext.CornerType == ECornerType.None) && (Math.Abs(distance2TrackPlaneError) <= maxDeviation) && (Math.Abs(distance2PointError) <= maxDeviation);
			}

			if (accepted)
			{
				p_Context.ChangeState(CStateTPAcceptingMeasurement.Instance);
			}
			else if (rsContext.CornerType != ECornerType.None)
			{
				// A corner takes priority over the iteration limit and starts the edge search,
				// which halves TargetedDistance.
				p_Context.ChangeState(CStateSEPreparingMeasurement.Instance);
			}
			else if (iterationIndex > rsContext.MaxIterations)
			{
				// Unlike the scan-plane check, the limit here is MaxIterations itself, not twice
				// it.
				p_Context.ChangeState(CStateTPRecordingError.Instance, p_Context.GetAction((uint)EActionIdentifiers.ImageSnap), new object[] { 0 }); // Point failure distance deviation
			}
			else
			{
				p_Context.ChangeState(CStateTPCalculatingTarget.Instance);
			}
		}
	}
}
