using System;
using System.Collections.Generic;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Targeting.RoomScanEngine
{
	internal class CRoomScanEngineImplementation : SubsystemImplementation
	{
		private static readonly ILog _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.RoomScanEngine));

		/// Target of the current scan.
		/// 
		private CSensorDirection _Target;

		/// Interface to the subsystem which contains user settings.
		/// 
		private readonly CSensorInterface _Sensor;
	
		/// Interface to the subsystem which searches surface targets.
		/// 
		private CPointFinderInterface _PointFinder;

		/// Projection point of sensor center onto scan plane.
		/// 
		private CModelPoint _SensorOnPlane;

		/// List to store the points of one iteration step.
		/// 
		private List<CIterationPoint> _IterationPoints;

		/// Last point stored at measurement file.
		/// 
		private CPoint _LastValidPoint;

		/// Private storage for SecondLastValidPoint (used in tangent alignment).
		/// 
		private CPoint _SecondLastValidPoint;

		/// Storage for CMeasurementFile object.
		/// 
		private CMeasurementFile _MeasurementFile;

		/// Storage for CScanBuilder object.
		/// 
		private CScanBuilder _ScanBuilder;

		/// Storage for CSensorLocation object.
		/// 
		private CSensorLocation _CurrentSensorLocation;

		/// Provide functionality to disable measurements.
		/// 
		private CMeasurementFile.IsNotActivable _IsNotActivable;

		/// Plane whose normal vector is scanning direction.
		/// 
		private CPlane _Plane;

		/// Starting point of scan.
		/// 
		private CPoint _StartPoint;

		/// End point of scan. May be null.
		/// 
		private CPoint _EndPoint;

		/// Distance between scan points. Setting the value 
		/// implies that the DesiredDistance_debug is printed
		/// 
		private double _DesiredDistance;

		/// Current distance between the device and the point, measured by EDM.
		/// 
		private double _TargetedDistance;

		/// Wall plane. This is a plane whose normal is perpendicular to the scan plane.
		///
		private CPlane _SupposedWall;

		/// Simple point counter. Use for naming.
		/// 
		private int _PointCounter;

		/// Point counter, refers to certain iteration series.
		/// 
		private int _TrackingPlanePointsToSkip;

		/// Number of points to skip.
		/// 
		private int _SkipCount;

		/// Private value for HasErrorSinceLastValidPoint.
		/// 
		private bool _HasErrorSinceLastValidPoint;

		/// Private value for RemoveLastPoint.
		/// 
		private bool _RemoveLastPoint;

		/// Storage for CornerType.
		/// 
		private ECornerType _CornerType;

		/// Iteration Point after the last iteration of aquiring a point.
		/// 
		private CIterationPoint _TemporaryAcceptedIteration;

		/// Storage for AngleCompleted. Setting the value 
		/// implies that the AngleCompleted_debug is printed
		/// Describes the angle between last scan point and
		/// start scan point. 
		private double _AngleCompleted;

		/// Normal for the plane to track.
		/// 
		private CPlane _TrackedPlane;

		/// maximum iteration number, AUTOSCANMAXITERATIONS 
		private int _MaxIterations;

		/// Determines whether surface scan is current
		/// 
		private bool _SurfaceSpeedScan;

		/// Object that creates a ScanResult from the surface scan. May be null.
		/// 
		private CProjectionSetOutBuilder _SurfaceScanBuilder;

		/// All the projected targets from WP3.
		/// 
		private CPoint2D[] _SurfaceTargets;

		/// The current projected target of surface scan
		/// 
		private CPoint2D _SurfaceTarget;

		/// Index in the point list of _SurfaceTargets
		/// 
		private int _SurfacePointIndex;

		// -------------------------------
		// Properties
		// -------------------------------

		/// Logger
		/// 
		public ILog Logger
		{
			get
			{
				return _Logger;
			}
		}

		public int PointCounter
		{
			get { return _PointCounter; }
			set { _PointCounter = value; }
		}

		public CSensorInterface Sensor
		{
			get { return _Sensor; }
		}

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

		public CPoint EndPoint
		{
			get { return _EndPoint; }
			set { _EndPoint = value; }
		}

		public double DesiredDistance
		{
			get
			{
				return _DesiredDistance;
			}
			set
			{
				_DesiredDistance = value;
				_Logger.Debug(string.Format("DesiredDistance={0}", _DesiredDistance.ToString("F3")));
			}
		}

		public double MaxDeviation
		{
			get
			{
				return Math.Max(CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation * DesiredDistance,
					CConfiguration.Instance.SystemSettings.AutoscanMinTolerance);
			}
		}

		public double TargetedDistance
		{
			get
			{
				return _TargetedDistance;
			}
			set
			{
				_TargetedDistance = value;
				_Logger.Debug(string.Format("TargetedDistance={0}", _TargetedDistance.ToString("F3")));
			}
		}

		public CMeasurementFile MeasurementFile
		{
			get { return _MeasurementFile; }
			set { _MeasurementFile = value; }
		}

		public CPointFinderInterface PointFinder
		{
			get { return _PointFinder; }
			set { _PointFinder = value; }
		}

		public CScanBuilder ScanBuilder
		{
			get { return _ScanBuilder; }
			set { _ScanBuilder = value; }
		}

		public CProjectionSetOutBuilder SurfaceScanBuilder
		{
			get { return _SurfaceScanBuilder; }
			set { _SurfaceScanBuilder = value; }
		}

		public CSensorLocation CurrentSensorLocation
		{
			get { return _CurrentSensorLocation; }
			set { _CurrentSensorLocation = value; }
		}

		public CMeasurementFile.IsNotActivable IsNotActivable
		{
			get { return _IsNotActivable; }
			set { _IsNotActivable = value; }
		}

		public CSensorDirection Target
		{
			get { return _Target; }
		}

		public CPoint2D[] SurfaceTargets
		{
			get { return _SurfaceTargets; }
			set { _SurfaceTargets = value; }
		}

		public CPoint2D SurfaceTarget
		{
			get { return _SurfaceTarget; }
		}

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

		public int TrackingPlanePointsToSkip
		{
			get { return _TrackingPlanePointsToSkip; }
			set { _TrackingPlanePointsToSkip = value; }
		}

		public int SkipCount
		{
			get { return _SkipCount; }
			set { _SkipCount = value; }
		}

		public bool RemoveLastPoint
		{
			get { return _RemoveLastPoint; }
			set { _RemoveLastPoint = value; }
		}

		public ECornerType CornerType
		{
			get
			{
				return _CornerType;
			}
			set
			{
				_CornerType = value;
				_Logger.Debug(string.Format("CornerType={0}", _CornerType.ToString()));
			}
		}

		public CIterationPoint TemporaryAcceptedIteration
		{
			get { return _TemporaryAcceptedIteration; }
			set { _TemporaryAcceptedIteration = value; }
		}

		public double AngleCompleted
		{
			get
			{
				return _AngleCompleted;
			}
			set
			{
				_AngleCompleted = value;
				_Logger.Debug(string.Format("AngleCompleted={0}", _AngleCompleted.ToString("F3")));
			}
		}

		public CModelPoint SensorOnPlane
		{
			get { return _SensorOnPlane; }
			set { _SensorOnPlane = value; }
		}

		public CPlane TrackedPlane
		{
			get { return _TrackedPlane; }
		}

		public int MaxIterations
		{
			get { return _MaxIterations; }
			set { _MaxIterations = value; }
		}

		public bool SurfaceSpeedScan
		{
			get { return _SurfaceSpeedScan; }
			set { _SurfaceSpeedScan = value; }
		}

		public bool HasErrorSinceLastValidPoint
		{
			get { return _HasErrorSinceLastValidPoint; }
			set { _HasErrorSinceLastValidPoint = value; }
		}

		public bool FindingPlane
		{
			get 
			{
				// Find the plane is FindingFirstPlane or CornerScan.FindingCornerPlane.
				return (_SkipCount > 0 || (_CornerType == ECornerType.Outer) || (_CornerType == ECornerType.Inner)); 
			}
		}

		public int SurfacePointIndex
		{
			get { return _SurfacePointIndex; }
			set { _SurfacePointIndex = value; }
		}

		// -------------------------------
		// Constructors
		// -------------------------------

		public CRoomScanEngineImplementation(Subsystem p_Interface, CSensorInterface p_Sensor)
			: base(p_Interface)
		{
			_Sensor = p_Sensor;
		}

		// -------------------------------
		// Methods
		// -------------------------------

		public override void InitInstance()
		{
			_StateMachineEngine = new CRoomScanEngineStateMachineEngine(this);

			_IterationPoints = new List<CIterationPoint>();

			// store the max iterations value
			_MaxIterations = CConfiguration.Instance.SystemSettings.AutoscanMaxIterations;

			base.InitInstance();
		}

		// -------------------------------
		// Private Methods
		// -------------------------------

		/// Get the IterationPoint with the smallest distance from plane.
		/// 
		internal CIterationPoint GetClosestToScanPlane()
		{
			CIterationPoint min = null;

			if (_IterationPoints.Count > 0)
			{
				min = _IterationPoints[0];
				for (int i = 1; i < _IterationPoints.Count; i++)
				{
					if (Math.Abs(_IterationPoints[i].DistanceFromPlane) < Math.Abs(min.DistanceFromPlane))
					{
						min = _IterationPoints[i];
					}
				}
			}

			return min;
		}

		/// Get the IterationPoint whose distance from the last valid point is closest to the desired distance.
		/// 
		internal CIterationPoint GetClosestToSampleDistance()
		{
			CIterationPoint min = null;

			if (_IterationPoints.Count > 0)
			{
				min = _IterationPoints[0];
				for (int i = 1; i < _IterationPoints.Count; i++)
				{
					if (Math.Abs(_IterationPoints[i].DistanceFromLastPoint - _DesiredDistance) < Math.Abs(min.DistanceFromLastPoint - _DesiredDistance))
					{
						min = _IterationPoints[i];
					}
				}
			}

			return min;
		}

		/// Get the nearest corner. Use at corner scanning only.
		/// 
		internal ECornerType GetCornerFromIterations()
		{
			ECornerType result = ECornerType.None;

			if (_IterationPoints.Count > 0)
			{
				CIterationPoint iteration_point = _IterationPoints[0];

				for (int i = 1; i < _IterationPoints.Count; i++)
				{
					if (Math.Abs(_IterationPoints[i].DistanceFromPlane) < Math.Abs(iteration_point.DistanceFromPlane))
					{
						if (_IterationPoints[i].Corner != ECornerType.None) 
						{ 
							iteration_point = _IterationPoints[i]; 
						}
					}
				}

				result = iteration_point.Corner;
			}

			return result;
		}

		/// Determine the corner base on a normal vector and the supposed wall
		/// 
		internal ECornerType GetCornerType (CVector p_NewWallNormal, CModelPoint p_Last) 
		{
			ECornerType result = ECornerType.None;

			if (TrackedPlane != null) 
			{					
				result = TrackedPlane.Normal.GetCornerType (p_Last, p_NewWallNormal, _Plane, _SensorOnPlane);
				_Logger.Debug(string.Format("GetCornerType={0} TrackedPlane.Normal={1} NewWallNormal={2}", result.ToString(), TrackedPlane.Normal, p_NewWallNormal));
			}
			else
			{
				_Logger.Debug("GetCornerType=none, _TrackedPlane=null !");
			}

			return result;
		}

		/// Set the target to given direction values.
		/// 
		internal void SetTarget(CModelPoint p_BasePoint, CVector p_Displacement)
		{
			SetTarget(new CModelPoint(p_BasePoint, p_Displacement));
		}

		/// Set the target the nearest face hz/v.
		/// 
		internal void SetTarget(CModelPoint p_SupposedTargetPoint)
		{
			CSensorPoint sensor_point = new CSensorPoint(p_SupposedTargetPoint, _MeasurementFile.CurrentSensorLocation);
			_Target = _Sensor.SensorData.SensorDirection.GetInNearestFace(
				new CSensorDirection(sensor_point.Hz, sensor_point.V, sensor_point.Hz, sensor_point.V, 5));
		}

		/// Set the target in scan-plane-element
		/// 
		internal void SetSurfaceTarget(CPoint2D p_Target)
		{
			_SurfaceTarget = p_Target;
		}

		/// Get the next surface target to search
		/// 
		internal void GetPointFinderParameter(out CProjection p_SupposedSurface, out CModelPoint p_SupposedTarget)
		{
			p_SupposedSurface = GetSupposedSurface();

			CModelPoint surface_point = _SurfaceScanBuilder.Alignement.ProjectionSurface.Projection.GetPoint3D(_SurfaceTarget);
			p_SupposedTarget = p_SupposedSurface.Plane.GetPointProjection(surface_point);
		}

		/// Get updated surface: use tracked plane if not @SurfaceSpeedScan
		///
		private CProjection GetSupposedSurface()
		{
			CProjectionSurface surface = _SurfaceScanBuilder.Alignement.ProjectionSurface;
			if (_SurfaceSpeedScan || (_LastValidPoint == null))
			{
				// the initial surface or speed scan
				return surface.Projection;
			}
			else
			{
				// tracked surface
				CPlane old_plane = surface.Projection.Plane;
				CModelPoint new_center = _LastValidPoint.ModelPoint; 
				CPlane new_plane = new CPlane(new_center, old_plane.Normal);
				return new CProjection(new_plane, surface.SensorLocation);
			}
		}
				
		/// Signal the command context the completion
		/// 
		internal void SignalPointSkipped()
		{
			CCommandSkipPoint context = (CCommandSkipPoint)GetCurrentCommandContext();
			context.GetClientSyncObj().SignalCompletion();
		}

		/// Make sure the supposed orientation of the plane is as expected
		/// 
		internal void CheckDisplacementDirection(CModelPoint p_BasePoint, CVector p_Displacement)
		{
			CVector projection = new CVector(p_BasePoint, _SensorOnPlane);
			CVector dot = CVector.CrossProduct(p_Displacement, projection);
			double dot_prod = CVector.ScalarProduct(dot, _Plane.Normal);

			if (dot_prod < 0.0)
			{
				throw new CExceptionTargetingRoomScan(ID.IdeWrongDirection);
			}
		}

		internal void CloseScanPolygon()
		{
			CTemporaryLine temporary_line = _ScanBuilder.GetClosingLine();
			if (temporary_line != null)
			{
				CLine line = new CLine(temporary_line);
				((CMeasurement)line).MeasurementKind = EMeasurementKind.Automatic;
				_MeasurementFile.AddMeasurement(line, /*p_IsActive*/false, /*p_FireEvent*/false);
				_ScanBuilder.AddMeasurement(_MeasurementFile.FindInCurrentMemento(line));
			}
		}

		private bool IsEndpointOnScanPlane()
		{
			return (_EndPoint != null) &&
				(_ScanBuilder.Plane.GetDistance(_EndPoint.ModelPoint) < MaxDeviation);
		}

		/// Return the angle of the scan points. Given as a proportion to a half course.
		/// 
		internal double CalcAngleCompleted(CModelPoint p_LastPoint)
		{
			// Describes the angle between last scan point and start scan point.
			// Projection for LastPoint needed, since it's not on scan plane.
			CVector to_start = new CVector(_SensorOnPlane, _StartPoint.ModelPoint);
			CModelPoint last_point = _Plane.GetPointProjection(p_LastPoint);
			CVector to_last = new CVector(_SensorOnPlane, last_point);
			double completed = _Plane.GetVectorAngle(to_start, to_last);
			return completed;
		}

		/// Check if a continuous scan is finished, i.e. the scanned angle
		/// reached the required end of scan
		///
		internal bool IsScanFinished(CModelPoint p_LastPoint, bool p_AddAngleAppx)
		{
			double angle_completed = CalcAngleCompleted(p_LastPoint);
			double angle_to_scan = 2 * Math.PI; // no EndPoint available, full scan
			CVector to_start = new CVector(_SensorOnPlane, _StartPoint.ModelPoint);
			if (_EndPoint != null) 
			{
				CVector to_end = new CVector(_SensorOnPlane, _Plane.GetPointProjection(_EndPoint.ModelPoint));
				angle_to_scan = _Plane.GetVectorAngle(to_start, to_end);
			}

			_Logger.Debug(string.Format("angles:  toscan={0}rad  completed={1}rad ({2}%)", angle_to_scan.ToString("F3"), angle_completed.ToString("F3"), (angle_completed * 100 / (2 * Math.PI)).ToString("F1")));

			// add angle approximation according the distance
			double alpha = 0;
			if (p_AddAngleAppx)
			{
				alpha = Math.Abs(Math.Atan2(_DesiredDistance, to_start.Length));
				alpha *= 1.1; // multiply by safety factor
				_Logger.Debug(string.Format("alpha={0}", alpha.ToString("F3")));
			}

			bool result = (angle_completed + alpha) >= angle_to_scan;
			return result;
		}

		/// Get absolute angle between surface normal and laser beam
		/// 
		internal double CalcAngleLaserWall(CModelPoint p_Point)
		{
			CVector projection = new CVector(p_Point, _SensorOnPlane);
			double angle = Math.PI / 2 - projection.GetAngle(_TrackedPlane.Normal);
			return Math.Abs(angle);
		}

		/// Calculate and store the targeting iteration parameters.
		/// Further preparation before next iteration.
		///
		internal void PrepareContext(double p_Distance, bool p_FollowTrackedPlane, int p_SkipCount)
		{
			SkipCount = p_SkipCount;
			TargetedDistance = p_Distance;
			CVector normal = GetNormalToFollow(p_FollowTrackedPlane);
			SetTarget(CalculateTarget(p_Distance, normal));
			ClearContext();
		}

		internal void PrepareForSkip()
		{
			_SkipCount++;
			_IterationPoints.Clear();
			_CornerType = ECornerType.None;
		}

		/// Get the vector which is normal to the _LastPoint.
		/// 
		/// Suppose this situation:
		/// |             o LastPoint
		/// |        o
		/// |  o
		/// |-------------------
		/// Supposed Normal is: |.
		/// Using  cross product twice to achieve: ``.
		internal CVector GetNormalToFollow(bool p_FollowTrackedPlane)
		{
			CVector normal = p_FollowTrackedPlane ? _TrackedPlane.Normal : GetSupposedNormal();
			return normal;
		}

		/// Get the normal vector of supposed plane.
		/// 
		/// Suppose this situation:
		/// |             o LastPoint
		/// |        o
		/// |  o
		/// |-------------------
		/// Supposed Normal is: |.
		/// Using  cross product twice to achieve: ``.
		internal CVector GetSupposedNormal()
		{
			CVector surface_normal = _Plane.Normal;
			CVector normal = new CVector(_LastValidPoint.ModelPoint, _SensorOnPlane);
			CVector cross = CVector.CrossProduct(surface_normal, CVector.CrossProduct(normal, surface_normal));

			return cross;
		}

		/// Corner is in 1 plane
		/// 
		internal CModelPoint FindScanPlane()
		{
			int last_iter_point = _IterationPoints.Count;
			CIterationPoint closest_point = _IterationPoints[last_iter_point - 1];
			CModelPoint new_scan_point = closest_point.ModelPoint;
			CModelPoint projection = null;

			if (last_iter_point > 1 &&
				Math.Abs(closest_point.DistanceFromPlane - _IterationPoints[last_iter_point - 2].DistanceFromPlane)
					/ new_scan_point.GetSlopeDist(_IterationPoints[last_iter_point - 2].ModelPoint) < 0.05)
			{
				// Corner Point on both scans are (nearly) equivalent
				_Logger.Debug(string.Format("identical deviation from plane={0} iteration={1}", closest_point.DistanceFromPlane, last_iter_point));
				CVector last_projection = new CVector(_CurrentSensorLocation.Location, new_scan_point);
				CModelPoint new_scan_pos = _Plane.GetPointProjection(new_scan_point);
				double dist = new CVector(_SensorOnPlane, new_scan_pos).Length;
				double half_dist = -0.5 * dist;
				CVector corner_normal = CVector.CrossProduct(_Plane.Normal, last_projection);
				corner_normal = CVector.CrossProduct(_Plane.Normal, corner_normal);
				corner_normal = half_dist / corner_normal.Length * corner_normal;
				CheckDisplacementDirection(_LastValidPoint.ModelPoint, corner_normal);
				projection = new CModelPoint(new_scan_point, corner_normal);
			}
			else if (last_iter_point > 2 && new_scan_point.IsColinear(_IterationPoints[last_iter_point - 2].ModelPoint, _IterationPoints[last_iter_point - 3].ModelPoint))
			{
				// exception: previous points colinear; use normal between last and second-last point
				// to calculate the final point for the rest of iterations before plane change
				CVector secondtolast = new CVector(_IterationPoints[last_iter_point - 3].ModelPoint, new_scan_point);
				projection = _Plane.Intersection(new_scan_point, secondtolast, false);
			}
			else if (last_iter_point == 3)
			{
				// calculate the projection using the closest scan point (original approach)
				CIterationPoint best = GetClosestToSampleDistance();
				_Logger.Debug(string.Format("closest point: point distance={0} plane deviation={1} iteration={2}", best.DistanceFromLastPoint, best.DistanceFromPlane, last_iter_point));
				if (best.DistanceFromLastPoint > 0.5 * DesiredDistance)
					projection = _Plane.GetPointProjection(best.ModelPoint);
			}

			return projection ?? _Plane.GetPointProjection(new_scan_point);
		}

		/// Calculate the supposed target.
		/// 
		internal CModelPoint CalculateTarget(double p_Distance, CVector p_Normal)
		{
			_Logger.Debug("CalculateTarget");
			_Logger.Debug("  Normal=" + p_Normal);
			CModelPoint target = _LastValidPoint.ModelPoint;
			int skipped_points = _SkipCount + 1;
			CVector normal = p_Normal;
			while (skipped_points > 0)
			{
				CVector cross = CVector.CrossProduct(normal, _Plane.Normal);
				cross *= (1.0 / cross.Length * _DesiredDistance);
				CheckDisplacementDirection(target, cross);
				target = new CModelPoint(target, cross);
				skipped_points--;
				if (skipped_points > 0)
				{
					CVector projection = new CVector(target, _SensorOnPlane);
					normal = CVector.CrossProduct(_Plane.Normal,
						CVector.CrossProduct(projection, _Plane.Normal));
				}
			}

			return target;
		}

		/// Add a pair or point and line to file.
		/// 
		/// Returns the store point.
		/// 
		internal CPoint StoreMeasurement(CIterationPoint p_IterationPoint)
		{
			CPoint point;
			CLine line;

			List<CMeasurement> measurement_list = new List<CMeasurement>();

			if (IsScanFinished(p_IterationPoint.ModelPoint, /*p_AddAngleAppx*/false) 
				&& IsEndpointOnScanPlane())
			{
				// last line and point
				point = _EndPoint;
				CLine temp_line = new CLine(_LastValidPoint, point);
				((CMeasurement)temp_line).MeasurementKind = EMeasurementKind.Automatic;
				line = temp_line;
			}
			else 
			{
				point = p_IterationPoint.ToGeoPoint();
				CLine temp_line = new CLine(_LastValidPoint, point);
				((CMeasurement)temp_line).MeasurementKind = EMeasurementKind.Automatic;
				line = temp_line;
				measurement_list.Add(point);
			}
		
			measurement_list.Add(line);

			// store successfull point to scan builder
			_ScanBuilder.AddMeasurement(point, line);
			_MeasurementFile.AddMeasurements(measurement_list, /*p_IsActive*/false, /*p_FireEvent*/true);
			if (_IsNotActivable != null)
			{
				_MeasurementFile.ActivateLast(_IsNotActivable);
			}

			// commit the work
			_MeasurementFile.NotifyModelChanged();

			_Logger.Debug("PointId=" + point.GetShortId());

			return point;
		}

		/// Add an error to measurement file
		/// 
		internal void StoreError(CMeasurementError p_Error)
		{
			_MeasurementFile.AddMeasurement(p_Error, /*p_IsActive*/false, /*p_FireEvent*/false);
			_ScanBuilder.AddMeasurement(p_Error);
		}

		/// Store the successful measurement in the projection target
		/// 
		internal void StoreSurfaceMeasurement(CIterationPoint p_IterationPoint)
		{
			CPoint point = p_IterationPoint.ToGeoPoint();
			((CMeasurement)point).MeasurementKind = EMeasurementKind.Automatic;

			_MeasurementFile.AddMeasurement(point, /*p_IsActive*/false, /*p_FireEvent*/true);

			_LastValidPoint = (CPoint) _MeasurementFile.FindInCurrentMemento (point);
			
			// store successfull point to scan builder
			_SurfaceScanBuilder.AddSuccessfulTarget(_SurfaceTarget, _LastValidPoint);
			
			if (_IsNotActivable != null)
			{
				_MeasurementFile.ActivateLast(_IsNotActivable);
			}

			// commit the work
			_MeasurementFile.NotifyModelChanged();
		}

		/// Mark a projected target failed
		/// 
		internal void StoreSurfaceMeasurementError()
		{
			_SurfaceScanBuilder.AddFailedTarget(_SurfaceTarget);

			// commit the work
			_MeasurementFile.NotifyModelChanged();

			// for speed-scan
			_LastValidPoint = null;
		}

		/// Add a IterationPoint to the list.
		/// 
		internal void AddIterationPoint(CSensorPoint p_SensorPoint)
		{
			CIterationPoint iteration_point = new CIterationPoint(p_SensorPoint, _CurrentSensorLocation);

			if (_Plane != null)
			{
				CModelPoint last_scan_point_proj = _Plane.GetPointProjection(_LastValidPoint.ModelPoint);
				CModelPoint new_scan_point_proj = _Plane.GetPointProjection(iteration_point.ModelPoint);
				CVector normal_to_last = new CVector(_LastValidPoint.ModelPoint, iteration_point.ModelPoint);
				CVector cross_prod = CVector.CrossProduct(_Plane.Normal, normal_to_last);
				iteration_point.Corner = GetCornerType(cross_prod, _LastValidPoint.ModelPoint);
				iteration_point.DistanceFromLastPoint = last_scan_point_proj.GetSlopeDist(new_scan_point_proj);
				CVector projection = new CVector(last_scan_point_proj, _SensorOnPlane);
				CVector dot = CVector.CrossProduct(normal_to_last, projection);
				double dot_prod = CVector.ScalarProduct(dot, _Plane.Normal);
				iteration_point.IsValidDirection = dot_prod > 0.0;
			}

			_IterationPoints.Add(iteration_point);
		}

		/// Forgets the ETracked plane.
		/// 
		internal void ClearTrackedPlane()
		{
			if (_TrackedPlane != null)
			{
				_Logger.Debug("Forgetting TrackedPlane");
			}

			_TrackedPlane = null;
		}

		/// Set the ETracked plane.
		///
		/// The normal to the plane is calculated, so that the plane passes p_BasePoint
		/// and the last point. The plane is a so-called wall plane, whose normal is 
		/// perpendicular to the current scan plane.
		/// 
		internal void SetTrackedPlane(CModelPoint p_BasePoint)
		{
			int iter_number = _IterationPoints.Count;

			// no tracked plane for a corner point neccessary
			if (iter_number >= 1 && CornerType == ECornerType.None)
			{
				CVector surface_normal = _Plane.Normal;
				CVector normal = new CVector(p_BasePoint, _IterationPoints[iter_number - 1].ModelPoint);

				CVector cross = CVector.CrossProduct(surface_normal, normal);

				_Logger.Debug("  Set TrackedPlane:");
				_Logger.Debug("    BasePoint=" + p_BasePoint);
				_Logger.Debug("    Normal=" + cross);

				_TrackedPlane = new CPlane(p_BasePoint, cross);
			}
		}

		/// Remove all but first point
		/// 
		internal void ClearAllIterationsButFirst()
		{
			while (_IterationPoints.Count > 1)
			{
				_IterationPoints.Remove(_IterationPoints[_IterationPoints.Count - 1]);
			}
		}

		/// Create a CMeasurementError object considering only parameters of this class: last error and time stamp.
		/// 
		internal CMeasurementError CreateMeasurementError(CResponse p_Response, int p_LastError)
		{
			CMeasurementError measurement_error;
			if (!p_Response.IsError)
			{
				CSnapImage snap_image = (CSnapImage) p_Response.Result;
				byte[] camera_image = snap_image.Data;

				using (System.Drawing.Bitmap dummy_image =
					CConfiguration.Instance.Platform.JpgDecode(camera_image, camera_image.Length))
				{
					CSensorDirection sensor_directions = new CSensorDirection
						(
							Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle,
							Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle,
							Sensor.SensorData.AxisData(EPositionAxis.Horizontal).NiAngle,
							Sensor.SensorData.AxisData(EPositionAxis.Vertical).NiAngle,
							Sensor.SensorData.LevelMode == ELevelMode.Enabled ? 5 : 0
						);

					measurement_error = new CMeasurementError(900u, (uint)p_LastError, dummy_image, sensor_directions);
				}
			}
			else
			{
				measurement_error = new CMeasurementError(900u, (uint)p_LastError);
			}

			return measurement_error;
		}

		/// Clear Context Remove all saved Data from this Guided Measurement
		private void ClearContext()
		{
			IterationPoints.Clear();
			TemporaryAcceptedIteration = null;
			_TrackedPlane = null;
			CornerType = ECornerType.None;
		}
	}
}
