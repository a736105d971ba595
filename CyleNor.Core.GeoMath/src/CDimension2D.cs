using System;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Axis parallel rectangle (extent) in 2D: Left and Bottom are its smallest X and Y, Width and
	/// Height its extents, so Right = Left + Width and Top = Bottom + Height (Y grows upwards).
	/// The + operator unites two extents, a null operand counts as empty.
	/// </summary>
	public class CDimension2D
	{
		#region Variables
		private double _Left;
		private double _Bottom;
		private double _Width;
		private double _Height;
		#endregion

		#region Properties
		/// <summary>
		/// Smallest X
		/// </summary>
		public double Left
		{
			get { return _Left; }
			set { _Left = value; }
		}

		/// <summary>
		/// Smallest Y
		/// </summary>
		public double Bottom
		{
			get { return _Bottom; }
			set { _Bottom = value; }
		}

		/// <summary>
		/// Extent in X
		/// </summary>
		public double Width
		{
			get { return _Width; }
			set { _Width = value; }
		}

		/// <summary>
		/// Extent in Y
		/// </summary>
		public double Height
		{
			get { return _Height; }
			set { _Height = value; }
		}

		/// <summary>
		/// Greatest X
		/// </summary>
		public double Right
		{
			get { return _Left + _Width; }
		}

		/// <summary>
		/// Greatest Y
		/// </summary>
		public double Top
		{
			get { return _Bottom + _Height; }
		}

		/// <summary>
		/// Center of the rectangle
		/// </summary>
		public CPoint2D Center
		{
			get { return new CPoint2D(_Left + _Width / 2.0, _Bottom + _Height / 2.0); }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a dimension from its lower left corner and its extents.
		/// </summary>
		public CDimension2D(double p_Left, double p_Bottom, double p_Width, double p_Height)
		{
			_Left = p_Left;
			_Bottom = p_Bottom;
			_Width = p_Width;
			_Height = p_Height;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Returns the smallest dimension centered on the given point that holds the given one;
		/// null if one of them is missing.
		/// </summary>
		public static CDimension2D CreateCenteredDimension(CDimension2D p_Dimension, CPoint2D p_Center)
		{
			if (p_Dimension == null || p_Center == null)
			{
				return null;
			}
			double halfWidth = Math.Max(Math.Abs(p_Center.X - p_Dimension.Left), Math.Abs(p_Dimension.Right - p_Center.X));
			double halfHeight = Math.Max(Math.Abs(p_Center.Y - p_Dimension.Bottom), Math.Abs(p_Dimension.Top - p_Center.Y));
			return new CDimension2D(p_Center.X - halfWidth, p_Center.Y - halfHeight, 2.0 * halfWidth, 2.0 * halfHeight);
		}

		/// <summary>
		/// Returns the smallest dimension horizontally centered on the given X that holds the given
		/// one; null if the dimension is missing.
		/// </summary>
		public static CDimension2D CreateHorCenteredDimension(CDimension2D p_Dimension, double p_CenterX)
		{
			if (p_Dimension == null)
			{
				return null;
			}
			double halfWidth = Math.Max(Math.Abs(p_CenterX - p_Dimension.Left), Math.Abs(p_Dimension.Right - p_CenterX));
			return new CDimension2D(p_CenterX - halfWidth, p_Dimension.Bottom, 2.0 * halfWidth, p_Dimension.Height);
		}

		/// <summary>
		/// Returns this dimension extended by the given amounts: positive values move the right or
		/// top side outwards, negative values the left or bottom side.
		/// </summary>
		public CDimension2D Extend(double p_Dx, double p_Dy)
		{
			CDimension2D result = Clone();
			if (p_Dx < 0)
			{
				result._Left += p_Dx;
			}
			result._Width += Math.Abs(p_Dx);
			if (p_Dy < 0)
			{
				result._Bottom += p_Dy;
			}
			result._Height += Math.Abs(p_Dy);
			return result;
		}

		/// <summary>
		/// Checks whether a point lies within the rectangle (borders included).
		/// </summary>
		public bool Contains(CPoint2D p_Point)
		{
			return p_Point.X >= _Left && p_Point.X <= Right && p_Point.Y >= _Bottom && p_Point.Y <= Top;
		}

		/// <summary>
		/// Returns the corners clockwise: top left, top right, bottom right, bottom left.
		/// </summary>
		public CPoint2D[] GetVertices()
		{
			return new CPoint2D[]
			{
				new CPoint2D(_Left, Top),
				new CPoint2D(Right, Top),
				new CPoint2D(Right, _Bottom),
				new CPoint2D(_Left, _Bottom)
			};
		}

		/// <summary>
		/// Compares two dimensions with a tolerance of 1E-05 on each value.
		/// </summary>
		public bool IsSame(CDimension2D p_Dimension)
		{
			return p_Dimension != null
				&& Math.Abs(_Left - p_Dimension._Left) < CMathConstants.SmallValue
				&& Math.Abs(_Bottom - p_Dimension._Bottom) < CMathConstants.SmallValue
				&& Math.Abs(_Width - p_Dimension._Width) < CMathConstants.SmallValue
				&& Math.Abs(_Height - p_Dimension._Height) < CMathConstants.SmallValue;
		}

		/// <summary>
		/// Creates a copy of this dimension.
		/// </summary>
		public CDimension2D Clone()
		{
			return new CDimension2D(_Left, _Bottom, _Width, _Height);
		}
		#endregion

		#region Operators
		/// <summary>
		/// Returns the smallest dimension holding both; a null operand counts as empty.
		/// </summary>
		public static CDimension2D operator +(CDimension2D p_D1, CDimension2D p_D2)
		{
			if (p_D1 == null)
			{
				return p_D2 == null ? null : p_D2.Clone();
			}
			if (p_D2 == null)
			{
				return p_D1.Clone();
			}
			double left = Math.Min(p_D1._Left, p_D2._Left);
			double bottom = Math.Min(p_D1._Bottom, p_D2._Bottom);
			return new CDimension2D(left, bottom, Math.Max(p_D1.Right, p_D2.Right) - left, Math.Max(p_D1.Top, p_D2.Top) - bottom);
		}
		#endregion
	}
}
