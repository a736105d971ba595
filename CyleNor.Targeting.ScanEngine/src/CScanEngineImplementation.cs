/*
 * Holds the shared state of a room scan on a plane: the sensor, the plane, the start point, the
 * last accepted points, the current step length and the trial measurements of the current step.
 * The state classes cast the context to this type and read and change that state as the scan
 * advances. InitInstance creates the state machine engine and the empty trial list before
 * base.InitInstance runs. The helper methods reset the per-step search, pick the trial closest to
 * the plane, classify corners from three consecutive points, and turn a model point into a sensor
 * direction.
 */
namespace CyleNor.Targeting.ScanEngine
{
	using System;
	using System.Collections.Generic;
	using CyleNor.Core.AsyncSubsystem;
	using CyleNor.Core.Configuration;
	using CyleNor.Core.ExceptionManagement;
	using CyleNor.Core.GeoMath;
	using CyleNor.GeoModel.Common;
	using CyleNor.Sensor.SystemInterface;
	using log4net;

	/// <summary>Scan Engine concrete implementation class.</summary>
	internal class CScanEngineImplementation : SubsystemImplementation
	{
		#region Private Fields

		/// <summary>The static logger instance.</summary>
		private static readonly ILog _Logger =
		   LogManager.GetLogger(System.Enum.GetName(typeof(EPackages), EPackages.ScanEngine));

		/// <summary>The instance of the sensor interface.</summary>
		private CSensorInterface _Sensor;
		
		/// <summary>
		/// Projection of the sensor location onto the scan plane, set by
		/// CScanEngineInterface.StartRoomScan; it is the centre for the coverage angle and the side
		/// test in GetCornerType.
		/// </summary>
		private CModelPoint _SensorOnPlane;

		/// <summary>
		/// Direction the sensor is positioned to by CActionPositionSensor; written by SetTarget.
		/// </summary>
		private CSensorDirection _Target;

		/// <summary>
		/// Trial measurements of the current step; cleared whenever the step length changes or the
		/// wall search is reset.
		/// </summary>
		private List<CIterationPoint> _IterationPoints;

		/// <summary>
		/// Origin of the next step unless a temporary acceptance exists; it starts as StartPoint.
		/// </summary>
		private CPoint _LastValidPoint;

		/// <summary>
		/// Null at the start and after ResetWallFinding, which makes GetCornerType return None
		/// until two points are known again.
		/// </summary>
		private CPoint _SecondLastValidPoint;

		private CMeasurementFile _MeasurementFile;

		private CScanBuilder _ScanBuilder;

		private CPlane _Plane;

		private CPoint _StartPoint;

		private double _SampleDistance;

		/// <summary>
		/// Step length from the origin point: SampleDistance times (PointsToSkip + 1), halved each
		/// time a corner is being approached.
		/// </summary>
		private double _TargetedDistance;

		/// <summary>
		/// Plane through the step origin built by CStateCalculatingTarget; the target lies along
		/// it.
		/// </summary>
		private CPlane _SupposedWall;

		/// <summary>
		/// Reset to zero at the start; the coverage check in CStatePreparingMeasurement runs only
		/// when this exceeds one.
		/// </summary>
		private int _PointCounter;

		/// <summary>
		/// Set by a stop request during targeting and acted on by CStateMeasuring after the pending
		/// measurement finishes.
		/// </summary>
		private bool _StopScan;

		/// <summary>
		/// Number of skipped or failed points since the last reset; each one adds one
		/// SampleDistance to the next step.
		/// </summary>
		private int _PointsToSkip;

		private bool _SkipPoint;

		/// <summary>
		/// Error code of the last failed measurement, later stored by CStateRecordingError.
		/// </summary>
		private int _LastError;

		/// <summary>
		/// None until a corner is detected; ResetWallFinding and ResetOnFollowingWall set it back
		/// to None.
		/// </summary>
		private ECornerType _CornerType;

		/// <summary>
		/// Trial that continues the previous line after a corner was found; while set, it replaces
		/// LastValidPoint as the step origin and LastValidPoint takes the second-last role.
		/// </summary>
		private CIterationPoint _TemporaryAcceptedIteration;

