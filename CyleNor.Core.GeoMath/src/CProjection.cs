/*
 * Builds a fixed 3D-to-2D mapping for a plane and can invert it. Planes treated as level use the
 * ground-view transformation. For all other planes the constructor computes, once: a normal flip
 * toward the sensor, a translation that moves a reference point of the plane to the origin, a tilt
 * about the plane's horizontal axis that lays it flat, an in-view rotation and, for nearly level
 * planes, a 2D offset. Transform applies these steps in that order and GetPoint3D undoes them in
 * reverse, so both rely on the constructor setting every field consistently.
 */
using System;
using System.Linq;
using CyleNor.Core.Configuration;

namespace CyleNor.Core.GeoMath
{
	/// <summary>
	/// 3D-2D Projection.
	/// </summary>
	public class CProjection : ITransformation3DTo2D
	{
		/// <summary>
		/// Projektionsebene M-System, die horizontale bzw. vertikale Koordinaten verbindet
		/// </summary>
		private readonly CPlane _Plane;

		/// <summary>
		/// Position from 3D-Projection.
		/// </summary>
		private readonly CModelPoint	_SensorLocation;

		/// <summary>
		/// Look in particular upper bound for ground plot use.
		/// </summary>
		private readonly double _MaxSlopeForGroundView;

		/// <summary>
		/// Rotation axis von Horizontaler Plotter und Anwendungsebene
		/// </summary>
		private readonly CVector			_RotAxisToHorizon;

		/// <summary>
		/// Rotationswinkel von Projektionsebene zu horizontaler Plotterebene 
		/// </summary>
		private readonly double				_RotAngleToHorizon;

		/// <summary>
		/// Rotationswinkel des V-Systems zu x-Achse im mathematischen positiven Sinn
		/// </summary>
		private readonly double				_RotAngleToXAxis;

		/// <summary>
		/// Translation von M-System zu V-System in horizontaler Ebene
		/// </summary>
		private readonly CVector			_Translation;

		/// <summary>
		/// Backward Translation von V-System zu M-System
		/// </summary>
		private readonly CVector			_TranslationBack;

		/// <summary>
		/// Neigungsvektor der Ebene im V-System
		/// </summary>
		private readonly CVector			_Gradient;

		/// <summary>
		/// vector to add or subtract 2D-points to transforme view
		/// </summary>
		private readonly CVector2D _HorizontalCorrection;

		/// <summary>
		/// Transformation used when the projection looks at the ground plane.
		/// </summary>
		private readonly ITransformation3DTo2D _GroundViewProjection;

		/// <summary>
		/// Whether the projection looks at the ground plane.
		/// </summary>
		private readonly bool _IsGroundView;

		/// <summary>
		/// Gets if this projection is almost horizontal.
		/// </summary>
		/// <value>True if the plane is almost horizontal, false if not.</value>
		public bool IsAlmostHorizontal
		{
			// True when GetSlope is within π/60 (3 degrees) of π/2. For example, slope 1.55 gives
			// |1.55 − 1.5708| ≈ 0.021, which is below 0.052. A missing plane gives false.
			get
			{
				if(null == _Plane)
				{
					return false;
				}

				return Math.Abs(_Plane.GetSlope() - (Math.PI / 2.0)) < (Math.PI / 60.0);
			}
		}

		/// <summary>
		/// Plane that represents the projected area.
		/// </summary>
		/// <value>projected plane</value>
		public CPlane Plane 
		{
			get { return _Plane; }
		} //Plane

		/// <summary>
		/// Location of the instrument projecting the plane.
		/// </summary>
		public CModelPoint SensorLocation
		{
			get { return _SensorLocation; }
		} //SensorLocation

			/// <summary>
		/// Constructor with default values.
		/// </summary>
		/// <param name="p_Plane">the plane used for 3dD2 projection</param>
		public CProjection(CPlane p_Plane) : this(p_Plane, null)
		{
		} // constructor

