using System;
using System.Collections.Generic;

using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Base class for a simmulated scene the sensor can measure/scan.
	/// </summary>
	public abstract class CSimScene
	{
		private readonly ISensorData _sensorData;
		/// <summary>
		/// Scene Kind
		/// </summary>
		/// <returns></returns>
		public abstract ESceneKind Kind();

		/// <summary>
		/// A random number generator (used to simulate a measurement device).
		/// </summary>
		protected Random Random;

		/// <summary>
		/// Sensor data
		/// </summary>
		protected ISensorData SensorData { get { return this._sensorData; } }

		/// <summary>
		/// Constructor initializing a simulated scene with sensor and device data.
		/// </summary>
		/// <param name="sensorData">Access data about sensor's position.</param>
		protected CSimScene(ISensorData sensorData)
		{
			this._sensorData = sensorData;
			Random = new Random((int) DateTime.UtcNow.Ticks);
		}


		/// <summary>
		/// Measure a incline.
		/// </summary>
		/// <returns>The incline (2-axis elevation measurement)from the sensors position.</returns>
		public CSensorIncline MeasureIncline()
		{//m MeasureIncline
			double axisLon = (Random.NextDouble() - 0.5) / 10;
			double axisLat = (Random.NextDouble() - 0.5) / 10;
			double heading = (Random.NextDouble() - 0.5) / 10;

			return new CSensorIncline(axisLon, axisLat, heading, 5,
				false);
		}//m MeasureIncline


		internal CSensorIncline MeasureRawIncline()
		{//m MeasureRawIncline
			double axisLon = (Random.NextDouble() - 0.5) / 10;
			double axisLat = (Random.NextDouble() - 0.5) / 10;
			double heading = (Random.NextDouble() - 0.5) / 10;

			return new CSensorIncline(axisLon, axisLat, heading, 5, true);
		}//m MeasureRawIncline


		/// <summary>
		/// Measures a angle direction.
		/// </summary>
		/// <returns>The angle direction in polar coordinates.</returns>
		public CSensorDirection MeasureAngle()
		{//m MeasureAngle
			double hz = this.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
			double v  = this.SensorData.AxisData(EPositionAxis.Vertical).Angle;

			double hz_act = hz;
			double v_act  = v ;

			return new CSensorDirection(hz, v, hz_act, v_act, 5);
		}//m MeasureAngle


		/// <summary>
		/// Measures a raw angle direction.
		/// </summary>
		/// <returns>The raw angle direction.</returns>
		public CSensorRawDirection MeasureRawAngle()
		{//m MeasureRawAngle
			double hz = this.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
			double v  = this.SensorData.AxisData(EPositionAxis.Vertical).Angle;

			return new CSensorRawDirection(hz, v);
		}//m MeasureRawAngle


		/// <summary>
		/// Measures a scene point in polar coordinates.
		/// </summary>
		/// <returns>The measured point in polar coordiantes.</returns>
		public abstract CSensorPoint MeasurePolar();

		/// <summary>
		/// Measures a scene point in polar coordinates using a sensor location.
		/// </summary>
		/// <param name="sensorLocation">Where the sensor is located on the scene.</param>
		/// <returns>The measured point in polar coordiantes.</returns>
		public abstract CSensorPoint MeasurePolar(CSensorLocation sensorLocation);


		/// <summary>
		/// Measures the distance from the sensor to the scene.
		/// </summary>
		/// <returns>Distance toward a target in meters. </returns>
		public abstract double MeasureRawDistance();
	}

	/// <summary>
	/// A simulation of a spheric scene.
	/// </summary>
	public class CSimSphere : CSimScene
	{
		/// <summary>
		/// Scene Kind
		/// </summary>
		/// <returns></returns>
		public override ESceneKind Kind() { return ESceneKind.Sphere; }

		private readonly double _radius;

        /// <summary>
        /// Sphere radius in meter 
        /// </summary>
        public double Radius { get { return this._radius; } }

        /// <summary>
		/// Constructor initializes a simulated spherical scene and sets its radius.
		/// </summary>
		/// <param name="sensorData">Access data about sensor's position.</param>
		/// <param name="radius">The radius of the modelled sphere.</param>
		public CSimSphere(ISensorData sensorData, double radius) : base(sensorData)
		{//c CSimSphere
			_radius = radius;
		}//c CSimSphere


		/// <summary>
		/// Measures a point in polar coordinates.
		/// </summary>
		/// <returns>The measured polar point.</returns>
		public override CSensorPoint MeasurePolar()
		{//m MeasurePolar
			double hz = this.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
			double v  = this.SensorData.AxisData(EPositionAxis.Vertical).Angle;

			double hzAct = hz;
			double vAct  = v;

			return new CSensorPoint(hz, v, this._radius, hzAct, vAct, 0, this.SensorData.SerialNumber);
		}//m MeasurePolar


		/// <summary>
		/// Measures a point in polar coordinates.
		/// </summary>
		/// <param name="sensorLocation">Where the sensor is located on the scene.</param>
		/// <returns>The measured polar point</returns>
		public override CSensorPoint MeasurePolar(CSensorLocation sensorLocation)
		{//m MeasurePolar
			return null;
		}//m MeasurePolar


		/// <summary>
		/// Measures the distance from the sensor.
		/// </summary>
		/// <returns>Distance toward a target in meters.</returns>
		public override double MeasureRawDistance()
		{//m MeasureRawDistance
			return _radius;
		}//m MeasureRawDistance
	}

	/// <summary>
	/// Simulated measurement in a rectangular room.
	/// </summary>
	public class CSimRoom : CSimScene
	{
		/// <summary>
		/// Room height in meter
		/// </summary>
		public const double Height = 2.4;

		/// <summary>
		/// Room width in meter
		/// </summary>
		public const double Width = 4.0;

		/// <summary>
		/// Room length in meter
		/// </summary>
		public const double Length = 6.0;

		/// <summary>
		/// Sensor height in meter
		/// </summary>
		public const double SensorHeight = 0.2;

		/// <summary>
		/// Scene Kind
		/// </summary>
		/// <returns></returns>
		public override ESceneKind Kind() { return ESceneKind.Room; }

		/// <summary>
		/// Sensor location
		/// </summary>
		protected CSensorLocation SensorLocation;

		/// <summary>
		/// Scene (blue-print defined by triangles)
		/// </summary>
		protected List<CTriangle> Scene;


		/// <summary>
		/// Constructor initializes a simulated room.
		/// </summary>
		/// <param name="sensorData">Access data about sensor's position.</param>
		public CSimRoom(ISensorData sensorData) : base(sensorData)
		{//c CSimRoom
			this.InitRoom();
		}//c CSimRoom


		/// <summary>
		/// Simulates a point measurement in polar coordinates.
		/// </summary>
		/// <returns>The measured polar point</returns>
		public override CSensorPoint MeasurePolar()
		{//m MeasurePolar
		    double hz = SensorData.AxisData(EPositionAxis.Horizontal).Angle;
		    double v = SensorData.AxisData(EPositionAxis.Vertical).Angle;

		    double hz_act = hz;
		    double v_act = v;

		    double dist = MeasureRawDistance();
		    
		    return new CSensorPoint(hz,
		                            v,
		                            dist,
		                            hz_act,
		                            v_act,
		                            0,
		                            SensorData.SerialNumber);				
		}//m MeasurePolar


		/// <summary>
		/// Measures a point in polar coordinates.
		/// </summary>
		/// <param name="sensorLocation">Where the sensor is located on the scene.</param>
		/// <returns>The measured polar point</returns>
		public override CSensorPoint MeasurePolar(CSensorLocation sensorLocation)
		{//m MeasurePolar
			return null;
		}//m MeasurePolar


		/// <summary>
		/// Measures the distance from the sensor.
		/// </summary>
		/// <returns>Distance toward a target in meters.</returns>
		public override double MeasureRawDistance()
		{//m MeasureRawDistance
			double shortestDistance = double.MaxValue;
			double hz = this.SensorData.AxisData(EPositionAxis.Horizontal).Angle;
			double v  = this.SensorData.AxisData(EPositionAxis.Vertical ).Angle;
			double hzAct = hz;
			double vAct  = v;

			CSensorDirection direction = new CSensorDirection(hz, v, hzAct, vAct, 5);

			double currentDistance;
			foreach(CTriangle surface in this.Scene)
			{//x
				if( surface.IsHitByRay(this.SensorLocation, direction, out currentDistance) )
				{//
					if (! double.IsNaN(currentDistance) )
						shortestDistance = Math.Min(shortestDistance, currentDistance);
				}
			}//x

			if( shortestDistance == double.MaxValue )
				return double.NaN;

			return shortestDistance;
		}//m MeasureRawDistance


		/// <summary>
		/// Initializes a simulated room.
		/// </summary>
		protected virtual void InitRoom()
		{//m InitRoom
			this.Scene = new List<CTriangle>();

			CModelPoint p1 = new CModelPoint(0,0,0);
			CModelPoint p2 = new CModelPoint(Length,0,0);
			CModelPoint p3 = new CModelPoint(Length,Width,0);
			CModelPoint p4 = new CModelPoint(0,Width,0);

			CModelPoint p5 = new CModelPoint(0,0,Height);
			CModelPoint p6 = new CModelPoint(Length,0,Height);
			CModelPoint p7 = new CModelPoint(Length,Width,Height);
			CModelPoint p8 = new CModelPoint(0,Width,Height);

			CModelPoint p9 = new CModelPoint(2.5,0,1);
			CModelPoint p10 =new CModelPoint(3.5,0,1);
			CModelPoint p11 =new CModelPoint(3.5,0,2);
			CModelPoint p12 =new CModelPoint(2.5,0,2);

			//floor
			this.Scene.Add(new CTriangle(p1,p2,p3));
			this.Scene.Add(new CTriangle(p1,p3,p4));

			//roof
			this.Scene.Add(new CTriangle(p5,p7,p6));
			this.Scene.Add(new CTriangle(p5,p8,p7));

			//side1
			this.Scene.Add(new CTriangle(p1,p4,p8));
			this.Scene.Add(new CTriangle(p1,p8,p5));

			//side2
			this.Scene.Add(new CTriangle(p2,p7,p3));
			this.Scene.Add(new CTriangle(p2,p6,p7));

			//side4 front
			this.Scene.Add(new CTriangle(p1,p9,p10));
			this.Scene.Add(new CTriangle(p1,p10,p2));

			//side4 left
			this.Scene.Add(new CTriangle(p2,p10,p11));
			this.Scene.Add(new CTriangle(p2,p11,p6));

			//side4 top
			this.Scene.Add(new CTriangle(p6,p11,p12));
			this.Scene.Add(new CTriangle(p6,p12,p5));

			//side4 right
			this.Scene.Add(new CTriangle(p5,p12,p9));
			this.Scene.Add(new CTriangle(p5,p9,p1));

			//side6
			this.Scene.Add(new CTriangle(p4,p3,p7));
			this.Scene.Add(new CTriangle(p4,p7,p8));

			this.SensorLocation = new CSensorLocation(new CModelPoint(1, 3, SensorHeight), 0);
		}//m InitRoom
	}
}
