/*
 * Holds the state of one axis for a CSensorData owner: angle, NiAngle, direction, velocity and run
 * state. Every setter stores its value and then calls the owner's Notify, so any change to an axis
 * raises the owner's SensorDataChanged event.
 */
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	public class CAxisData : IAxisData
	{
		/// <summary>
		/// Must not be null, since every setter calls Notify on it.
		/// </summary>
		private CSensorData			_Owner;
		private double				_Angle;
		private double				_NiAngle;
		private EPositionAxis		_Axis;
		private EPositionDirection	_Direction;
		private int					_Velocity;
		private EAxisState			_State;

		public EPositionAxis Axis
		{
			get { return _Axis; }
			set
			{
				_Axis = value;
				_Owner.Notify();
			}
		}

		public double Angle
		{
			get { return _Angle; }
			set
			{
				_Angle = value;
				_Owner.Notify();
			}
		}

		public double NiAngle
		{
			get { return _NiAngle; }
			set
			{
				_NiAngle = value;
				_Owner.Notify();
			}
		}

		public EPositionDirection Direction
		{
			get { return _Direction; }
			set
			{
				_Direction = value;
				_Owner.Notify();
			}
		}

		public int Velocity
		{
			get { return _Velocity; }
			set
			{
				_Velocity = value;
				_Owner.Notify();
			}
		}

		public EAxisState State
		{
			get { return _State; }
			set
			{
				_State = value;
				_Owner.Notify();
			}
		}

		/// <summary>
		/// Fields are assigned directly rather than through the setters, so constructing an axis
		/// raises no notification. NiAngle starts equal to Angle, and State starts as Stopped.
		/// </summary>
		public CAxisData(CSensorData p_Owner, EPositionAxis p_Axis, double p_Angle,
			EPositionDirection p_Direction,
			int p_Velocity)
		{
			_Owner = p_Owner;
			_Axis			= p_Axis;
			_Angle			= p_Angle;
			_NiAngle		= _Angle;
			_Direction		= p_Direction;
			_Velocity		= p_Velocity;
			_State			= EAxisState.Stopped;
		}

	}
}
