using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Representing a scan point during the iteration process.
	/// </summary>
	public class CIterationPoint
	{
		private CSensorPoint _SensorPoint;
		private CModelPoint _ModelPoint;
		private CSensorLocation _SensorLocation;
		private double _DistanceFromPlane;
		private double _DistanceFromLastPoint;
		private ECornerType _Corner;
		private bool _IsValidDirection;

		/// <summary>
		/// Gets or sets the model point.
		/// </summary>
		/// <value>The model point.</value>
		public CModelPoint ModelPoint 
		{ 
			get { return _ModelPoint; }
			set { _ModelPoint = value; }
		}

		/// <summary>
		/// Gets or sets the sensor point.
		/// </summary>
		/// <value>The sensor point.</value>
		public CSensorPoint SensorPoint 
		{ 
			get { return _SensorPoint; }
			set { _SensorPoint = value; }
		}

		/// <summary>
		/// Gets the distance from the plane
		/// </summary>
		public double DistanceFromPlane 
		{ 
			get { return _DistanceFromPlane; }
			set { _DistanceFromPlane = value; }
		}

		/// <summary>
		/// Gets or sets the distance from last point.
		/// </summary>
		/// <value>The distance from last point.</value>
		public double DistanceFromLastPoint 
		{ 
			get { return _DistanceFromLastPoint; }
			set { _DistanceFromLastPoint = value; }
		}

		/// <summary>
		/// Gets or sets the corner.
		/// </summary>
		/// <value>The corner.</value>
		public ECornerType Corner 
		{
			get { return _Corner; }
			set { _Corner = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is valid direction.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is valid direction; otherwise, <c>false</c>.
		/// </value>
		public bool IsValidDirection
		{
			get { return _IsValidDirection; }
			set { _IsValidDirection = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CIterationPoint"/> class.
		/// </summary>
		/// <param name="p_SensorPoint">The last sensor point.</param>
		/// <param name="p_CurrentSensorLocation">The old sensor location.</param>
		public CIterationPoint(CSensorPoint p_SensorPoint, CSensorLocation p_CurrentSensorLocation)
		{
			_SensorPoint = p_SensorPoint;
			_SensorLocation = p_CurrentSensorLocation;
			_ModelPoint = new CModelPoint(p_SensorPoint, _SensorLocation);
		}

		/// <summary>
		/// Converts an CIterationPoint to a CPoint, marked with the measurement kind automatic.
		/// </summary>
		/// <returns></returns>
		public CPoint ToGeoPoint()
		{
			var geoPoint = new CPoint(_SensorPoint, _ModelPoint, _SensorLocation);
			geoPoint.MeasurementKind = EMeasurementKind.Automatic;
			return geoPoint;
		}
	}
}
