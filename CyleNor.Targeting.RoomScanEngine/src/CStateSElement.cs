/*
 * Handles the edge search that starts once a corner is detected. The preparing state halves the
 * targeted step, clears the iteration data and hands over to target calculation. Later, the
 * accepting state takes the temporarily accepted iteration and turns it into a point, shifted
 * sideways for shadowed outer corners. It records that point with a line from the last valid
 * point, then sends the scan to recovery movement, to the next preparation step or to stopping.
 * Both states are singletons with no per-scan fields, so all scan data lives in the context.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

namespace CyleNor.Targeting.RoomScanEngine
{
	internal abstract class CStateSearchingEdge : CStateProcessing
	{
	}

	/// <summary>
	/// State of the Room Scan Engine for preparing search of the edge.
	/// </summary>
	internal class CStateSEPreparingMeasurement : CStateSearchingEdge
	{

		#region Singleton

		private static CStateSEPreparingMeasurement _Instance;
		/// <summary>
		/// Null until Create runs and again after Delete, so Create must be called before any state
		/// passes this instance to ChangeState.
		/// </summary>
		public static CStateSEPreparingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSEPreparingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		/// <summary>
		/// Each entry halves TargetedDistance again, so 0.4 becomes 0.2, then 0.1 on a second
		/// entry, and the edge is approached in shrinking steps. Stale iteration points and the
		/// temporary iteration are dropped before a new target is calculated.
		/// </summary>
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			//set new target distance as half of previous
			rsContext.TargetedDistance = rsContext.TargetedDistance / 2;

			//remove any old points
			rsContext.IterationPoints.Clear();

			//remove temporary accepted iteration
			rsContext.TemporaryAcceptedIteration = null;

			p_Context.ChangeState(CStateSECalculatingTarget.Instance);
		}
	}

	/// <summary>
	/// State called accepting the meassured point.
	/// </summary>
	internal class CStateSEAcceptingMeasurement : CStateSearchingEdge
	{
		#region Singleton

		private static CStateSEAcceptingMeasurement _Instance;
		public static CStateSEAcceptingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSEAcceptingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			// TemporaryAcceptedIteration must already be set when this state runs. Its angle must
			// exceed AngleCompleted so the scan only moves forward, except for the first point,
			// where PointCounter is zero.
			var angle = rsContext.CalcAngleCompleted(rsContext.TemporaryAcceptedIteration.ModelPoint);

			if (rsContext.PointCounter == 0 || angle > rsContext.AngleCompleted)
			{
				var newIterationPoint = rsContext.TemporaryAcceptedIteration;
				CPoint modelPoint = null;
				if (rsContext.CornerType == ECornerType.OuterShadow)
				{
					// The lateral offset is at least 0.005 and grows with sensor distance: Dist 90
					// gives 90/9000 = 0.01, while below Dist 45 the minimum still wins.
					var e0 = 0.005;//minimun
					if (newIterationPoint.SensorPoint != null)
					{
						if (newIterationPoint.SensorPoint.Dist > 10)
						{
							var davsSinus = 1 / 9000.0;//this is 40 cc / 360
							e0 = Math.Max(e0, newIterationPoint.SensorPoint.Dist * davsSinus);
						}
					}
					var alpha = rsContext.CalcAngleLaserWall(rsContext.TemporaryAcceptedIteration.ModelPoint);
					// Dividing by the sine of the laser-to-wall angle lengthens the offset at
					// grazing angles: e0 of 0.01 with alpha 0.5236 rad (sin 0.5) gives d of 0.02.
					var d = e0 / Math.Sin(alpha);
					// The cross product of the two plane normals runs along their line of
					// intersection. It is normalised, scaled to length d and then added to the
					// measured point.
					var normVector = CVector.CrossProduct(rsContext.TrackedPlane.Normal, rsContext.Plane.Normal);
					normVector *= 1.0 / normVector.Length * d;
					var modelPointNormVector = new CModelPoint(newIterationPoint.ModelPoint, normVector);
					modelPoint = new CPoint(modelPointNormVector);
				}
				else
				{
					modelPoint = newIterationPoint.ToGeoPoint();
				}
				//Indicate that this is an automatic scan
				modelPoint.MeasurementKind = EMeasurementKind.Automatic;

				// Built from LastValidPoint before that field is replaced below, so the line joins
				// the previous accepted point to this one.
				var modelLine = new CLine(rsContext.LastValidPoint, modelPoint);
				//Indicate that this is an automatic scan
				modelLine.MeasurementKind = EMeasurementKind.Automatic;

				var modelMeasurements = new System.Collections.Generic.List<CMeasurement>();
				modelMeasurements.Add(modelPoint);
				modelMeasurements.Add(modelLine);
				rsContext.MeasurementFile.AddMeasurements(modelMeasurements, false, true);

				rsContext.ScanBuilder.AddMeasurement(modelPoint, modelLine);

				rsContext.Logger.Debug("PointId=" + modelPoint.GetShortId());
				rsContext.ClearTrackedPlane();

				// Unlike the scan-plane accept, the second-last point is cleared here rather than
				// shifted, and the tracked plane was cleared just above.
				rsContext.SecondLastValidPoint = null;
				rsContext.PointCounter++;
				rsContext.LastValidPoint = modelPoint;
				rsContext.AngleCompleted = angle;
				// Outer corners first move the sensor by the recovery distance with a skip count
				// of zero. Other corners continue with the next preparation state.
				if (rsContext.CornerType == ECornerType.Outer || rsContext.CornerType == ECornerType.OuterShadow)
				{
					rsContext.PrepareContext(RECOVERY_SAMPLE_DISTANCE, false, 0);
					p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
				}
				else
				{
					p_Context.ChangeState(CStateSPPreparingMeasurement.Instance);
				}
			}
			else
			{
				// A point that does not advance the completed angle ends the scan.
				p_Context.ChangeState(CStateStoppingScan.Instance);
			}
		}
	}
}
