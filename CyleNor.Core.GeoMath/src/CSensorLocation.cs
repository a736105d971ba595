using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Position and Orientation of the instrument sensor.
	/// The point is defined with east, north and H. 
	/// The point H, is where the hight mesurements of the projects are normally refering to. -> it is the vertical instrument station H.
	/// The r angle is refering to the north angle of the x axes. (normally the projects are defined with north as y-Axes). 
	/// The Factory Method should be used for creation.
	/// </summary>
	public class CSensorLocation : CIdentifiedObject
	{
		private CModelPoint _Location;
		private double _R;
		private int _SensorSerialNumber;
		/// <summary>
		/// Property for instrument axes position located at the projected axes H location.
		/// </summary>
		public virtual CModelPoint Location
		{
			get { return _Location; }
			set { _Location = value; }
		}
		/// <summary>
		/// Property for the instrument Orientation. Angle refers to the EAST angle of the point reletated to. (Normally North to South)
		/// </summary>
		public virtual double R
		{
			get { return _R; }
			set { _R = value; }
		}
		/// <summary>
		/// The serial number of the sensor used
		/// </summary>
		public virtual int SensorSerialNumber
		{
			get { return _SensorSerialNumber; }
			set { _SensorSerialNumber = value; }
		}
		/// <summary>
		/// Creates the sensor location from a known location and orientation.
		/// </summary>
		public CSensorLocation(CModelPoint p_Location, double p_R)
		{
			_Location = p_Location;
			_R = p_R;
		}
		/// <summary>
		/// Constructor for computation of _location and _R through points.
		/// </summary>
		public CSensorLocation(CSensorPoint p_FirstPoint, CSensorPoint p_SecondPoint, CModelPoint p_FirstModelPoint,
			double p_SystemOrientation, int p_SensorSerialNumber)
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
				_R = CAngle.NormalAbsolute( coord2dz - firstPoint.Hz - System.Math.PI);
				deltax = distToInstrument * System.Math.Sin(coord2dz);
				deltay = distToInstrument * System.Math.Cos(coord2dz);
			}
			else
			{
				_R = CAngle.NormalAbsolute(System.Math.PI - p_SystemOrientation - lastPoint.Hz);
			}

			double instrumentX, instrumentY, instrumentZ;
			instrumentX = p_FirstModelPoint.East + deltax;
			instrumentY = p_FirstModelPoint.North + deltay;
			instrumentZ = p_FirstModelPoint.H - firstPoint.GetVertDist();

			_Location = new CModelPoint(instrumentX, instrumentY, instrumentZ);
			_SensorSerialNumber = p_SensorSerialNumber;
		}

		/// <summary>
		/// Computes the instrument Location and orientation.
		/// </summary>
		/// <param name="p_SensorPoint">a point measured by the instrument, refer to instrument position.</param>
		/// <param name="p_FirstPoint">The instrument should be located already</param>
		/// <param name="p_SystemOrientation">This method is solvable with the orientation of east</param>
		public CSensorLocation(CSensorPoint p_SensorPoint, CModelPoint p_FirstPoint, double p_SystemOrientation, int p_SensorSerialNumber)
		{
			CModelPoint firstPoint = p_FirstPoint;
			CModelPoint secondPoint = new CModelPoint(p_FirstPoint);
			CSensorPoint firstSensorPoint = p_SensorPoint.GetInFaceOne();
			double offsety = 1.0;

			secondPoint.East += offsety;

			double dist = firstSensorPoint.GetHorDist();
			double dz = System.Math.Atan2(offsety, dist);
			double sindz = System.Math.Sin(dz);
			double slopey = offsety;

			double slopel = System.Math.Sqrt(offsety * offsety + dist * dist);
			double distToInstrument = dist;

			double b = System.Math.PI;
			double coord2dz = 0;
			double deltax = 0, deltay = 0;
			double cz = (slopey * slopey + distToInstrument * distToInstrument - slopel * slopel) / (2 * slopey * distToInstrument);
			if (System.Math.Abs(cz) > 1) // bug in the called angle and called distance? 
			{
				cz = System.Math.Sign(cz) * 1;
			}
			b = System.Math.Acos(cz);
			coord2dz = p_SystemOrientation + System.Math.Sign(sindz) * b;
			deltax = distToInstrument * System.Math.Sin(coord2dz);
			deltay = distToInstrument * System.Math.Cos(coord2dz);

			double instrumentX, instrumentY, instrumentZ, instrumentOrientation;
			instrumentX = firstPoint.East + deltax;
			instrumentY = firstPoint.North + deltay;
			instrumentZ = firstPoint.H - firstSensorPoint.GetVertDist();

			instrumentOrientation = coord2dz - firstSensorPoint.Hz - System.Math.PI;

			_Location = new CModelPoint(instrumentX, instrumentY, instrumentZ);
			_R = instrumentOrientation;
			_SensorSerialNumber = p_SensorSerialNumber;
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public CSensorLocation(CSensorLocation p_SensorLocation)
		{
			_Location = new CModelPoint(p_SensorLocation._Location);
			_R = p_SensorLocation._R;
			_SensorSerialNumber = p_SensorLocation._SensorSerialNumber;
		}

		protected CSensorLocation() 
		{ 
		}

		public virtual CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return _Location.ToPoint2D(p_Transformation).GetDimension();
		}
		public virtual CDimension3D GetDimension()
		{
			return new CDimension3D(_Location.East, _Location.North, _Location.H, 0, 0, 0);
		}

		public virtual CVector GetSensorDirectionVector(CSensorDirection p_SensorDirection)
		{
			double dist = System.Math.Cos(p_SensorDirection.V);

			double nslope = System.Math.Sin(p_SensorDirection.V);
			double y = nslope * System.Math.Sin(this._R + p_SensorDirection.Hz);
			double x = nslope * System.Math.Cos(this._R + p_SensorDirection.Hz);
			return new CVector(y, x, dist);
		}
	}
}