		/// <summary>
		/// Constructor with default values.
		/// </summary>
		/// <param name="p_Plane">the plane used for 3dD2 projection</param>
		/// <param name="p_SensorLocation">instrument position</param>
		public CProjection(CPlane p_Plane, CModelPoint p_SensorLocation) : this(p_Plane, p_SensorLocation, -1.0)
		{
		} //constructor

		/// <summary>
		/// Main constructor.
		/// </summary>
		/// <param name="p_Plane">the plane used for 3dD2 projection</param>
		/// <param name="p_SensorLocation">instrument position</param>
		/// <param name="p_MaxSlopeForGroundView">if 0.0, then no look in particular, if positive, then the max. angle in radian, otherwise any plane is a looking in particular</param>
		public CProjection(CPlane p_Plane, CModelPoint p_SensorLocation, double p_MaxSlopeForGroundView) : base()
		{
			//Calculation of plane projection parameters

			_Plane								= (CPlane) p_Plane.Clone();
			_SensorLocation						= p_SensorLocation;
			// The shorter constructors pass -1.0 here, so by default IsHorizontal alone decides
			// ground view.
			_MaxSlopeForGroundView			= p_MaxSlopeForGroundView;
			_HorizontalCorrection			= new CVector2D(0.0, 0.0);
			// On the ground-view path the rotation and translation fields keep their default
			// values, and only the ground-view transformation is used.
			_IsGroundView						= CheckIsGroundView();

			if (_IsGroundView)
			{
				_GroundViewProjection			= CTransformationToGroundView.Default;

				return;
			}

			double	planeDirection = 1.0;	//vertical direction of the plane
			// Ensure the plane containing the plot is pointing towards the viewer.  
			if(null != _SensorLocation)
			{
				CModelPoint		point			= _Plane.GetPointProjection(_SensorLocation);
				CVector			vector			= new CVector(point, _SensorLocation);

				// Takes the sign of the dot product between the normal and the vector from the
				// sensor's foot point to the sensor. It is +1 on the normal's side, -1 on the
				// other side and 0 on the plane; at -1 the normal and distance are negated so the
				// normal faces the sensor.
				planeDirection					= Math.Sign(CVector.ScalarProduct(vector, _Plane.Normal));

				// When the sign is 0 the normal is left as it is, because scaling by 0 would leave
				// a zero normal.
				if(Math.Abs(planeDirection) > 1e-5)
				{
					_Plane.Normal				= _Plane.Normal*planeDirection;
					_Plane.Distance				= _Plane.Distance * planeDirection;
				}
			}

								
			// Projektion: Drehung der Normale des Plots in Vertikale

			CModelPoint		planeRef1				= CModelPoint.Origin;			//Ursprung
			CVector			vecRotVertNormal		= new CVector(0.0, 0.0, 1.0);	//Normale der vertikalen Ebene
			CPlane			vertPlane				= new CPlane(
				planeRef1,
				vecRotVertNormal
				);										// virtuelle vertikale Ebene

			// Up × normal is horizontal and perpendicular to the normal, so it lies in the plane;
			// rotating about its unit vector tilts the plane into the level.
			CVector		vecVertPlaneRotAxis		= CVector.CrossProduct(vertPlane.Normal, _Plane.Normal);	
			_RotAxisToHorizon					= vecVertPlaneRotAxis * (1.0/vecVertPlaneRotAxis.Length);

			// Bestimmung der Rotation um X-Achse (Seitenrotation)

			CVector			vecHorPlaneRefPoint	= new CVector(0.0, 1.0, 0.0);	// Normale der horizontalen x-Projektionsebene
			CPlane			horProjPlane		= new CPlane(
				planeRef1,
				vecHorPlaneRefPoint);						// virtuelle horizontale Ebene die X fixiert

			// The reference point is where the plane meets both H=0 and N=0, and the translation
			// moves it to the origin. If there is no such point (null), or it lies 100000 or more
			// away horizontally, the plane E=0 is used instead.
			CModelPoint	planeRef2			= _Plane.Intersection(vertPlane, horProjPlane);

			if (planeRef2 is CModelPoint && Math.Abs(planeRef2.GetHorDist(planeRef1)) < 100000.0)
			{
				_Translation					= new CVector(planeRef2, planeRef1);
			}
			else
			{
				CVector		vecAppPlaneRefPoint = new CVector(1.0, 0.0, 0.0);	// Normale der horizontalen y-Projektionsebene
				CPlane		horProjPlane2		= new CPlane(planeRef1, vecAppPlaneRefPoint);	// virtuelle horizontale Ebene die y fixiert
				CModelPoint	planeRef3			= _Plane.Intersection(vertPlane, horProjPlane2);

				_Translation					= new CVector(planeRef3, planeRef1);	
			}																					
			// Stored negated once so that GetPoint3D can undo the translation.
			_TranslationBack					= -1.0 * _Translation;								
	
			_Gradient							= _Plane.GetGradient();								
			CVector		horizVec			= new CVector(_Gradient.DeltaEast, _Gradient.DeltaNorth, 0.0);

			// A gradient with almost no horizontal part takes fixed angles: tilt -π/2, and an
			// in-view angle equal to the normal's direction plus π/2, so normal (0, 1, 0) gives π.
			// This path returns early, so no horizontal correction is set.
			if (horizVec.Length < .00001 /* 0.5 mm per m */)
			{
				_RotAngleToHorizon				= -Math.PI/2.0;
				_RotAngleToXAxis				= Math.Atan2(_Plane.Normal.DeltaNorth, _Plane.Normal.DeltaEast) + Math.PI/2.0;

				return;
			}
			else
			{
				CPlane			vertPlaneRot	= new CPlane(planeRef1, _RotAxisToHorizon);			

				// The tilt is the angle from the gradient to its horizontal part, measured
				// perpendicular to the rotation axis. Unless planeDirection is negative or the
				// plane is almost horizontal, π is added to it and the in-view angle subtracts π/2
				// instead of adding it.
				if (planeDirection < 0.0 || IsAlmostHorizontal)
				{
					_RotAngleToHorizon			= CAngle.NormalRelative(vertPlaneRot.GetVectorAngle(_Gradient, horizVec));
					// The tilt must be stored before this call, because the almost-horizontal path
					// of GetRotAngleToXAxis rotates points by it.
					_RotAngleToXAxis			= GetRotAngleToXAxis() + Math.PI/2.0;
				}
				else
				{
					_RotAngleToHorizon			= CAngle.NormalRelative(vertPlaneRot.GetVectorAngle(_Gradient, horizVec) + Math.PI);
					_RotAngleToXAxis			= GetRotAngleToXAxis() - Math.PI/2.0;
				}

				// A positive tilt on a plane that is not almost horizontal is shifted by -π, and
				// the in-view angle is shifted with it so that the two stay consistent.
				if (!IsAlmostHorizontal && _RotAngleToHorizon > 0)
				{
					//calculate the angle such that the normal of the angle points into the viewing direction
					_RotAngleToHorizon						-= Math.PI;
					_RotAngleToXAxis						-= Math.PI;
				}
			}

			//determine horizontal correction
			if(IsAlmostHorizontal)
			{
				// Runs after all angles are set and while the correction is still zero, so
				// FirstPoint's uncorrected image is measured. Storing its negation makes Transform
				// map FirstPoint to (0, 0).
				CPoint2D	firstPoint2D	= this.Transform(CModelPoint.FirstPoint);

				this._HorizontalCorrection	= new CVector2D(-firstPoint2D.X, -firstPoint2D.Y);
			}
		}

