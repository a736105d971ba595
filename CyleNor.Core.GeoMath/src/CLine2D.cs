/*
 * Represents an infinite 2D line in implicit form A·x + B·y + C = 0. It can be built from an angle
 * and a point, from two points, from a point and a vector, or by least-squares regression.
 * Non-vertical lines get B = 1 and vertical ones A = 1, B = 0, and the queries test A or B against
 * 1E-5 to detect horizontal and vertical lines. Distances, axis lookups, angle, parallelism,
 * intersection and derived lines all work on these three coefficients.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.GeoMath {
	public class CLine2D {

		#region Attributes

		protected double _A;

		protected double _B;

		protected double _C;

		#endregion

        #region ConstructionDestruction

        /// <summary>
        /// Angles above 2π are rejected. An angle within 1E-5 of π/2 gives the vertical x = P.X.
        /// Otherwise A = -tan(angle) and B = 1, i.e. y = tan(angle)·x + c. Example: π/4 through
        /// (1,0) gives -x + y + 1 = 0.
        /// </summary>
        private void Initialize(double p_Angle, CPoint2D p_Point) {
            if(p_Angle > CMathConstants.Pi2) {
                throw new ExceptionInvalidParameter("CyleNor.Core.GeoMath", 10503u);
            }
            if(Math.Abs(p_Angle - CMathConstants.PiHalf) < 1E-5) {
                _A = 1;
                _B = 0;
                _C = -p_Point.X;
            } else {
                _A = -Math.Tan(p_Angle);
                _B = 1;
                _C = -_A * p_Point.X - _B * p_Point.Y;
            }
        }

        public CLine2D(double p_Angle, CPoint2D p_Point) {
            Initialize(p_Angle, p_Point);
		}

		public CLine2D(CPoint2D p_Point1, CPoint2D p_Point2) {
            if(CPoint2D.AreSamePoints(p_Point1, p_Point2)) {
                throw new ExceptionInvalidParameter("CyleNor.Core.GeoMath", 10503u);
            }
            // Vertical and horizontal pairs are caught by coordinate tests first. Atan2 returns
            // -π/2 for a downward vertical pair, and Initialize treats only +π/2 as vertical.
            if(Math.Abs(p_Point1.X - p_Point2.X) < 1E-5) {
                Initialize(CMathConstants.PiHalf, p_Point1);
            } else if(Math.Abs(p_Point1.Y - p_Point2.Y) < 1E-5) {
                Initialize(0, p_Point1);
            } else {
                double alpha = Math.Atan2(p_Point2.Y - p_Point1.Y, p_Point2.X - p_Point1.X);
                Initialize(alpha, p_Point1);
            }
		}

		public CLine2D(CLine2D p_Line) {
			_A = p_Line._A;
			_B = p_Line._B;
			_C = p_Line._C;
		}

        /// <summary>
        /// The second point is P + V, so a zero vector makes both points equal and the two-point
        /// constructor throws.
        /// </summary>
        public CLine2D(CPoint2D p_Point, CVector2D p_V) : this(p_Point, new CPoint2D(p_Point.X + p_V.X, p_Point.Y + p_V.Y)) { }

		#endregion

        #region Public

        /// <summary>
        /// Least-squares fit of North on East, y = a·x + b, returned as the line through (0, b) at
        /// angle atan(a). Example: points (0,1), (1,3), (2,5) give divider 3·5 − 9 = 6, a = 2, b =
        /// 1. A divider near zero, as when all East values are equal, gives the vertical through
        /// the first point.
        /// </summary>
        public static CLine2D GetRegressionLine(List<CModelPoint> p_Points) {
            double n = p_Points.Count;
            double xy = GetSumXY(p_Points);
            double x = GetSumX(p_Points);
            double y = GetSumY(p_Points);
            double x2 = GetSumX2(p_Points);
            double devider = n * x2 - (x * x);
            if(Math.Abs(devider) > 1E-5) {
                double a = (n * xy - x * y) / devider;
                double b = (x2 * y - x * xy) / devider;
                return new CLine2D(Math.Atan(a), new CPoint2D(0, b));
            } else {
                return new CLine2D(CMathConstants.PiHalf, new CPoint2D(p_Points[0].East, p_Points[0].North));
            }
        }

        private static double GetSumY(List<CModelPoint> p_SampledPoints) {
            double rslt = 0;
            for(int i = 0; i < p_SampledPoints.Count; i++) {
                rslt += p_SampledPoints[i].North;
            }
            return rslt;
        }

        private static double GetSumX(List<CModelPoint> p_SampledPoints) {
            double rslt = 0;
            for(int i = 0; i < p_SampledPoints.Count; i++) {
                rslt += p_SampledPoints[i].East;
            }
            return rslt;
        }

        private static double GetSumX2(List<CModelPoint> p_SampledPoints) {
            double rslt = 0;
            for(int i = 0; i < p_SampledPoints.Count; i++) {
                rslt += p_SampledPoints[i].East * p_SampledPoints[i].East;
            }
            return rslt;
        }

        private static double GetSumXY(List<CModelPoint> p_SampledPoints) {
            double rslt = 0;
            for(int i = 0; i < p_SampledPoints.Count; i++) {
                rslt += p_SampledPoints[i].East * p_SampledPoints[i].North;
            }
            return rslt;
        }

		public double GetDistance(CPoint2D p_Point) {
            return Math.Abs(GetSignedDistance(p_Point));
		}

		/// <summary>
		/// Sign tells the side of the line, zero means on it. Dividing by |(A,B)| turns the
		/// residual into a Euclidean distance.
		/// </summary>
		public double GetSignedDistance(CPoint2D p_Point) {
            double xi = p_Point.X;
            double yi = p_Point.Y;
            double numerator = _A * xi + _B * yi + _C;
            double devider = Math.Sqrt(_A * _A + _B * _B);
            return numerator / devider;
		}

		/// <summary>
		/// NaN for horizontal lines (A about zero), raised and caught locally.
		/// </summary>
		public double GetX(double p_Y) {
			try {
				if(Math.Abs(_A) < 1E-5) {
					throw new SystemException();
				}
                return -(_B * p_Y + _C) / _A;
			} catch {
                return double.NaN;
			}
		}

        /// <summary>
        /// NaN for vertical lines (B about zero), raised and caught locally.
        /// </summary>
        public double GetY(double p_X) {
            try {
                if(Math.Abs(_B) < 1E-5) {
                    throw new SystemException();
                }
                return -(_A * p_X + _C) / _B;
            } catch {
                return double.NaN;
            }
        }

        public bool IsVerticalLine() {
            return Math.Abs(_B) < 1E-5;
        }

        public bool IsHorizontalLine() {
            return Math.Abs(_A) < 1E-5;
        }

		/// <summary>
		/// With B = 1 this yields atan(tan α), so results lie in (-π/2, π/2]. Example: a line built
		/// with 3π/4 reports -π/4.
		/// </summary>
		public double GetLineAngle() {
            if(Math.Abs(_B) < 1E-5) {
                return CMathConstants.PiHalf;
            } else if(Math.Abs(_A) < 1E-5) {
                return 0;
            } else {
                return Math.Atan2(-_A, _B);
            }
		}

        /// <summary>
        /// Cross product of the two normals (A, B), with tolerance 1E-7, tighter than the 1E-5 used
        /// elsewhere.
        /// </summary>
        public bool IsParallel(CLine2D p_Line) {
            return Math.Abs(_A * p_Line._B - p_Line._A * _B) < 1E-7;
        }

        /// <summary>
        /// Cramer's rule on the two implicit equations. Returns null for parallel lines, coincident
        /// ones included.
        /// </summary>
        public virtual CPoint2D IntersectionWith(CLine2D p_Line) {
            CPoint2D rslt = null;
            double a1 = _A;
            double b1 = _B;
            double c1 = _C;
            double a2 = p_Line._A;
            double b2 = p_Line._B;
            double c2 = p_Line._C;
            if(!IsParallel(p_Line)) {
                double x = (c2 * b1 - c1 * b2) / (a1 * b2 - a2 * b1);
                double y = (a1 * c2 - c1 * a2) / (a2 * b1 - a1 * b2);
                rslt = new CPoint2D(x, y);
            }
            return rslt;
        }

        /// <summary>
        /// For a horizontal line the angle is exactly π/2, which Initialize turns into a vertical
        /// line.
        /// </summary>
        public CLine2D GetOrthogonal(CPoint2D p_P) {
            CLine2D rslt = new CLine2D(GetLineAngle() + CMathConstants.PiHalf, p_P);
            return rslt;
        }

        public CLine2D GetParallel(CPoint2D p_P) {
            CLine2D rslt = new CLine2D(GetLineAngle(), p_P);
            return rslt;
        }

        /// <summary>
        /// Returns a perpendicular vector that need not be unit length. For a line missing the
        /// origin it uses (y-intercept, x-intercept), which is perpendicular to the direction (-x0,
        /// y0) between the intercepts. Example: x + y − 2 = 0 gives (2, 2).
        /// </summary>
        public CVector2D GetNormal() {
            CVector2D rslt = null;
            if(Math.Abs(_A) < 1e-5) {
                rslt = new CVector2D(0.0, 1.0);
            } else if(Math.Abs(_B) < 1e-5) {
                rslt = new CVector2D(-1.0, 0.0);
            } else {
                double y = GetY(0);
                double x = GetX(0);
                rslt = Math.Abs(_C) < 1e-5 ? new CVector2D(_A, _B) : new CVector2D(y, x);
            }
            return rslt;
        }

		#endregion

	}

}
