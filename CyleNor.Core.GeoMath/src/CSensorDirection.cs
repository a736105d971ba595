using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Direction of the sensor's line of sight (Hz, V), without a distance: the angles of a
	/// CSensorPoint. Hz and V are the angles on the sensor's axes, NiHz and NiV the same direction
	/// corrected by the measured inclination; all in radians, V from the zenith (PI/2 is level,
	/// above PI the sensor is in face two).
	/// </summary>
	public class CSensorDirection : CIdentifiedObject
	{
		/// <summary>
		/// Compensator state of a direction: the level mode the angles were taken in.
		/// </summary>
		public enum EInclinedMode
		{
			/// <summary>
			/// Compensator off: the Ni angles are not corrected.
			/// </summary>
			Off = 0,
			/// <summary>
			/// Single axis compensation.
			/// </summary>
			Single = 1,
			/// <summary>
			/// Dual axis compensation.
			/// </summary>
			Dual = 5
		}

		#region Variables
		private double _Hz;
		private double _V;
		private double _NiHz;
		private double _NiV;
		private int _CompensatorState;
		#endregion

		#region Properties
		/// <summary>
		/// Horizontal angle in radians
		/// </summary>
		public virtual double Hz
		{
			get { return _Hz; }
			set { _Hz = value; }
		}

		/// <summary>
		/// Vertical angle in radians
		/// </summary>
		public virtual double V
		{
			get { return _V; }
			set { _V = value; }
		}

		/// <summary>
		/// Horizontal inclination angle - NaN means inclination unknown
		/// </summary>
		public virtual double NiHz
		{
			get { return _NiHz; }
			set { _NiHz = value; }
		}

		/// <summary>
		/// Vertical inclination angle - NaN means inclination unknown
		/// </summary>
		public virtual double NiV
		{
			get { return _NiV; }
			set { _NiV = value; }
		}

		/// <summary>
		/// Compensator state (see EInclinedMode)
		/// </summary>
		public virtual int CompensatorState
		{
			get { return _CompensatorState; }
			set { _CompensatorState = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an undefined direction
		/// </summary>
		public CSensorDirection() : this(double.NaN, double.NaN, double.NaN, double.NaN, (int)EInclinedMode.Off)
		{
		}

		/// <summary>
		/// Creates a direction by parameters
		/// </summary>
		public CSensorDirection(double p_Hz, double p_V, double p_NiHz, double p_NiV, int p_CompensatorState)
		{
			_Hz = p_Hz;
			_V = p_V;
			_NiHz = p_NiHz;
			_NiV = p_NiV;
			_CompensatorState = p_CompensatorState;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns this direction, but with V and NiV in face one
		/// </summary>
		public virtual CSensorDirection GetInFaceOne()
		{
			double V = CAngle.NormalAbsolute(_V);
			double NiV = CAngle.NormalAbsolute(_NiV);

			double Hz = CAngle.NormalAbsolute(_Hz);
			double NiHz = CAngle.NormalAbsolute(_NiHz);

			if (V > Math.PI)
			{
				Hz = CAngle.NormalAbsolute(_Hz + Math.PI);
				V = CAngle.NormalAbsolute(-V);
			}

			if (NiV > Math.PI)
			{
				NiHz = CAngle.NormalAbsolute(_NiHz + Math.PI);
				NiV = CAngle.NormalAbsolute(-NiV);
			}

			return new CSensorDirection(Hz, V, NiHz, NiV, _CompensatorState);
		}

		/// <summary>
		/// Returns the given direction in the face this direction is in, so that the sensor reaches
		/// it without changing its face.
		/// </summary>
		public virtual CSensorDirection GetInNearestFace(CSensorDirection p_Direction)
		{
			CSensorDirection result = p_Direction.GetInFaceOne();
			double currentV = CAngle.NormalAbsolute(double.IsNaN(_V) ? _NiV : _V);
			if (currentV > Math.PI)
			{
				// the same direction in face two: Hz turned by PI, V mirrored at the zenith
				result._Hz = CAngle.NormalAbsolute(result._Hz + Math.PI);
				result._V = CAngle.NormalAbsolute(-result._V);
				result._NiHz = CAngle.NormalAbsolute(result._NiHz + Math.PI);
				result._NiV = CAngle.NormalAbsolute(-result._NiV);
			}
			return result;
		}

		/// <summary>
		/// Creates a copy of this direction.
		/// </summary>
		public virtual CSensorDirection Clone()
		{
			return (CSensorDirection)MemberwiseClone();
		}
		#endregion
	}
}
