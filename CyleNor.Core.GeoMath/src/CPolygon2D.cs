using System;
using System.Collections.Generic;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// Polygon in 2D given by its vertices in order; the closing edge from the last to the first
	/// vertex is implied (a repeated first vertex at the end does no harm).
	/// </summary>
	public class CPolygon2D
	{
		private readonly CPoint2D[] _Vertices;

		/// <summary>
		/// Creates a polygon from its vertices.
		/// </summary>
		public CPolygon2D(CPoint2D[] p_Vertices)
		{
			_Vertices = p_Vertices;
		}

		/// <summary>
		/// Returns the area of the polygon (not signed).
		/// </summary>
		public double GetPolygonArea()
		{
			return Math.Abs(PolygonArea(_Vertices));
		}

		/// <summary>
		/// Returns the hatch lines of the polygon: lines in the given direction, the given distance
		/// apart, across the given extent, cut to the inside of the polygon. Each line is an array of
		/// its start and end point.
		/// </summary>
		/// <param name="p_Dimension">Extent to hatch; it must hold the polygon.</param>
		/// <param name="p_Direction">Direction of the hatch lines.</param>
		/// <param name="p_Distance">Distance between the hatch lines.</param>
		public IList<CPoint2D[]> GetHatchLines(CDimension2D p_Dimension, CVector2D p_Direction, double p_Distance)
		{
			List<CPoint2D[]> lines = new List<CPoint2D[]>();
			CVector2D direction = p_Direction.GetNorm();
			CVector2D normal = direction.GetNormal();
			CPoint2D center = p_Dimension.Center;
			double radius = 0.5 * Math.Sqrt(p_Dimension.Width * p_Dimension.Width + p_Dimension.Height * p_Dimension.Height);
			int count = (int)Math.Floor(radius / p_Distance);

			for (int i = -count; i <= count; i++)
			{
				// the hatch line is center + i * distance * normal + t * direction
				CPoint2D origin = new CPoint2D(center, i * p_Distance * normal);
				List<double> crossings = new List<double>();
				for (int j = 0; j < _Vertices.Length; j++)
				{
					CPoint2D p1 = _Vertices[j];
					CPoint2D p2 = _Vertices[(j + 1) % _Vertices.Length];
					double side1 = CVector2D.ScalarProduct(new CVector2D(origin, p1), normal);
					double side2 = CVector2D.ScalarProduct(new CVector2D(origin, p2), normal);
					// an edge counts when its ends lie on different sides; an end on the line counts
					// to the upper side, so a vertex on the line is counted once
					if ((side1 >= 0.0) != (side2 >= 0.0))
					{
						double ratio = side1 / (side1 - side2);
						CPoint2D crossing = new CPoint2D(p1.X + ratio * (p2.X - p1.X), p1.Y + ratio * (p2.Y - p1.Y));
						crossings.Add(CVector2D.ScalarProduct(new CVector2D(origin, crossing), direction));
					}
				}
				crossings.Sort();
				for (int k = 0; k + 1 < crossings.Count; k += 2)
				{
					lines.Add(new CPoint2D[]
					{
						new CPoint2D(origin, crossings[k] * direction),
						new CPoint2D(origin, crossings[k + 1] * direction)
					});
				}
			}
			return lines;
		}

		/// <summary>
		/// Returns the signed area of a polygon (shoelace formula): positive if the vertices run
		/// counterclockwise.
		/// </summary>
		public static double PolygonArea(CPoint2D[] p_Vertices)
		{
			double area = 0.0;
			for (int i = 0; i < p_Vertices.Length; i++)
			{
				CPoint2D p1 = p_Vertices[i];
				CPoint2D p2 = p_Vertices[(i + 1) % p_Vertices.Length];
				area += p1.X * p2.Y - p2.X * p1.Y;
			}
			return area / 2.0;
		}

		/// <summary>
		/// Returns the length of the outline of a polygon, closing edge included.
		/// </summary>
		public static double PolygonOutline(CPoint2D[] p_Vertices)
		{
			double outline = 0.0;
			for (int i = 0; i < p_Vertices.Length; i++)
			{
				outline += p_Vertices[i].GetDistance(p_Vertices[(i + 1) % p_Vertices.Length]);
			}
			return outline;
		}

		/// <summary>
		/// Returns the center of gravity of the polygon's area; for a polygon without area the mean
		/// of its vertices.
		/// </summary>
		public static CPoint2D GetCenter(CPoint2D[] p_Vertices)
		{
			double area = PolygonArea(p_Vertices);
			if (Math.Abs(area) < CMathConstants.SmallValue * CMathConstants.SmallValue)
			{
				double x = 0.0;
				double y = 0.0;
				foreach (CPoint2D vertex in p_Vertices)
				{
					x += vertex.X;
					y += vertex.Y;
				}
				return new CPoint2D(x / p_Vertices.Length, y / p_Vertices.Length);
			}

			double cx = 0.0;
			double cy = 0.0;
			for (int i = 0; i < p_Vertices.Length; i++)
			{
				CPoint2D p1 = p_Vertices[i];
				CPoint2D p2 = p_Vertices[(i + 1) % p_Vertices.Length];
				double cross = p1.X * p2.Y - p2.X * p1.Y;
				cx += (p1.X + p2.X) * cross;
				cy += (p1.Y + p2.Y) * cross;
			}
			return new CPoint2D(cx / (6.0 * area), cy / (6.0 * area));
		}

		/// <summary>
		/// Returns the extent of the vertices; null for no vertices.
		/// </summary>
		public static CDimension2D GetDimension(CPoint2D[] p_Vertices)
		{
			return CGrid.GetPolygonDimension(p_Vertices);
		}
	}
}
