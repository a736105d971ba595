/*
 * Stores a pair of raw horizontal and vertical circle encoder readings as plain mutable doubles,
 * with no conversion, range check or validation. The parameterless constructor passes NaN for both
 * values, so an unset reading stays distinguishable from a genuine zero count.
 */
namespace CyleNor.Core.GeoMath
{
	/// <summary> 
	/// This class is a enhancement of a CSensorDirection to the physical raw (encoder) values. It includes
	/// the physical structure of the measurement device and the horizontal and vertical circle.
	/// </summary>
	public class CSensorRawDirection
	{
		private double _RawHz;
		private double _RawV;
		#region "Properties"
		/// <summary> 
		/// Gets/Sets the raw horizontal encoder value in cont.
		/// </summary> 
		public virtual double RawHz
		{
			get { return _RawHz; }
			set { _RawHz = value; }
		}
		/// <summary> 
		/// Gets/Sets the raw vertical encoder value in cont. 
		/// </summary> 
		public virtual double RawV
		{
			get { return _RawV; }
			set { _RawV = value; }
		}
		#endregion
		#region "Constructors"
		public CSensorRawDirection() : this(double.NaN,  double.NaN)
		{
		}
		public CSensorRawDirection(double p_RawHz, double p_RawV)
		{
			_RawHz = p_RawHz;
			_RawV = p_RawV;
		}
		#endregion


	}
}