		/// <summary>
		/// Coverage angle seen at the previous check; a smaller new angle means the scan has passed
		/// the start again.
		/// </summary>
		private Double _AngleCompleted;
        #endregion Private Fields

        #region Properties

        /// <summary>Gets the logger.</summary>
        /// <value>The logger.</value>
        public ILog Logger { get { return _Logger; } }


		public int PointCounter
		{
			get { return _PointCounter; }
			set { _PointCounter = value; }
		}
		/// <summary>Gets the sensor interface.</summary>
		/// <value>The sensor interface.</value>
		public CSensorInterface Sensor { get { return _Sensor; } }

		public CPlane Plane
		{
			get { return _Plane; }
			set { _Plane = value; }
		}

		public CPoint StartPoint
		{
			get { return _StartPoint; }
			set { _StartPoint = value; }
		}

		public double SampleDistance
		{
			get { return _SampleDistance; }
			set { _SampleDistance = value; }
		}

		public double TargetedDistance
		{
			get { return _TargetedDistance; }
			set { _TargetedDistance = value; }
		}

		public CMeasurementFile MeasurementFile
		{
			get { return _MeasurementFile; }
			set { _MeasurementFile = value; }
		}

		public CScanBuilder ScanBuilder
		{
			get { return _ScanBuilder; }
			set { _ScanBuilder = value; }
		}

		public CSensorDirection Target
		{
			get { return _Target; }
			set { _Target = value; }
		}

		/// <summary>
		/// Read-only; the list is created in InitInstance and stays null before that.
		/// </summary>
		public List<CIterationPoint> IterationPoints
		{
			get { return _IterationPoints; }
		}

		public CPoint LastValidPoint
		{
			get { return _LastValidPoint; }
			set { _LastValidPoint = value; }
		}

		public CPoint SecondLastValidPoint
		{
			get { return _SecondLastValidPoint; }
			set { _SecondLastValidPoint = value; }
		}

		public CPlane SupposedWall
		{
			get { return _SupposedWall; }
			set { _SupposedWall = value; }
		}

		public bool StopScan
		{
			get { return _StopScan; }
			set { _StopScan = value; }
		}

		public int PointsToSkip
		{
			get { return _PointsToSkip; }
			set { _PointsToSkip = value; }
		}

		public bool SkipPoint
		{
			get { return _SkipPoint; }
			set { _SkipPoint = value; }
		}

		public int LastError
		{
			get { return _LastError; }
			set { _LastError = value; }
		}

		public ECornerType CornerType
		{
			get { return _CornerType; }
			set { _CornerType = value; }
		}

		public CIterationPoint TemporaryAcceptedIteration
		{
			get { return _TemporaryAcceptedIteration; }
			set { _TemporaryAcceptedIteration = value; }
		}
		public Double AngleCompleted
		{
			get { return _AngleCompleted; }
			set { _AngleCompleted = value; }
		}
		public CModelPoint SensorOnPlane
		{
			get { return _SensorOnPlane; }
			set { _SensorOnPlane = value; }
		}
		#endregion Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="CScanEngineImplementation" /> class.
		/// </summary>
		/// <param name="intf">Associated ScanEngine interface.</param>
		/// <param name="p_Sensor">Sensor interface.</param>
		public CScanEngineImplementation(Subsystem intf, CSensorInterface p_Sensor)
			: base(intf)
		{
			_Sensor = p_Sensor;
		}
		#endregion //Constructor

		#region Methods

		/// <summary>
		/// Exits the instance of the ScanEngine class
		/// </summary>
		public override void ExitInstance()
		{
			base.ExitInstance();
		}

		/// <summary>
		/// Inits the instance of the ScanEngine class.
		/// </summary>
		public override void InitInstance()
		{
			// The engine and the trial list are set before base.InitInstance is called.
			_StateMachineEngine = new CScanEngineStateMachineEngine(this);

			_IterationPoints = new List<CIterationPoint>();

			base.InitInstance();

		}

