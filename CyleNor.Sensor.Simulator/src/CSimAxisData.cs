using System;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
	/// <summary>
	/// Simulator holder class for the data of one axis; every change is notified through the
	/// owning sensor data.
	/// </summary>
	public class CSimAxisData : IAxisData
	{
		#region fields
		private readonly CSimSensorData _sensorData;
		private readonly EPositionAxis _axis;
		private double _angle;
		private EPositionDirection _direction;
		private int _velocity;
		private EAxisState _state;
		#endregion

		#region ctors
		/// <summary>
		/// Creates the data of an idle axis
		/// </summary>
		/// <param name="sensorData">sensor data notified on every change</param>
		/// <param name="axis"></param>
		/// <param name="angle"></param>
		/// <param name="direction"></param>
		/// <param name="velocity"></param>
		public CSimAxisData(CSimSensorData sensorData, EPositionAxis axis, double angle, EPositionDirection direction, int velocity)
		{
			_sensorData = sensorData;
			_axis = axis;
			_angle = angle;
			_direction = direction;
			_velocity = velocity;
			_state = EAxisState.Stopped;
		}
		#endregion

		#region IAxisData
		public EPositionAxis Axis
		{
			get { return _axis; }
		}

		public double Angle
		{
			get { lock (this) { return _angle; } }
			set { lock (this) { _angle = value; } _sensorData.Notify(); }
		}

		/// <summary>
		/// The simulated sensor has no compensator: the uncorrected angle is the angle.
		/// </summary>
		public double NiAngle
		{
			get { return Angle; }
		}

		public EPositionDirection Direction
		{
			get { return _direction; }
			set { _direction = value; _sensorData.Notify(); }
		}

		public int Velocity
		{
			get { return _velocity; }
			set { _velocity = value; _sensorData.Notify(); }
		}

		public EAxisState State
		{
			get { return _state; }
			set { _state = value; _sensorData.Notify(); }
		}
		#endregion
	}
}