		/// <summary>
		/// Determine the rotation angle of the projection to the x axis.
		/// </summary>
		/// <returns>rotation angle in radian</returns>
		private double GetRotAngleToXAxis()
		{
			double angle;

			// Uses the direction of the gradient's horizontal part; for example gradient (E 0, N
			// 1) gives π/2.
			if (!IsAlmostHorizontal)
			{
				CVector horizVec							= new CVector(_Gradient.DeltaEast, _Gradient.DeltaNorth, 0.0);
				angle	= Math.Atan2(horizVec.DeltaNorth, horizVec.DeltaEast);
			}
			else // handling of almost horizontal planes 
			{
				// A unit step east from FirstPoint is projected, translated and tilted as
				// Transform does. The direction of the result, minus π/2, is the angle.
				CVector worldX				= new CVector(1.0, 0.0, 0.0);
				CModelPoint p1Projected		= _Plane.GetPointProjection(CModelPoint.FirstPoint);
				CModelPoint p2Projected		= _Plane.GetPointProjection(new CModelPoint(CModelPoint.FirstPoint, worldX));
				CModelPoint p1ProjectedTrans= new CModelPoint(p1Projected, this._Translation);
				CModelPoint p2ProjectedTrans= new CModelPoint(p2Projected, this._Translation);
				CModelPoint p1Rotated		= _RotAxisToHorizon.RotatePoint(p1ProjectedTrans, _RotAngleToHorizon);
				CModelPoint p2Rotated		= _RotAxisToHorizon.RotatePoint(p2ProjectedTrans, _RotAngleToHorizon);
				CVector horizontalX			= new CVector(p1Rotated, p2Rotated);		
				angle = Math.Atan2(horizontalX.DeltaNorth, horizontalX.DeltaEast) - Math.PI/2.0;
			}

			return angle;
		}