		/// <summary>
		/// Unlike ResetWallFinding, this keeps SecondLastValidPoint and always zeroes PointsToSkip,
		/// so the step falls back to one SampleDistance (for example 0.5 with SampleDistance 0.5).
		/// </summary>
		internal void ResetOnFollowingWall()
		{
			_PointsToSkip = 0;
			_TargetedDistance = (_PointsToSkip + 1) * _SampleDistance;

			_IterationPoints.Clear();
			_TemporaryAcceptedIteration = null;
			_CornerType = ECornerType.None;
		}
		/// <summary>
		/// With false, earlier skips still enlarge the step: PointsToSkip 2 and SampleDistance 0.5
		/// give 1.5. Clearing SecondLastValidPoint stops corner detection until new points exist.
		/// </summary>
		internal void ResetWallFinding(bool p_ResetPointsToSkip)
		{
			if (p_ResetPointsToSkip) {_PointsToSkip = 0;}

			_TargetedDistance = (_PointsToSkip + 1) * _SampleDistance;

			_IterationPoints.Clear();
			_SecondLastValidPoint = null;
			_TemporaryAcceptedIteration = null;
			_CornerType = ECornerType.None;
		}

		/// <summary>
		/// Returns the trial with the smallest absolute DistanceFromPlane, or null when there are
		/// none; on a tie the earlier trial wins, so distances 0.03, -0.01, 0.01 select the second.
		/// </summary>
		internal CIterationPoint GetBestIteration()
		{
			if (_IterationPoints.Count == 0)
			{
				return null;
			}

			CIterationPoint myIterationPoint = _IterationPoints[0];

			for (int ii = 1; ii < _IterationPoints.Count; ii++)
			{
				if (Math.Abs(_IterationPoints[ii].DistanceFromPlane) < Math.Abs(myIterationPoint.DistanceFromPlane))
				{
					myIterationPoint = _IterationPoints[ii];
				}
			}

			return myIterationPoint;
		}

		/// <summary>
		/// Crosses each segment with the plane normal to get in-plane perpendiculars; if IsCorner
		/// reports a bend, an angle below pi between them gives Outer or Inner, otherwise
		/// OuterShadow or InnerShadow. The angle from the first perpendicular to the sensor
		/// projection decides the variant, with up to pi meaning the Outer variants.
		/// </summary>
		internal ECornerType GetCornerType(CModelPoint p_SecondLast, CModelPoint p_Last, CModelPoint p_New)
		{
			if (p_SecondLast == null) { return ECornerType.None; }

			CVector myVector1 = CVector.CrossProduct(new CVector(p_SecondLast, p_Last), _Plane.Normal);
			CVector myVector2 = CVector.CrossProduct(new CVector(p_Last, p_New), _Plane.Normal);

			if (myVector1.IsCorner(myVector2))
			{
				double myVectorVectorAngle = _Plane.GetVectorAngle(myVector1, myVector2);
				CVector myVector3 = new CVector(p_Last, _SensorOnPlane);
				double mySensorVectorAngle = _Plane.GetVectorAngle(myVector1, myVector3);

				if (myVectorVectorAngle < Math.PI)
				{
					if (mySensorVectorAngle <= Math.PI) return ECornerType.Outer;
					return ECornerType.Inner;
				}
				else
				{
					if (mySensorVectorAngle <= Math.PI) return ECornerType.OuterShadow;
					return ECornerType.InnerShadow;
				}
			}
			else
			{
				return ECornerType.None;
			}
		}

		internal void SetTarget(CModelPoint p_SupposedTargetPoint)
		{
			// Converts the model point into horizontal and vertical angles seen from the current
			// sensor location.
			CSensorPoint mySensorPoint = new CSensorPoint(p_SupposedTargetPoint, _MeasurementFile.CurrentSensorLocation);

			// The same angles fill both angle pairs of the direction.
			_Target = new CSensorDirection(mySensorPoint.Hz, mySensorPoint.V, mySensorPoint.Hz, mySensorPoint.V, 5);
		}
		#endregion Methods

	}
}
