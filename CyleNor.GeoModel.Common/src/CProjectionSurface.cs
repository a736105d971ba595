using System;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using System.Collections.Generic;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// CProjectionSurface class which used to manage the projection surface created by an user.
	/// </summary>
	public class CProjectionSurface : CMeasurement
	{
		#region Fields
		private const int _CompensatorDisabledId = 5;
		private IList<CLine> _BorderLines;
		private CProjection _Projection;
		private CModelPoint _SensorLocation;
		private ESurfaceOrientation _Orientation;
		private static int _ProjectionSurfaceCounter;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the border lines.
		/// </summary>
		public virtual IList<CLine> BorderLines
		{
			get { return _BorderLines; }
			set 
			{
				_BorderLines = value;
				_Projection = null;
			}
		}

		/// <summary>
		/// Gets or sets the projection.
		/// </summary>
		public virtual CProjection Projection
		{
			get
			{
				if (_Projection == null)
				{
					try
					{
						switch (_Orientation)
						{
							case ESurfaceOrientation.Slope:
								_Projection = COutlineHelper.GetProjection(_BorderLines, _SensorLocation, -1);
								break;
							case ESurfaceOrientation.Horizontal:
								_Projection = new CProjection(COutlineHelper.GetHorizontalPlane(_BorderLines), _SensorLocation);
								break;
							case ESurfaceOrientation.Vertical:
								_Projection = COutlineHelper.GetVerticalProjection(_BorderLines, _SensorLocation);
								break;					
                            case ESurfaceOrientation.None:
                                break;
                            default:
								_Projection = new CProjection(new CPlane(new CVector(0, 0, 1), 0));
								break;
						}
					}
					catch
					{
						_Projection = GetGroundView(0);
					}
				}
				return _Projection;
			}
		}

		private CProjection GetGroundView(double p_Height)
		{
			CPlane plane = new CPlane(new CVector(0, 0, 1), p_Height);
			return new CProjection(plane);
		}

		/// <summary>
		/// Gets or sets the location of the sensor.
		/// </summary>
		public virtual CModelPoint SensorLocation
		{
			get { return _SensorLocation; }
			set
			{
				_SensorLocation = value;
				_Projection = null;
			}
		}

		/// <summary>
		/// Gets or sets the surface orientation.
		/// </summary>
		public virtual ESurfaceOrientation Orientation
		{
			get { return _Orientation; }
			set
			{
				_Orientation = value;
				_Projection = null;
			}
		}

		/// <summary>
		/// Gets a value indicating whether is open surface.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is open surface; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsOpenSurface
		{
			get
			{
				return _BorderLines.Count == 1;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is inclination corrected.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is inclination corrected; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsInclinationCorrected
		{
			get
			{
				foreach (CLine line in _BorderLines)
				{
					if (line.StartPoint.SensorPoint.CompensatorState == _CompensatorDisabledId
						|| line.EndPoint.SensorPoint.CompensatorState == _CompensatorDisabledId)
						return false;
				}
				return true;
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CProjectionSurface"/> class.
		/// For serialization only!
		/// </summary>
		protected CProjectionSurface() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="CProjectionSurface"/> class.
		/// </summary>
		/// <param name="p_BorderLines">The border lines.</param>
		/// <param name="p_SensorLocation">The sensor location.</param>
		/// <param name="p_Orientation">The orientation.</param>
		public CProjectionSurface(IList<CLine> p_BorderLines, CModelPoint p_SensorLocation, ESurfaceOrientation p_Orientation)
			: base(DateTime.UtcNow)
		{
			_BorderLines = p_BorderLines;
			_SensorLocation = p_SensorLocation;
			_Orientation = p_Orientation;
		}
		#endregion

		/// <summary>
		/// Sets the type specific counter.
		/// </summary>
		/// <param name="p_Value">The p_ value.</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_ProjectionSurfaceCounter = p_Value;
		}

		#region IMeasurement Members

		/// <summary>
		/// Determines whether this instance is same to the specified measurement.
		/// </summary>
		/// <param name="p_Measurement">The measurement.</param>
		/// <returns>
		/// 	<c>true</c> if this instance is same the specified measurement; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CProjectionSurface measurement = p_Measurement as CProjectionSurface;
			if (measurement == null || !base.IsSame(p_Measurement) || !_SensorLocation.Equals(measurement._SensorLocation)
				|| _BorderLines.Count != measurement._BorderLines.Count) return false;

			for (int i = 0; i < _BorderLines.Count; i++)
			{
				if (!_BorderLines[i].Equals(measurement._BorderLines[i])) return false;
			}
			return true;
		}

		/// <summary>
		/// Adjusts the nested measurements.
		/// </summary>
		/// <param name="p_Measurements">The measurements.</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			IList<CLine> lines = new List<CLine>();
			foreach (CLine line in _BorderLines)
			{
				CMeasurement measure = CMeasurement.FindInList(line.Id, p_Measurements);
				lines.Add(measure as CLine);
			}
			_BorderLines = lines;
		}

		/// <summary>
		/// Gets the dimension.
		/// </summary>
		/// <param name="p_Transformation">The source transformation.</param>
		/// <returns></returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			CDimension2D projectedDimension = null;
			foreach (CLine line in _BorderLines)
			{
				projectedDimension += line.GetDimension2D(p_Transformation);
			}
			return projectedDimension;
		}

		/// <summary>
		/// Determines whether [is in projection] [the specified p_ projection].
		/// </summary>
		/// <param name="p_Projection">The projection.</param>
		/// <param name="p_Measurements">The measurements.</param>
		/// <returns>
		/// 	<c>true</c> if [is in projection] [the specified p_ projection]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			foreach (CLine line in _BorderLines)
			{
				if (!line.StartPoint.IsInProjection(p_Projection, p_Measurements)
					|| !line.EndPoint.IsInProjection(p_Projection, p_Measurements))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Gets the dimension.
		/// </summary>
		/// <returns></returns>
		public override CDimension3D GetDimension()
		{
			CDimension3D dimension = null;
			foreach (CLine line in _BorderLines)
			{
				dimension += line.GetDimension();
			}
			return dimension;
		}
		#endregion

		/// <summary>
		/// Gets the type specific identifier.
		/// </summary>
		/// <returns></returns>
		protected override string GetTypeSpecificId()
		{
			string result = "_P_";

			result += (++_ProjectionSurfaceCounter).ToString("0000");

			return result;
		}

		/// <summary>
		/// Gets the results.
		/// </summary>
		/// <param name="p_Context">The context.</param>
		/// <param name="p_Projection">The projection.</param>
		/// <returns></returns>
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
		{
			List<CResult> results = new List<CResult>()
				{
					new CResult("SLOPE", EResultValueType.eSlope, GetPlaneSlope()),
					new CResult("SLOPEORIENTATION", EResultValueType.eAngle, GetSlopeOrientation()),
					new CResult("OUTLINESLOPE", EResultValueType.eDistance, GetSlopeOutline()),
					new CResult("SLOPEAREA", EResultValueType.eArea, GetSlopeArea())
				};
			return results;
		}

		/// <summary>
		/// Gets the scan area.
		/// </summary>
		/// <returns></returns>
		public virtual double GetScanArea()
		{
			double result = double.NaN;
			switch (_Orientation)
			{
				case ESurfaceOrientation.Slope:
					result = GetSlopeArea();
					break;
				case ESurfaceOrientation.Horizontal:
					result = GetHorizontalArea();
					break;
				case ESurfaceOrientation.Vertical:
					result = GetVerticalArea();
					break;
			}
			return result;
		}
		/// <summary>
		/// Gets the scan outline.
		/// </summary>
		/// <returns></returns>
		public virtual double GetScanOutline()
		{
			double result = double.NaN;
			switch (_Orientation)
			{
				case ESurfaceOrientation.Slope:
					result = GetSlopeOutline();
					break;
				case ESurfaceOrientation.Horizontal:
					result = GetHorizontalOutline();
					break;
				case ESurfaceOrientation.Vertical:
					result = GetVerticalOutline();
					break;
			}
			return result;
		}
		/// <summary>
		/// Gets the first vertice.
		/// </summary>
		/// <returns></returns>
		public virtual CPoint GetFirstVertice()
		{
			return GetAllVertices()[0];
		}

		/// <summary>
		/// Gets the distance.
		/// </summary>
		/// <param name="p_Point">The point.</param>
		/// <returns></returns>
		public virtual double GetDistance(CModelPoint p_Point)
		{
			return Projection.GetDistance(p_Point);
		}

		/// <summary>
		/// Gets all vertices.
		/// </summary>
		/// <returns></returns>
		public virtual CPoint[] GetAllVertices()
		{
			return COutlineHelper.GetAllVertices(_BorderLines);
		}

        /// <summary>
        /// Gets all vertices 2 D.
        /// </summary>
        /// <returns></returns>
		public CPoint2D[] GetAllVertices2D()
		{
			try
			{
				return COutlineHelper.GetProjectedVertices(BorderLines, this.Projection);
			}
			catch
			{
				return new CPoint2D[0];
			}
		}
		/// <summary>
		/// Gets the first line orientation.
		/// </summary>
		/// <returns></returns>
		public double GetFirstLineOrientation()
		{
			CPoint2D[] vertices = GetAllVertices2D();
			CPoint2D start = vertices[0];
			CPoint2D end = vertices[1];
			return start.GetAngle(end);
		}
		/// <summary>
		/// Gets the scan orientation.
		/// </summary>
		/// <returns></returns>
		public double GetScanOrientation()
		{
			double result = 0;
			if (_Orientation == ESurfaceOrientation.Horizontal || _Orientation == ESurfaceOrientation.Slope)
			{
				result = GetFirstLineOrientation();
			}
			return result;
		}

		/// <summary>
		/// Gets the box.
		/// </summary>
		/// <returns></returns>
		public CModelPoint[] GetBox()
		{
			CPoint2D[] box = GetProjectedBox();
			return _Projection.GetPoints3D(box);
		}
		/// <summary>
		/// Gets the projected box.
		/// </summary>
		/// <returns></returns>
		public CPoint2D[] GetProjectedBox()
		{
			double angle = GetFirstLineOrientation();
			CPoint2D[] vertices = GetAllVertices2D();
			CPoint2D[] rotatedVertices = Rotate(vertices, -angle);
			CDimension2D dimension = GetDimension(rotatedVertices);
			CPoint2D[] box = dimension.GetVertices();
			CPoint2D[] result = Rotate(box, angle);
			return result;
		}
		/// <summary>
		/// Gets the box center.
		/// </summary>
		/// <returns></returns>
		public CModelPoint GetBoxCenter()
		{
			CPoint2D[] box = GetProjectedBox();
			CPoint2D center = CPolygon2D.GetCenter(box);
			return this.Projection.GetPoint3D(center);
		}
		/// <summary>
		/// Gets the scan base point.
		/// </summary>
		/// <param name="p_ScanInterval">The scan interval.</param>
		/// <returns></returns>
		public CModelPoint GetScanBasePoint(double p_ScanInterval)
		{
			double angle = GetFirstLineOrientation();
			CPoint2D[] vertices = GetAllVertices2D();
			CPoint2D[] rotatedVertices = Rotate(vertices, -angle);
			CDimension2D dimension = GetDimension(rotatedVertices);
			double offset = p_ScanInterval / 2;
			CVector2D offsetVector = new CVector2D(Math.Floor(dimension.Width / p_ScanInterval) % 2.0 * offset, Math.Floor(dimension.Height / p_ScanInterval) % 2.0 * offset);
			CPoint2D offsetedCenter = new CPoint2D(dimension.Center, offsetVector);
			CPoint2D rotatedOffset = offsetedCenter.Rotate(CPoint2D.Empty, angle);
			return this.Projection.GetPoint3D(rotatedOffset);
		}

		private CPoint2D[] Rotate(CPoint2D[] p_Polygon, double p_Angle)
		{
			CPoint2D[] result = new CPoint2D[p_Polygon.Length];
			for (int i = 0; i < p_Polygon.Length; i++)
			{
				result[i] = p_Polygon[i].Rotate(CPoint2D.Empty, p_Angle);
			}
			return result;
		}

		private CDimension2D GetDimension(CPoint2D[] p_Polygon)
		{
			CDimension2D result = null;
			foreach (CPoint2D point in p_Polygon)
			{
				result += point.GetDimension();
			}
			return result;
		}

		/// <summary>
		/// Determines whether the specified p_ point is in surface.
		/// </summary>
		/// <param name="p_Point">The point.</param>
		/// <returns>
		/// 	<c>true</c> if the specified p_ point is in surface; otherwise, <c>false</c>.
		/// </returns>
		public bool IsInSurface(CPoint2D p_Point)
		{
			try
			{
				CPoint2D[] vertices = GetAllVertices2D();
				return p_Point.IsInPolygon(vertices);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the slope area.
		/// </summary>
		/// <returns></returns>
		public virtual double GetSlopeArea()
		{
			if (_BorderLines.Count >= 3)
			{
				return COutlineHelper.GetSlopeArea(_BorderLines);
			}
			return 0;
		}

		/// <summary>
		/// Gets the horizontal area.
		/// </summary>
		/// <returns></returns>
		public virtual double GetHorizontalArea()
		{
			if (_BorderLines.Count >= 3)
			{
				return COutlineHelper.GetHorizontalArea(_BorderLines);
			}
			return 0;
		}

		/// <summary>
		/// Gets the vertical area.
		/// </summary>
		/// <returns></returns>
		public virtual double GetVerticalArea()
		{
			if (_BorderLines.Count >= 3)
			{
				return COutlineHelper.GetArea(_BorderLines, Projection);
			}
			return 0;
		}

		/// <summary>
		/// Gets the slope outline.
		/// </summary>
		/// <returns></returns>
		public virtual double GetSlopeOutline()
		{
			return COutlineHelper.GetSlopeOutline(_BorderLines);
		}

		/// <summary>
		/// Gets the horizontal outline.
		/// </summary>
		/// <returns></returns>
		public virtual double GetHorizontalOutline()
		{
			return COutlineHelper.GetHorizontalOutline(_BorderLines);
		}

		/// <summary>
		/// Gets the vertical outline.
		/// </summary>
		/// <returns></returns>
		public virtual double GetVerticalOutline()
		{
			return COutlineHelper.GetOutline(_BorderLines, Projection);
		}

		/// <summary>
		/// Gets the plane slope.
		/// </summary>
		/// <returns></returns>
		public virtual double GetPlaneSlope()
		{
			if (_BorderLines.Count < 3)
			{
				double result = double.NaN;
				if (IsOpenSurface)
				{
					if (_Orientation == ESurfaceOrientation.Horizontal)
					{
						result = Math.PI / 2;
					}
					else if (_Orientation == ESurfaceOrientation.Vertical)
					{
						result = 0;
					}
				}
				return result;
			}
			try
			{
				CPlane plane = COutlineHelper.GetSlopePlane(_BorderLines);
				CVector downVector = new CVector(0, 0, 1);
				double angle = Math.PI / 2 - plane.Normal.GetAngle(downVector);
				return Math.PI - Math.Abs(angle);
			}
			catch
			{
				return double.NaN;
			}
		}

		/// <summary>
		/// Gets the slope orientation.
		/// </summary>
		/// <returns></returns>
		public virtual double GetSlopeOrientation()
		{
			if (_BorderLines.Count < 3)
			{
				return double.NaN;
			}
			try
			{
				// direction of normal vector is oriented in wrong way 
				CPlane plane = CPlane.UpRightPlane(COutlineHelper.GetSlopePlane(_BorderLines));
				double result = Math.Atan2(plane.Normal.DeltaEast, plane.Normal.DeltaNorth);
				for (; result < 0; result += Math.PI * 2) ;
				return result;
			}
			catch
			{
				return double.NaN;
			}
		}

		/// <summary>
		/// Gets the scan slope.
		/// </summary>
		/// <returns></returns>
		public virtual double GetScanSlope()
		{
			double result = Math.PI / 2;
			switch (_Orientation)
			{
				case ESurfaceOrientation.Slope:
					CPlane plane = COutlineHelper.GetSlopePlane(_BorderLines);
					result = plane.GetSlope();
					break;
				case ESurfaceOrientation.Vertical:
					result = Math.PI;
					break;
			}
			return result;
		}

		/// <summary>
		/// Contains the specified p_ measurement.
		/// </summary>
		/// <param name="p_Measurement">The measurement.</param>
		/// <returns></returns>
		public override bool Contains(CMeasurement p_Measurement)
		{
			foreach (CLine line in _BorderLines)
			{
				if (line.Equals(p_Measurement) || line.StartPoint.Equals(p_Measurement) || line.EndPoint.Equals(p_Measurement))
					return true;
			}
			return false;
		}

		internal static void SetCounter(int p_Value)
		{
			_ProjectionSurfaceCounter = p_Value;
		}
	}
}
