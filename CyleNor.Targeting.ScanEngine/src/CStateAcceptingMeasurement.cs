/*
 * Turns the most recent scan iteration into an accepted point and returns to preparing the next
 * measurement. Without a corner the newest iteration point is taken; at a corner the temporarily
 * accepted iteration is used and wall finding is reset. The point and an automatic line from the
 * previous valid point are written to both the measurement file and the scan builder, then the
 * point counter, last valid point and skip flag are updated. The single instance exists only
 * between the engine's BuildStateMachine and DeleteStateMachine calls.
 */
namespace CyleNor.Targeting.ScanEngine
{
    using System.Collections.Generic;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.GeoMath;
    using CyleNor.GeoModel.Common;

	internal class CStateAcceptingMeasurement : CStateProcessing
	{
		#region Static Members

		private static CStateAcceptingMeasurement _Instance;

		public static CStateAcceptingMeasurement Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateAcceptingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion //Static Members

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CStateAcceptingMeasurement"/> class.
		/// </summary>
		private CStateAcceptingMeasurement()
		{ }

		#endregion //Constructor

		#region Methods

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CScanEngineImplementation myImplementation = (CScanEngineImplementation)p_Context;

			// The no-corner branch indexes Count-1, so it needs at least one iteration point; an
			// empty list gives index -1 and throws.
			int myLastIndex = myImplementation.IterationPoints.Count;

			CPoint myFoundPoint = null;
			if (myImplementation.CornerType == ECornerType.None)
			{
				myFoundPoint = myImplementation.IterationPoints[myLastIndex-1].ToGeoPoint();
				myImplementation.SecondLastValidPoint = myImplementation.LastValidPoint;
				myImplementation.ResetOnFollowingWall();
			}
			else
			{
				myFoundPoint = myImplementation.TemporaryAcceptedIteration.ToGeoPoint();
				myImplementation.ResetWallFinding(true);
			}
	

			myFoundPoint.MeasurementKind = EMeasurementKind.Automatic;

			// This runs before LastValidPoint is reassigned at 185, so the line joins the previous
			// valid point to the new one; reversing that order would join the new point to itself.
			CLine myVirtualLine = new CLine(myImplementation.LastValidPoint, myFoundPoint);
			myVirtualLine.MeasurementKind = EMeasurementKind.Automatic;

			List<CMeasurement> myPoints = new List<CMeasurement>();
			myPoints.Add(myFoundPoint);
			myPoints.Add(myVirtualLine);

			myImplementation.MeasurementFile.AddMeasurements(myPoints, false, false);
			myImplementation.ScanBuilder.AddMeasurement(myFoundPoint, myVirtualLine);

			myImplementation.PointCounter++;

			myImplementation.LastValidPoint = myFoundPoint;

			myImplementation.SkipPoint = false;

			p_Context.ChangeState(CStatePreparingMeasurement.Instance);
		}
		#endregion //Methods

	}
}