		/// <summary>
		/// whether or not this plane is the ground view
		/// </summary>
		public bool IsGroundView
		{
			get	{ return _IsGroundView; }
		}

		/// <summary>
		/// Check if the projection is actually looking at the ground plane.
		/// </summary>
		/// <returns>True if the projection is in ground view mode, false if not.</returns>
		private bool CheckIsGroundView()
		{
			// No plane counts as ground view. A negative limit defers to IsHorizontal; otherwise
			// the slope must be within |limit| of π/2, so limit 0.0 never qualifies. With limit
			// 0.1 and slope 1.5, |1.5708 − 1.5| ≈ 0.071 is below 0.1, so the plane is ground view.
			if(null == _Plane)
			{
				return true;
			}

			if(_MaxSlopeForGroundView < 0.0)
			{
				return _Plane.IsHorizontal;
			} //if no "look in particular" test
			else
			{
				return Math.Abs(Math.PI/2.0 - _Plane.GetSlope()) < Math.Abs(_MaxSlopeForGroundView);
			} //if "look in particular" test
		} //CheckIsGroundView()

		/// <summary>
		/// Transforms a 3D point onto 2D point.
		/// </summary>
		public CPoint2D Transform(CModelPoint p_Point)
		{
			if(_IsGroundView)
			{
				return _GroundViewProjection.Transform(p_Point);
			} //if ground view

			//Projektion auf Ebene
			CModelPoint       projectionPoint    = _Plane.GetPointProjection(p_Point);
			//Veschiebung nach Vi-System
			CModelPoint       transPoint		    = new CModelPoint(projectionPoint, _Translation);
			//Rotation um Seitenachse
			CModelPoint       rotPoint		    = _RotAxisToHorizon.RotatePoint(transPoint, _RotAngleToHorizon);
			// After the tilt the plane lies level, so the height is dropped and east/north become
			// X/Y before the in-view rotation and the correction.
			CPoint2D pointOnScreen	= new CPoint2D(rotPoint.East, rotPoint.North);
			//Rotation auf X-Achse
			CPoint2D          pointInWindow		= pointOnScreen.Rotate(-_RotAngleToXAxis);

			return new CPoint2D(pointInWindow, this._HorizontalCorrection);
		} //Transform()

