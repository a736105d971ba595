namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Inclination of the sensor as its compensator measures it: the direction (IHz) and the two
	/// components along (ILen) and across (ICross) the line of sight, in radians, or raw sensor
	/// values if the incline was measured raw.
	/// </summary>
	public class CSensorIncline
	{
		#region Variables
		private double _IHz;
		private double _ILen;
		private double _ICross;
		private int _CompensatorState;
		private readonly bool _RawValues;
		#endregion

		#region Properties
		/// <summary>
		/// Direction of the inclination
		/// </summary>
		public double IHz
		{
			get { return _IHz; }
			set { _IHz = value; }
		}

		/// <summary>
		/// Inclination along the line of sight
		/// </summary>
		public double ILen
		{
			get { return _ILen; }
			set { _ILen = value; }
		}

		/// <summary>
		/// Inclination across the line of sight
		/// </summary>
		public double ICross
		{
			get { return _ICross; }
			set { _ICross = value; }
		}

		/// <summary>
		/// Compensator state
		/// </summary>
		public int CompensatorState
		{
			get { return _CompensatorState; }
			set { _CompensatorState = value; }
		}

		/// <summary>
		/// True if the values are raw sensor values
		/// </summary>
		public bool RawValues
		{
			get { return _RawValues; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates an undefined incline
		/// </summary>
		public CSensorIncline(bool p_RawValues) : this(double.NaN, double.NaN, double.NaN, (int)CSensorDirection.EInclinedMode.Off, p_RawValues)
		{
		}

		/// <summary>
		/// Creates an incline by parameters
		/// </summary>
		public CSensorIncline(double p_IHz, double p_ILen, double p_ICross, int p_CompensatorState, bool p_RawValues)
		{
			_IHz = p_IHz;
			_ILen = p_ILen;
			_ICross = p_ICross;
			_CompensatorState = p_CompensatorState;
			_RawValues = p_RawValues;
		}
		#endregion
	}
}
