/*
 * Maps 3D model points of a scan area to 2D by passing them to one of two inner projections,
 * chosen from the scan plane's orientation. Horizontal planes use the ground-view transformation,
 * and vertical and tilted planes use an unfold projection built from the area's dimension. The
 * mode is read everywhere from whether _HorizontalProjection is non-null, so the constructor and
 * UpdateScanDimension always set exactly one of the two inner projections. Transform,
 * IsInProjection and IsSame branch on that mode. Overview mode, set through SetOverviewMode, makes
 * IsInProjection accept every point.
 */
using System;
using System.Linq;
using System.Drawing;
using CyleNor.Core.Platform;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// 3D to 2D projection for scan areas.
	/// </summary>
	public class CScanProjection : ITransformation3DTo2D
	{
		/// <summary>
		/// 3-dimensional projection plane that shall be mapped into 2D.
		/// </summary>
		private readonly CPlane _Plane;

		/// <summary>
		/// Location of the instrument.
		/// </summary>
		private readonly CModelPoint _SensorLocation;

		/// <summary>
		/// Depth of the missing band that is not filled by the scan.
		/// </summary>
		private readonly double _BandDepth;

		/// <summary>
		/// Unfold projection for vertical scan areas.
		/// </summary>
		private CUnfoldProjection _VerticalProjection;

		/// <summary>
		/// Transformation to ground view for horizontal scan areas.
		/// If this is not null, the scan area is horizontal.
		/// </summary>
		private CTransformationToGroundView _HorizontalProjection;

		/// <summary>
		/// overview mode
		/// </summary>
		private bool _Overview;

		/// <summary>
		/// Property that tells whether the scan area is horizontal or not.
		/// </summary>
		public bool IsGroundView
		{
			get { return null != _HorizontalProjection; }
		}

		/// <summary>
		/// Dimension of the scan area.
		/// </summary>
		private CDimension3D _Dimension;

		/// <summary>
		/// Standard constructor.
		/// </summary>
		/// <param name="p_Plane">Projection plane of the scan area.</param>
		/// <param name="p_SensorLocation">Location of the instrument the scan was performed with.</param>
		/// <param name="p_Dimension">Dimension of the scan area.</param>
		/// <param name="p_BandDepth">Depth of the band the instrument can't measure in its own projection plane. This band has to be filled by another instrument measuring in horizontal direction.</param>
		public CScanProjection(CPlane p_Plane, CModelPoint p_SensorLocation, CDimension3D p_Dimension, double p_BandDepth)
		{
			_Plane = p_Plane;
			_SensorLocation = p_SensorLocation;
			_BandDepth = p_BandDepth;

			// A horizontal plane needs no dimension, so on this path the given dimension is not
			// recorded. Other planes go through UpdateScanDimension, which builds the unfold
			// projection from the accumulated dimension.
			if (_Plane.IsHorizontal)
			{
				_HorizontalProjection = CTransformationToGroundView.Default;
				_VerticalProjection = null;
			} //if horizontal
			else
			{
				UpdateScanDimension(p_Dimension);
			} //else not horizontal
		} //constructor

		/// <summary>
		/// To add a scan area to the projection it's dimensions have to be given.
		/// </summary>
		/// <param name="p_Dimension">Dimension of the area to add.</param>
		public void UpdateScanDimension(CDimension3D p_Dimension)
		{
			// The new area is merged into the running dimension with the type's + operator, and
			// the projection is rebuilt from that result on every call. Nothing is rebuilt when
			// the result is null.
			_Dimension += p_Dimension;

			if (null != _Dimension)
			{
				if (_Plane.IsHorizontal)
				{
					_VerticalProjection = null;
					_HorizontalProjection = CTransformationToGroundView.Default;
				}
				else if (_Plane.IsVertical)
				{
					_VerticalProjection = CalcUnfoldProjection(_Plane);
					_HorizontalProjection = null;
				}
				else //construct an auxiliary plane that mirrors the tilted non-vertical plane
				{
					// A tilted plane is unfolded through a vertical plane that passes through the
					// area's center. Its normal is the tilted normal's horizontal part:
					// normal (E 1, N 0, H 0.5) gives (1, 0, 0), a plane running
					// north-south.
					CVector vecProjNormal = _Plane.Normal;
					CVector vecVerticalNormal = new CVector(vecProjNormal.DeltaEast, vecProjNormal.DeltaNorth, 0.0);
					CPlane vertProjectionPlane = new CPlane(_Dimension.Center, vecVerticalNormal);
					_VerticalProjection = CalcUnfoldProjection(vertProjectionPlane);
					_HorizontalProjection = null;
				}
			}
		}

		/// <summary>
		/// To to a vertical unfold projection the dimensions of the dimension set must be known and the proper corner points to expand along the plane must be determined.
		/// </summary>
		/// <param name="p_VerticalPlane">Reference plane that is assumed to be vertical. If it is not, unfolding will not work properly.</param>
		/// <returns>Vertical unfold projection that is based on the given reference plane.</returns>
		private CUnfoldProjection CalcUnfoldProjection(CPlane p_VerticalPlane)
		{
			CModelPoint projectionRef1;
			CModelPoint projectionRef2;
			// Picks two opposite corners of the area's footprint. When the normal's east and north
			// parts share a sign, as with normal (1, 1, 0), the corners (East, North+NorthExtent)
			// and (East+EastExtent, North) are used; otherwise the other diagonal is used.
			if (p_VerticalPlane.Normal.DeltaNorth * p_VerticalPlane.Normal.DeltaEast > 0.0)
			{
				projectionRef1 = new CModelPoint(
					_Dimension.East,
					_Dimension.North + _Dimension.NorthExtent,
					0.0); //the height doesn't play any role here, because the plane will be mapped onto the hold plane's point anyway
				projectionRef2 = new CModelPoint(
					_Dimension.East + _Dimension.EastExtent,
					_Dimension.North,
					0.0); //the height doesn't play any role here, because the plane will be mapped onto the hold plane's point anyway				
			}
			else
			{
				projectionRef1 = new CModelPoint(
					_Dimension.East,
					_Dimension.North,
					0.0); //the height doesn't play any role here, because the plane will be mapped onto the hold plane's point anyway
				projectionRef2 = new CModelPoint(
					_Dimension.East + _Dimension.EastExtent,
					_Dimension.North + _Dimension.NorthExtent,
					0.0); //the height doesn't play any role here, because the plane will be mapped onto the hold plane's point anyway
			}

			// Both corners are dropped onto the reference plane, so the unfold projection is
			// anchored on points that lie in it.
			projectionRef1 = p_VerticalPlane.GetPointProjection(projectionRef1);
			projectionRef2 = p_VerticalPlane.GetPointProjection(projectionRef2);
			//Problem: points in first to columns could exactly be on a plane running south north
			//This leads to the problem that both points are at the same place in the projection
			//To prevent this a new projection reference will be selected
			if (projectionRef1.IsSamePoint(projectionRef2))
			{
				CVector projectionVector = CVector.CrossProduct(_Plane.Normal, new CVector(0.0, 0.0, 1.0));
				projectionRef2.East += projectionVector.DeltaEast;
				projectionRef2.North += projectionVector.DeltaNorth;
			}

			// The same band depth is passed for both band arguments, together with the sensor
			// location.
			return new CUnfoldProjection(projectionRef1, projectionRef2, _SensorLocation, _BandDepth, _BandDepth);
		}

		/// <summary>
		/// Transform the given point to the projection plane (either hold level or the plane from outside).
		/// </summary>
		/// <param name="p_Point">Point that is in world coordinate system.</param>
		/// <returns>The same points in projection coordinates.</returns>
		public CPoint2D Transform(CModelPoint p_Point)
		{
			if (IsGroundView)
			{
				return _HorizontalProjection.Transform(p_Point);
			} //if is ground view
			else
			{
				return _VerticalProjection.Transform(p_Point);
			} //else not ground view
		} //Transform()

		/// <summary>
		/// Determines if the given point is whithin the projection.
		/// </summary>
		/// <param name="p_Point">3D Point to check that is given in projection coordinate system.</param>
		/// <returns>true if the point is in projection, false if not.</returns>
		public bool IsInProjection(CModelPoint p_Point)
		{
			// Overview mode accepts every point before any geometry check is made.
			if (_Overview)
			{
				return true;
			}

			// In ground view a point counts when |H + Distance·Normal.H| is strictly below the
			// band depth. With normal (0,0,1), Distance -10 and band 0.5, H 10.3 gives 0.3 and is
			// inside, while H 10.5 gives 0.5 and is outside.
			if (IsGroundView)
			{
				// vertical distance of the point from the projection plane must be within the band depth
				return Math.Abs(p_Point.H + _Plane.Distance * _Plane.Normal.DeltaH) < _BandDepth;
			}
			else
			{
				return _VerticalProjection.IsInProjection(p_Point);
			}
		}

		/// <summary>
		/// Check if the given other transformation represents the same transformation.
		/// </summary>
		/// <param name="p_Other">Transformation to check.</param>
		/// <returns>true, if the other transformation represents the same transformation, false if not.</returns>
		public bool IsSame(ITransformation3DTo2D p_Other)
		{
			CScanProjection scanOther = p_Other as CScanProjection;

			// Only another CScanProjection can match; any other type, or null, gives false.
			if (null == scanOther)
			{
				return false;
			}

			// The comparison goes to this instance's active inner projection, which receives the
			// other scan projection's inner projection of the same mode.
			if (!IsGroundView)
			{
				return _VerticalProjection.IsSame(scanOther._VerticalProjection);
			}
			else
			{
				return _HorizontalProjection.IsSame(scanOther._HorizontalProjection);
			}
		}

		/// <summary>
		/// Set the overview mode to the given status.
		/// </summary>
		/// <param name="p_Overview">true for overview activation, false for overview deactivation.</param>
		public void SetOverviewMode(bool p_Overview)
		{
			_Overview = p_Overview;
		}
	} //CScanProjection
} //CyleNor.Core.GeoMath
