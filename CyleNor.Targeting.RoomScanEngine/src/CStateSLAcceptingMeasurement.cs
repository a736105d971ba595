/*
 * Accepts the latest scan-plane iteration as a new scan point when it advances the completed
 * angle. It stores the point with a line from the previous valid point and resets the step to the
 * desired distance before the next preparation; otherwise the scan stops.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.SystemInterface;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State called accepting the meassured point.
	/// </summary>
	internal class CStateSLAcceptingMeasurement : CStateSearchingScanPlane
	{
		#region Singleton

		private static CStateSLAcceptingMeasurement _Instance;
		public static CStateSLAcceptingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLAcceptingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;
			var iterationIndex = rsContext.IterationPoints.Count;
			// Uses the last iteration point, so the list must be non-empty. That holds when this
			// state is entered from the checking state after a measurement was added.
			var angle = rsContext.CalcAngleCompleted(rsContext.IterationPoints[iterationIndex - 1].ModelPoint);
			if (rsContext.PointCounter == 0 || angle > rsContext.AngleCompleted)
			{
				var newIterationPoint = rsContext.IterationPoints[iterationIndex - 1];

				var modelPoint = newIterationPoint.ToGeoPoint();
				// The previous point is shifted into SecondLastValidPoint before LastValidPoint is
				// overwritten, and the line below is still built from the old LastValidPoint.
				rsContext.SecondLastValidPoint = rsContext.LastValidPoint;
				//Indicate that this is an automatic scan
				modelPoint.MeasurementKind = EMeasurementKind.Automatic;

				var modelLine = new CLine(rsContext.LastValidPoint, modelPoint);
				//Indicate that this is an automatic scan
				modelLine.MeasurementKind = EMeasurementKind.Automatic;

				var modelMeasurements = new System.Collections.Generic.List<CMeasurement>();
				modelMeasurements.Add(modelPoint);
				modelMeasurements.Add(modelLine);
				rsContext.MeasurementFile.AddMeasurements(modelMeasurements, false, false);

				rsContext.ScanBuilder.AddMeasurement(modelPoint, modelLine);

				rsContext.Logger.Debug("PointId=" + modelPoint.GetShortId());

				rsContext.PointCounter++;
				rsContext.LastValidPoint = modelPoint;
				// Restores the full step, undoing the multiplication by SkipCount used while the
				// plane was being searched.
				rsContext.TargetedDistance = rsContext.DesiredDistance;

				rsContext.ClearTrackedPlane();

				p_Context.ChangeState(CStateSPPreparingMeasurement.Instance);
			}
			else
			{
				p_Context.ChangeState(CStateStoppingScan.Instance);
			}
		}
	}
}
