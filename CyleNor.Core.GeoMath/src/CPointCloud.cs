/*
 * Base for point clouds that derived classes project to 2D points, lines, circles and bounds for a
 * given surface polygon, base point and orientation. Its virtual defaults apply no origin shift,
 * give an empty origin, search the whole cloud and start from the active point. GetNextGridPoint
 * steps from a 2D base point to the nearest candidate inside the quarter-circle for a scroll
 * direction, then maps that point back to 3D through the projection.
 */
using System;
using System.Collections.Generic;

namespace CyleNor.Core.GeoMath
{
	public abstract class CPointCloud : CIdentifiedObject
	{
		public abstract CPoint2D[] GetPoints2D (CPoint2D[] p_SurfacePolygon,
		                                        CDimension2D p_ReferenceDimension,
		                                        CPoint2D p_Basepoint,
		                                        double p_Orientation);
		
		public abstract List<CImportedLine> GetLines2D (CPoint2D[] p_SurfacePolygon,
		                                                CPoint2D p_Basepoint,
		                                                double p_Orientation);
		
		public abstract List<CImportedCircle> GetCircles2D (CPoint2D[] p_SurfacePolygon,
		                                                    CPoint2D p_Basepoint,
		                                                    double p_Orientation);
		
		public abstract CDimension2D GetDimension2D (CPoint2D[] p_SurfacePolygon,
		                                             CDimension2D p_ReferenceDimension,
		                                             CPoint2D p_Basepoint,
		                                             double p_Orientation);
		
		public abstract int GetPointCount ();
		
		public abstract CDimension2D GetDimension ();
		
		
		public virtual bool MoveOrigin (double p_Dx, double p_Dy)
		{
			return false;
		}
		
		
		public virtual CPoint2D GetCloudOrigin ()
		{
			return CPoint2D.Empty;
		}
		
		
		/// <summary>
		/// Overrides may narrow the candidates that GetNextGridPoint searches; the default returns
		/// the cloud unchanged.
		/// </summary>
		protected virtual CPoint2D[] GetNearGridPoints (CPoint2D p_Basepoint, CPoint2D[] p_PointCloud)
		{
			return p_PointCloud;
		}
		
		public virtual CModelPoint GetFirstBasePoint (CProjection p_Projection, CModelPoint p_ActivePoint, CDimension2D p_Dimension)
		{
			return p_ActivePoint;
		}
		
		
		public virtual CModelPoint GetNextGridPoint (CPoint2D p_BasePoint2D,
		                                             EScrollDirection p_SearchDirection,
		                                             ITransformation3DTo2D p_Projection,
		                                             CPoint2D[] p_PointCloud)
		{
			// This stays null when no candidate falls in the sector, and the method then returns
			// null; otherwise p_Projection must be a CProjection or the cast throws.
			CPoint2D nextPoint = null;
			double shortestDistance = Double.MaxValue;
			
			CPoint2D[] grids = GetNearGridPoints (p_BasePoint2D, p_PointCloud);
			
			foreach (var grid in grids)
			{
				// Skips null entries and any point that coincides with the base by the 1e-6 test.
				if (grid == null || grid.IsInCircleSquareRadius (p_BasePoint2D, 1e-6))
				{
					continue;
				}
				
				// Angle at the base point between the +X direction and the candidate; the sectors
				// below classify this value.
				var angle = p_BasePoint2D.GetAngle (new CPoint2D (p_BasePoint2D.X + 1, p_BasePoint2D.Y), grid);
				
				var distance = grid.GetDistance (p_BasePoint2D);
				
				// Each direction takes a 90° sector that is closed at one edge only, e.g. Right is
				// [-π/4, π/4); the strict < keeps the first of equally near points.
				switch (p_SearchDirection)
				{
					case EScrollDirection.Up:
						if (angle >= Math.PI / 4 &&
						    angle < Math.PI * 3 / 4 &&
						    distance < shortestDistance)
						{
							nextPoint = grid;
							shortestDistance = distance;
						}
						
						break;
					
					case EScrollDirection.Down:
						if (angle >= -Math.PI * 3 / 4 &&
						    angle < -Math.PI / 4 &&
						    distance < shortestDistance)
						{
							nextPoint = grid;
							shortestDistance = distance;
						}
						
						break;
					
					case EScrollDirection.Left:
						if ((angle >= Math.PI * 3 / 4 || angle < -Math.PI * 3 / 4) &&
						    distance < shortestDistance)
						{
							nextPoint = grid;
							shortestDistance = distance;
						}
						
						break;
					
					case EScrollDirection.Right:
						if (angle >= -Math.PI / 4 &&
						    angle < Math.PI / 4 &&
						    distance < shortestDistance)
						{
							nextPoint = grid;
							shortestDistance = distance;
						}
						
						break;
				}
			}
			
			// Transform to original 3D
			return nextPoint == null ? null : ((CProjection)p_Projection).GetPoint3D (nextPoint);
		}
		
		
		public virtual object Clone ()
		{
			// Shallow copy: reference fields are shared between the original and the clone.
			return MemberwiseClone ();
		}
	}
}
