using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Axis parallel box in the model frame: East, North and H are its smallest coordinates, the
	/// extents are its sizes along the axes, in meters. The + operator unites two boxes, a null
	/// operand counts as empty.
	/// </summary>
	public class CDimension3D
	{
		#region Variables
		private double _East;
		private double _North;
		private double _H;
		private double _EastExtent;
		private double _NorthExtent;
		private double _HExtent;
		#endregion

		#region Properties
		/// <summary>
		/// Smallest East
		/// </summary>
		public double East
		{
			get { return _East; }
		}

		/// <summary>
		/// Smallest North
		/// </summary>
		public double North
		{
			get { return _North; }
		}

		/// <summary>
		/// Extent in East
		/// </summary>
		public double EastExtent
		{
			get { return _EastExtent; }
		}

		/// <summary>
		/// Extent in North
		/// </summary>
		public double NorthExtent
		{
			get { return _NorthExtent; }
		}

		/// <summary>
		/// Center of the box
		/// </summary>
		public CModelPoint Center
		{
			get { return new CModelPoint(_East + _EastExtent / 2.0, _North + _NorthExtent / 2.0, _H + _HExtent / 2.0); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a box from its smallest coordinates and its extents.
		/// </summary>
		public CDimension3D(double p_East, double p_North, double p_H, double p_EastExtent, double p_NorthExtent, double p_HExtent)
		{
			_East = p_East;
			_North = p_North;
			_H = p_H;
			_EastExtent = p_EastExtent;
			_NorthExtent = p_NorthExtent;
			_HExtent = p_HExtent;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns this box extended by the given amounts: positive values move the greater side
		/// outwards, negative values the smaller side.
		/// </summary>
		public CDimension3D Extend(double p_DEast, double p_DNorth, double p_DH)
		{
			return new CDimension3D(
				_East + Math.Min(p_DEast, 0.0),
				_North + Math.Min(p_DNorth, 0.0),
				_H + Math.Min(p_DH, 0.0),
				_EastExtent + Math.Abs(p_DEast),
				_NorthExtent + Math.Abs(p_DNorth),
				_HExtent + Math.Abs(p_DH));
		}
		#endregion

		#region Operators
		/// <summary>
		/// Returns the smallest box holding both; a null operand counts as empty.
		/// </summary>
		public static CDimension3D operator +(CDimension3D p_D1, CDimension3D p_D2)
		{
			if (p_D1 == null)
			{
				return p_D2;
			}
			if (p_D2 == null)
			{
				return p_D1;
			}
			double east = Math.Min(p_D1._East, p_D2._East);
			double north = Math.Min(p_D1._North, p_D2._North);
			double h = Math.Min(p_D1._H, p_D2._H);
			return new CDimension3D(
				east,
				north,
				h,
				Math.Max(p_D1._East + p_D1._EastExtent, p_D2._East + p_D2._EastExtent) - east,
				Math.Max(p_D1._North + p_D1._NorthExtent, p_D2._North + p_D2._NorthExtent) - north,
				Math.Max(p_D1._H + p_D1._HExtent, p_D2._H + p_D2._HExtent) - h);
		}
		#endregion
	}
}