		/// <summary>
		/// Gets a reference model point for a 2d point on the 3d plane 
		/// </summary>
		/// <param name="p_Point">2d point in screen coordinates</param>
		/// <returns>the according 3d model point</returns>
		public CModelPoint GetPoint3D(CPoint2D p_Point)
		{
			if (null != p_Point)
			{
				// Ground view maps X/Y directly to east/north and takes -_Plane.Distance as the
				// height.
				if(_IsGroundView)
				{
					return new CModelPoint(p_Point.X, p_Point.Y, -_Plane.Distance);
				}

				// Undoes Transform in reverse order: removes the correction, rotates back, sets
				// height 0 on the level plane, untilts by the negated angle and translates back.
				CPoint2D	temp1				= new CPoint2D(p_Point, -_HorizontalCorrection);
				CPoint2D	pointOnInstrument	= temp1.Rotate(_RotAngleToXAxis);
				CModelPoint	temp2				= new CModelPoint(pointOnInstrument.X, pointOnInstrument.Y, 0.0);
				CModelPoint	temp3				= _RotAxisToHorizon.RotatePoint(temp2, -_RotAngleToHorizon);

				return new CModelPoint(temp3, _TranslationBack);
			} //if p_Point != null
			else
			{
				return null;
			} //else invalid point reference
		} //GetPoint3D()

		/// <summary>
		/// Gets the reference model points for the given 2d points on the 3d plane.
		/// </summary>
		/// <param name="p_Points">2d points in screen coordinates.</param>
		/// <returns>The according 3d model points.</returns>
		public CModelPoint[] GetPoints3D(CPoint2D[] p_Points)
		{
			// Keeps the order and length of the input, and null entries give null. A null array
			// fails when Length is read.
			CModelPoint[] points3D	= new CModelPoint[p_Points.Length];

			for(int i=0; i<p_Points.Length; i++)
			{
				points3D[i] = this.GetPoint3D(p_Points[i]);
			}

			return points3D;
		}
	
		/// <summary>
		/// Hoehenunterschied zw. projizierten Punkt und Punkt
		/// </summary>
		public double GetDistance(CModelPoint p_Point)
		{
			// Returns NaN when no plane is held.
			return _Plane!=null ? _Plane.GetDistance(p_Point) : double.NaN;
		}

		/// <summary>
		/// Determines if the given point is whithin the projection.
		/// </summary>
		/// <param name="p_Point">3D Point to check that is given in projection coordinate system.</param>
		/// <returns>true if the point is in projection, false if not.</returns>
		public bool IsInProjection(CModelPoint p_Point)
		{
			// Every point is accepted, so this projection has no bounds.
			return true;
		}

		/// <summary>
		/// Check if the given other transformation represents the same transformation.
		/// </summary>
		/// <param name="p_Other">Transformation to check.</param>
		/// <returns>true, if the other transformation represents the same transformation, false if not.</returns>
		public bool IsSame(ITransformation3DTo2D p_Other)
		{
			CProjection other = p_Other as CProjection;

			// Only another CProjection can match.
			if (null == other)
			{
				return false;
			}

			// The doubles are compared with == and no tolerance, so the angles must match exactly.
			bool isSame =
				this._RotAxisToHorizon == other._RotAxisToHorizon &&
				this._RotAngleToHorizon == other._RotAngleToHorizon &&
				this._RotAngleToXAxis == other._RotAngleToXAxis &&
				this._Translation == other._Translation &&
				this._Gradient == other._Gradient &&
				this._HorizontalCorrection == other._HorizontalCorrection &&
				this._SensorLocation == other._SensorLocation;

			return isSame;
		}

		/// <summary>
		/// Set the overview mode to the given status. Empty implementation.
		/// </summary>
		/// <param name="p_Overview">true for overview activation, false for overview deactivation.</param>
		public void SetOverviewMode(bool p_Overview)
		{
		}
	} // CProjection
} // namespace CyleNor.Core.GeoMath
