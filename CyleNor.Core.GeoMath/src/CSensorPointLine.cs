using System;
using System.Collections.Generic;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// The instances of this class describe for the two points of the same measured line the geometric relation between both points.
	/// Points are: CSensorPoint.
	/// Points can be transformed in 2D space: CPoint2D.
	/// Use Factory Method in ProjectInformationServices and PointServices for getting the instance of: CSensorPointLine.
	/// </summary>
	public class CSensorPointLine
	{
		private CSensorPoint _StartPt = null;
		private CSensorPoint _EndPt = null;
		private CPoint2D _StartPt2D = null;
		private CPoint2D _EndPt2D = null;

		/// <summary>
		/// First Measured Point
		/// </summary>
		public CSensorPoint StartPt
		{
			get { return _StartPt; }
			set { _StartPt = value; }
		}
		/// <summary>
		/// Second Measured Point
		/// </summary>
		public CSensorPoint EndPt
		{
			get { return _EndPt; }
			set { _EndPt = value; }
		}
		/// <summary>
		/// The point of the first measured point transformed in 2D Space
		/// </summary>
		public CPoint2D StartPt2D
		{
			get { return _StartPt2D; }
			set { _StartPt2D = value; }
		}
		/// <summary>
		/// The point of the second measured point transformed in 2D Space.
		/// The 2D Point is calculated with the horizontal distance from the first measured point. 
		/// It is a kind of projection of the horizontal distance into the 2D space. 
		/// The two 2D points can also be in the clculated result have right angles to each other.
		/// </summary>
		public CPoint2D EndPt2D
		{
			get { return _EndPt2D; }
		}
		/// <summary>
		/// The horizontal distance between the both sensor points, signed by the shortest horizontal angle.
		///</summary>
		public double SignedHorDist
		{
			get
			{
				double dist = _StartPt.GetHorDist(_EndPt);
				double diffangle = System.Math.Sign(CAngle.GetShortest(_StartPt.Hz, _EndPt.Hz));
				return (diffangle * dist);
			}
		}
		/// <summary>
		/// The vertical distance between the both sensor points.
		///</summary>
		public double SignedVertDist
		{
			get { return _StartPt.GetVertDist(_EndPt); }
		}
		/// <summary>
		/// Gets the dimension of the line with the two 2D points of the line 
		/// </summary>
		/// <returns></returns>
		public CDimension2D GetDimension()
		{
			return _StartPt2D.GetDimension() + (this.EndPt2D).GetDimension();
		}
		/// <summary>
		/// returns the center point of the line. 
		/// </summary>
		public CPoint2D GetCenterPoint()
		{
			return new CPoint2D((_StartPt2D.X + _EndPt2D.X) / 2.0, (_StartPt2D.Y + _EndPt2D.Y) / 2.0);
		}
		/// <summary>
		/// Creates an instance for a line in which the start poinmt is already located and the second point is measured.
		/// The system angle of the point sensor must refering to north.
		/// </summary>
		/// <param name="p_StartPt">First measurement point. (normally a back point of stationing.)</param>
		/// <param name="p_EndPt">Second measurement point</param>
		/// <param name="p_StartPt2D">First point of line in a two dimensional transformed space. </param>
		public CSensorPointLine(CSensorPoint p_StartPt, CSensorPoint p_EndPt, CPoint2D p_StartPt2D)
		{
			_StartPt = p_StartPt;
			_EndPt = p_EndPt;
			_StartPt2D = p_StartPt2D;

			_EndPt2D = new CPoint2D(_StartPt2D.X + SignedHorDist, _StartPt2D.Y + SignedVertDist);
		}

		/// <summary>
		/// Creates an instance for a line in which the start poinmt is already located and the second point is measured.
		/// The system angle of the point sensor must refering to north.
		/// </summary>
		/// <param name="p_StartPt">First measurement point. (normally a back point of stationing.)</param>
		/// <param name="p_EndPt">Second measurement point</param>
		/// <param name="p_StartPt2D">First point of line in a two dimensional transformed space.</param>
		public CSensorPointLine(CSensorPoint p_StartPt, CSensorPoint p_EndPt, CPoint2D p_StartPt2D, CPoint2D p_EndPt2D)
		{
			_StartPt = p_StartPt;
			_EndPt = p_EndPt;
			_StartPt2D = p_StartPt2D;
			_EndPt2D = p_EndPt2D;
		}

		/// <summary>
		/// Factory Method for a line in which the both points will be transfered to 2D space in a circle around the first point. 
		/// The system angle of the point sensor must refering to north.
		/// </summary>
		public static CSensorPointLine CreateLineGround(CSensorPoint p_StartPt, CSensorPoint p_EndPt, CPoint2D p_SensorLocation2D, double p_SensorOrientation)
		{
			return new CSensorPointLine(p_StartPt, p_EndPt, GetPoint2DGround(p_StartPt, p_SensorLocation2D, p_SensorOrientation), GetPoint2DGround(p_EndPt, p_SensorLocation2D, p_SensorOrientation));
		}

		/// <summary>
		/// Calculates the instrument according to a backpoint line with a known orientation to north. 
		/// The sensor point line defines the angles to that line.
		/// </summary>
		public static void CalcSensorLocationGround(CSensorPoint p_FirstPoint, CSensorPoint p_SecondPoint, CPoint2D p_FirstPoint2D, double p_SystemOrientation,
			out CPoint2D p_SensorLocation2D, out double p_SensorOrientation)
		{
			// first transform to face 1
			CSensorPoint firstPoint = p_FirstPoint.GetInFaceOne();
			CSensorPoint lastPoint = p_SecondPoint.GetInFaceOne();

			double dz = lastPoint.Hz - firstPoint.Hz;
			double sindz = System.Math.Sin(dz);
			double dist = firstPoint.GetHorDist(lastPoint);	// calculated horizontal distance
			double lastDistToInstrument = lastPoint.GetHorDist();
			double distToInstrument = firstPoint.GetHorDist();

			double b = System.Math.PI;
			double coord2dz = 0;
			double deltax = 0, deltay = 0;

			double cz;
			if (System.Math.Abs((firstPoint.V % System.Math.PI)) > 0.00001) // not on the zenith
			{
				cz = ((dist * dist) + (distToInstrument * distToInstrument) - (lastDistToInstrument * lastDistToInstrument)) / (2 * dist * distToInstrument);
				if (System.Math.Abs(cz) > 1) // bug in the called angle and called distance? 
				{
					cz = System.Math.Sign(cz) * 1;
				}
				b = System.Math.Acos(cz);
				coord2dz = p_SystemOrientation + System.Math.Sign(sindz) * b;
				p_SensorOrientation = coord2dz - firstPoint.Hz - System.Math.PI;
				deltax = distToInstrument * System.Math.Sin(coord2dz);
				deltay = distToInstrument * System.Math.Cos(coord2dz);
			}
			else
			{
				p_SensorOrientation = p_SystemOrientation - lastPoint.Hz;
			}

			double instrumentX, instrumentY;
			instrumentX = p_FirstPoint2D.X + deltax;
			instrumentY = p_FirstPoint2D.Y + deltay;

			p_SensorLocation2D = new CPoint2D(instrumentX, instrumentY);
		}

		private static CPoint2D GetPoint2DGround(CSensorPoint p_SensorPoint, CPoint2D p_SensorLocation2D, double p_SensorOrientation)
		{
			double heightangle = CAngle.NormalAbsolute(p_SensorPoint.Hz + p_SensorOrientation);
			double x1 = p_SensorLocation2D.X + p_SensorPoint.GetHorDist() * System.Math.Sin(heightangle);
			double y1 = p_SensorLocation2D.Y + p_SensorPoint.GetHorDist() * System.Math.Cos(heightangle);
			return new CPoint2D(x1, y1);
		}

		private static CPoint2D GetPoint2DOnPlane(CPlane p_TargetedPlane, CSensorPoint p_SensorPoint,
			CPoint2D p_SensorLocation2D, double p_SensorOrientation)
		{
			double heightangle = CAngle.NormalAbsolute(p_SensorPoint.Hz + p_SensorOrientation);
			CModelPoint projectionOnPlane = p_TargetedPlane.GetPointProjection(new CModelPoint(p_SensorPoint));

			double x1 = p_SensorLocation2D.X + projectionOnPlane.East * System.Math.Sin(heightangle);
			double y1 = p_SensorLocation2D.Y + projectionOnPlane.North * System.Math.Cos(heightangle);
			return new CPoint2D(x1, y1);
		}

		/// <summary>
		/// Gets the typed results for the vertical and the horizontal distance of the line.
		/// </summary>
		public System.Collections.Generic.List<CResult> GetResults()
		{
			double vertDist = this.SignedVertDist;
			double horDist = this.SignedHorDist;
			List<CResult> results = new List<CResult>();
			results.Add(new CResult("DISTVERT", EResultValueType.eDistance, vertDist));
			results.Add(new CResult("DISTHOR", EResultValueType.eDistance, horDist));
			return results;
		}
		public bool IsInSnapPolygon(CPoint2D p_Point, double p_SnapRadius)
		{
			CPoint2D[] polygon = this.BuildSnapPolygon(p_SnapRadius);
			return p_Point.IsInPolygon(polygon);
		}
		public CPoint2D[] BuildSnapPolygon(double p_SnapRadius)
		{
			CPoint2D start = this._StartPt2D;
			CPoint2D end = this._EndPt2D;
			double rotX = (end.X - start.X) / start.GetDistance(end) * p_SnapRadius;
			double rotY = (end.Y - start.Y) / start.GetDistance(end) * p_SnapRadius;
			CPoint2D[] polygon =
				new CPoint2D[4];

			polygon[0] = new CPoint2D(start.X - rotY, start.Y + rotX);
			polygon[1] = new CPoint2D(start.X + rotY, start.Y - rotX);
			polygon[2] = new CPoint2D(end.X + rotY, end.Y - rotX);
			polygon[3] = new CPoint2D(end.X - rotY, end.Y + rotX);
			return polygon;
		}
	}
}
