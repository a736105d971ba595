/*
 * Generates the nodes of a regular 2D grid that fall inside a polygon. The grid may be rotated and
 * its rows may be staggered. Spacing and row shift are either set directly or derived from
 * measured points by SetMeasuredGrid. Each generator first rotates the polygon by minus the
 * orientation about the base point. It then walks the grid inside the polygon's bounding box in
 * that axis-aligned frame, keeps the nodes that pass IsInPolygon and rotates them back. The
 * lattice is anchored so that the base point itself lies on a node, and nodes come out either row
 * by row or in serpentine (meander) order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyleNor.Core.ExceptionManagement;
namespace CyleNor.Core.GeoMath {
	public class CGrid : CPointCloud {

        #region Properties

        /// <summary>
        /// In GetPoints2DInPolygon this is the step between nodes inside one row, along the rotated
        /// x axis, and Dx is the distance between rows. The meander methods instead step Dx along x
        /// and Dy along y.
        /// </summary>
        private double _Dy;
        public virtual double Dy {
            get {
                return _Dy;
            }
            set {
                _Dy = value;
            }
        }

        private double _Dx;
        public virtual double Dx {
            get {
                return _Dx;
            }
            set {
                _Dx = value;
            }
        }

        /// <summary>
        /// Offset along x that each row receives relative to the row below it. The three-point
        /// SetMeasuredGrid reduces it modulo Dy.
        /// </summary>
        private double _Shifty;
        public virtual double Shifty {
            get {
                return _Shifty;
            }
            set {
                _Shifty = value;
            }
        }

        /// <summary>
        /// Only tested as a flag. When it is positive while Shifty is about zero,
        /// GetPoints2DInPolygon switches to a staggered layout; the meander methods reject any
        /// shift.
        /// </summary>
        private double _Shiftx;
        public virtual double Shiftx {
            get {
                return _Shiftx;
            }
            set {
                _Shiftx = value;
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Sets the in-row step to |P1P2| divided by p_DxSpaces and the row distance to p_Dx.
        /// Returns the direction of P1→P2 in radians from Atan2 (-π..π). Example: P1 (0,0), P2
        /// (0,10) and 5 spaces give Dy = 2 and return π/2. Shifts stay unchanged.
        /// </summary>
        public virtual double SetMeasuredGrid(CPoint2D p_P1, CPoint2D p_P2, double p_Dx, int p_DxSpaces) {
            _Dy = p_P2.GetDistance(p_P1) / p_DxSpaces;
            _Dx = p_Dx;
            return Math.Atan2(p_P2.Y - p_P1.Y, p_P2.X - p_P1.X);
        }

        /// <summary>
        /// Derives all spacing from three measured nodes: P1 and P2 lie on one row, p_DxSpaces
        /// steps apart, and P3 lies p_DySpaces rows away. Rotating by -theta puts P1→P2 along x.
        /// The row distance is then P3's y offset divided by the row count, and the per-row x
        /// offset is folded into the in-row step.
        /// </summary>
        public virtual double SetMeasuredGrid(CPoint2D p_P1, CPoint2D p_P2, CPoint2D p_P3, int p_DxSpaces, int p_DySpaces) {
            _Dy = p_P2.GetDistance(p_P1) / p_DxSpaces;
            double theta = Math.Atan2(p_P2.Y - p_P1.Y, p_P2.X - p_P1.X);
            CPoint2D p_RP1 = p_P1.Rotate(-theta);
            CPoint2D p_RP2 = p_P2.Rotate(-theta);
            CPoint2D p_RP3 = p_P3.Rotate(-theta);
            double sx = Math.Sign(p_RP2.X - p_RP1.X);
            double sy = Math.Sign(p_RP3.Y - p_RP1.Y);
            _Dx = Math.Abs(p_RP1.Y - p_RP3.Y) / p_DySpaces;
            // sx*sy corrects the sign so the offset is measured in the direction the rows advance.
            // Example: Dy = 2, RP3.X - RP1.X = -3, 3 rows and both signs +1 give dx = -1, wrapped
            // to 1, so Shifty = 1 % 2 = 1.
            double dx = sx * sy * (p_RP3.X - p_RP1.X) / p_DySpaces;
            dx = dx < 0 ? _Dy + dx : dx;
            _Shifty = dx % _Dy;
            _Shiftx = 0;
            return theta;
        }

        /// <summary>
        /// Reports 0 only when both spacings are below 1E-5, and Int32.MaxValue otherwise, without
        /// counting any nodes.
        /// </summary>
        public override int GetPointCount() {
            if(_Dx < 1E-5 && _Dy < 1E-5) {
                return 0;
            }
            return Int32.MaxValue;
        }

        public virtual CPoint2D[] GetPoints2DInPolygon(CPoint2D[] p_SurfacePolygon, CPoint2D p_BasePoint, double p_Orientation) {
            // Working copies, so the staggered layout below leaves the stored spacing untouched.
            double tempdy = _Dy;
            double tempdx = _Dx;
            double tempshifty = _Shifty;
            // Staggered layout: rows at half the distance, nodes twice as far apart, and each row
            // shifted by the old in-row step. Example: Dy = 1, Dx = 2 give rows every 1 and nodes
            // every 2, with alternate rows offset by 1.
            if(_Shifty < 1E-5 && _Shiftx > 0) {
                tempdx = _Dx / 2;
                tempdy = _Dy * 2;
                tempshifty = _Dy;
            }
            CPoint2D[] rotPolygon = RotatePolygon(p_SurfacePolygon, p_BasePoint, -p_Orientation);
            CDimension2D polygonDim = GetPolygonDimension(rotPolygon);
            // The start lies at or below the bounding box's bottom-left corner, on the same
            // lattice as the base point.
            CPoint2D start = GetStartPoint(p_BasePoint, polygonDim, tempdy, tempdx, tempshifty);
            List<CPoint2D> rslt = new List<CPoint2D>();
            double x0 = start.X;
            double y = start.Y;
            // The 1E-3 margin keeps nodes lying on the top or right edge despite rounding.
            for(; y < polygonDim.Top + 1E-3; ) {
                double x = x0;
                CPoint2D point;
                for(; x < polygonDim.Right + 1E-3; ) {
                    point = new CPoint2D(x, y);
                    if(point.IsInPolygon(rotPolygon)) {
                        rslt.Add(point.Rotate(p_BasePoint, p_Orientation));
                    }
                    // A near-zero in-row step yields one node per row instead of stepping forever.
                    // A near-zero row distance below likewise stops after the first row.
                    if(tempdy > 1E-5) {
                        x += tempdy;
                        continue;
                    } else {
                        break;
                    }
                }
                if(tempdx <= 1E-5) {
                    break;
                }
                y = y + tempdx;
                // x is the first position past the row's end. Adding the shift and stepping back
                // to at or below Left therefore advances the lattice phase by tempshifty on every
                // row.
                x0 = GetFirstSmaller(x + tempshifty, polygonDim.Left, tempdy);
            }
            return rslt.ToArray();
        }

        /// <summary>
        /// Without a reference dimension the polygon itself bounds the nodes. Otherwise the polygon
        /// is ignored and a rectangle is used instead, built by combining with + the reference
        /// dimension extended outwards and inwards by twice the larger spacing.
        /// </summary>
        public override CPoint2D[] GetPoints2D(CPoint2D[] p_SurfacePolygon, CDimension2D p_ReferenceDimension, CPoint2D p_BasePoint, double p_Orientation) {
            if(p_ReferenceDimension == null) {
                return GetPoints2DInPolygon(p_SurfacePolygon, p_BasePoint, p_Orientation);
            }
            double nodeDist = Math.Max(_Dx, _Dy) * 2;
            CDimension2D extDim = p_ReferenceDimension.Extend(nodeDist, nodeDist) + p_ReferenceDimension.Extend(-nodeDist, -nodeDist);
            CPoint2D[] extPoly = extDim.GetVertices();
            return GetPoints2DInPolygon(extPoly, p_BasePoint, p_Orientation);
        }

        /// <summary>
        /// Accumulates the node dimensions with + starting from null, so it returns null when no
        /// node is produced.
        /// </summary>
        public override CDimension2D GetDimension2D(CPoint2D[] p_SurfacePolygon, CDimension2D p_ReferenceDimension, CPoint2D p_Basepoint, double p_Orientation) {
            CDimension2D rslt = null;
            CPoint2D[] points = GetPoints2D(p_SurfacePolygon, p_ReferenceDimension, p_Basepoint, p_Orientation);
            foreach(CPoint2D point in points) {
                rslt += point.GetDimension();
            }
            return rslt;
        }

        public override CDimension2D GetDimension() {
            return null;
        }

        /// <summary>
        /// Same nodes in serpentine order. The walk starts at the bounding-box corner nearest
        /// p_Point1 and first heads towards the corner nearest p_Point2. Any shift raises
        /// ArgumentException, since the meander walk keeps every row on one lattice.
        /// </summary>
        public virtual CPoint2D[] GetPoints2DMeander(CPoint2D[] p_SurfacePolygon, CPoint2D p_BasePoint, double p_Orientation, CPoint2D p_Point1, CPoint2D p_Point2) {
            if(_Shiftx > 1E-5 || _Shifty > 1E-5) {
                throw new ArgumentException("No shift allowed!!!");
            }
            CPoint2D[] rotPolygon = RotatePolygon(p_SurfacePolygon, p_BasePoint, -p_Orientation);
            CPoint2D rp1 = p_Point1.Rotate(p_BasePoint, -p_Orientation);
            CPoint2D rp2 = p_Point2.Rotate(p_BasePoint, -p_Orientation);
            CDimension2D dimension = GetPolygonDimension(rotPolygon);
            CPoint2D startPoint;
            double dx;
            double dy;
            bool directionX;
            GetMeanderParameter(dimension, rp1, rp2, p_BasePoint, out startPoint, out dx, out dy, out directionX);
            if(directionX) {
                return GetMeanderX(dimension, p_BasePoint, startPoint, dx, dy, rotPolygon, p_Orientation);
            }
            return GetMeanderY(dimension, p_BasePoint, startPoint, dx, dy, rotPolygon, p_Orientation);
        }

        /// <summary>
        /// Rows advance from the start y by p_Dy until the box edge. Even rows restart at the start
        /// x and step p_Dx; odd rows step -p_Dx from where the previous row stopped, so the path
        /// snakes. Example: start x 0, step 1, Right 2.5: the even row visits 0, 1, 2 and leaves x0
        /// at 3, and the next row visits 3, 2, 1, 0.
        /// </summary>
        private CPoint2D[] GetMeanderX(CDimension2D p_Dimension, CPoint2D p_BasePoint, CPoint2D p_StartPoint, double p_Dx, double p_Dy, CPoint2D[] p_RotatedSurface, double p_Orientation) {
            List<CPoint2D> rslt = new List<CPoint2D>();
            double dy = p_StartPoint.Y;
            double x0 = p_StartPoint.X;
            int m = 0;
            for(; IsLimitHit(dy, p_Dy, p_Dimension.Bottom - 1E-3, p_Dimension.Top + 1E-3) == false; dy += p_Dy) {
                double dx;
                if(m % 2 == 0) {
                    x0 = p_StartPoint.X;
                    dx = p_Dx;
                } else {
                    dx = -p_Dx;
                }
                CPoint2D point;
                for(; IsLimitHit(x0, dx, p_Dimension.Left - 1E-3, p_Dimension.Right + 1E-3) == false; x0 += dx) {
                    point = new CPoint2D(x0, dy);
                    if(point.IsInPolygon(p_RotatedSurface)) {
                        rslt.Add(point.Rotate(p_BasePoint, p_Orientation));
                    }
                }
                m++;
            }
            return rslt.ToArray();
        }

        /// <summary>
        /// Same serpentine walk as GetMeanderX with the roles swapped: columns advance along x and
        /// alternate their direction along y.
        /// </summary>
        private CPoint2D[] GetMeanderY(CDimension2D p_Dimension, CPoint2D p_BasePoint, CPoint2D p_StartPoint, double p_Dx, double p_Dy, CPoint2D[] p_RotatedSurface, double p_Orientation) {
            List<CPoint2D> rslt = new List<CPoint2D>();
            double dy = p_StartPoint.Y;
            double x0 = p_StartPoint.X;
            int m = 0;
            for(; IsLimitHit(x0, p_Dx, p_Dimension.Left - 1E-3, p_Dimension.Right + 1E-3) == false; x0 += p_Dx) {
                double dydelta;
                if(m % 2 == 0) {
                    dy = p_StartPoint.Y;
                    dydelta = p_Dy;
                } else {
                    dydelta = -p_Dy;
                }
                CPoint2D point;
                for(; IsLimitHit(dy, dydelta, p_Dimension.Bottom - 1E-3, p_Dimension.Top + 1E-3) == false; dy += dydelta) {
                    point = new CPoint2D(x0, dy);
                    if(point.IsInPolygon(p_RotatedSurface)) {
                        rslt.Add(point.Rotate(p_BasePoint, p_Orientation));
                    }
                }
                m++;
            }
            return rslt.ToArray();
        }

        /// <summary>
        /// True once the value reaches the upper limit while increasing, or the lower limit while
        /// decreasing. Which limit applies depends on the sign of the step.
        /// </summary>
        private bool IsLimitHit(double p_Current, double p_Delta, double p_LowerLimit, double p_UpperLimit) {
            return ((p_Delta > 0) && (p_Current >= p_UpperLimit)) || ((p_Delta < 0) && (p_Current <= p_LowerLimit));
        }

        /// <summary>
        /// The start corner is the box vertex nearest p_P1. p_P2 is compared only with the two
        /// vertices beside it, since the start and its opposite are excluded, so it picks the first
        /// walking direction. Each case snaps the start to the base point's lattice at or inside
        /// that corner and sets step signs that point into the box.
        /// </summary>
        private void GetMeanderParameter(CDimension2D p_Dimension, CPoint2D p_P1, CPoint2D p_P2, CPoint2D p_BasePoint, out CPoint2D p_StartPoint, out double p_Dx, out double p_Dy, out bool p_DirectionX) {
            CPoint2D[] vertices = p_Dimension.GetVertices();
            int vertex = GetNearestIndex(p_P1, vertices, new int[] { });
            int opposite = GetOppositeVertice(vertex);
            int nextVertex = GetNearestIndex(p_P2, vertices, new int[] { vertex, opposite });
            switch(vertex) {
                case 0:
                    p_StartPoint = new CPoint2D(GetFirstBigger(p_BasePoint.X, vertices[0].X, _Dx), GetFirstSmaller(p_BasePoint.Y, vertices[0].Y, _Dy));
                    p_Dx = _Dx;
                    p_Dy = -_Dy;
                    p_DirectionX = (nextVertex == 1);
                    break;
                case 1:
                    p_StartPoint = new CPoint2D(GetFirstSmaller(p_BasePoint.X, vertices[1].X, _Dx), GetFirstSmaller(p_BasePoint.Y, vertices[1].Y, _Dy));
                    p_Dx = -_Dx;
                    p_Dy = -_Dy;
                    p_DirectionX = (nextVertex == 0);
                    break;
                case 2:
                    p_StartPoint = new CPoint2D(GetFirstSmaller(p_BasePoint.X, vertices[2].X, _Dx), GetFirstBigger(p_BasePoint.Y, vertices[2].Y, _Dy));
                    p_Dx = -_Dx;
                    p_Dy = _Dy;
                    p_DirectionX = (nextVertex == 3);
                    break;
                default:
                    p_StartPoint = new CPoint2D(GetFirstBigger(p_BasePoint.X, vertices[3].X, _Dx), GetFirstBigger(p_BasePoint.Y, vertices[3].Y, _Dy));
                    p_Dx = _Dx;
                    p_Dy = _Dy;
                    p_DirectionX = (nextVertex == 2);
                    break;
            }
        }

        /// <summary>
        /// Linear search for the closest point whose index is not excluded. Ties keep the lower
        /// index, and 0 is returned when every index is excluded or the array is empty.
        /// </summary>
        private int GetNearestIndex(CPoint2D p_Point, CPoint2D[] p_Points, int[] p_ExcludeList) {
            double tempDist = double.MaxValue;
            int retVal = 0;
            for(int i = 0; i < p_Points.Length; i++) {
                if(!ContainsItem(p_ExcludeList, i)) {
                    double temp = p_Point.GetDistance(p_Points[i]);
                    if(temp < tempDist) {
                        tempDist = temp;
                        retVal = i;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a new empty list on every call; GetCircles2D does the same.
        /// </summary>
        public override List<CImportedLine> GetLines2D(CPoint2D[] p_SurfacePolygon, CPoint2D p_Basepoint, double p_Orientation) {
            return new List<CImportedLine>();
        }

        public override List<CImportedCircle> GetCircles2D(CPoint2D[] p_SurfacePolygon, CPoint2D p_Basepoint, double p_Orientation) {
            return new List<CImportedCircle>();
        }

        /// <summary>
        /// Index two steps further around a ring of four, e.g. 3 → 1.
        /// </summary>
        private int GetOppositeVertice(int p_Vertice) {
            return (p_Vertice + 2) % 4;
        }

        private static bool ContainsItem(IEnumerable<int> p_Items, int p_Item) {
            bool rslt = false;
            foreach(int temp in p_Items) {
                if(p_Item == temp) {
                    rslt = true;
                    break;
                }
            }
            return rslt;
        }

        /// <summary>
        /// Accumulates vertex dimensions with + starting from null, so an empty polygon returns
        /// null.
        /// </summary>
        public static CDimension2D GetPolygonDimension(CPoint2D[] p_Polygon) {
            CDimension2D rslt = null;
            foreach(CPoint2D vertex in p_Polygon) {
                rslt += vertex.GetDimension();
            }
            return rslt;
        }

        private static CPoint2D[] RotatePolygon(CPoint2D[] p_Polygon, CPoint2D p_Center, double p_Angle) {
            CPoint2D[] rslt = new CPoint2D[p_Polygon.Length];
            for(int i = 0; i < p_Polygon.Length; i++) {
                rslt[i] = p_Polygon[i].Rotate(p_Center, p_Angle);
            }
            return rslt;
        }

        /// <summary>
        /// The first spacing argument steps along x and the second along y. n counts the row steps
        /// from the base point down to y0. Moving x back by n shifts keeps the base point on a node
        /// once every row adds the shift again. Example: base (0,0), Bottom -3.5 and row step 1
        /// give n = 4 and y0 = -4, and x moves by -4 shifts.
        /// </summary>
        private CPoint2D GetStartPoint(CPoint2D p_BasePoint, CDimension2D p_Dimension, double p_Dx, double p_Dy, double p_ShiftX) {
            int n;
            double y0 = GetFirstSmaller(p_BasePoint.Y, p_Dimension.Bottom, p_Dy, out n);
            double nx = p_BasePoint.X - n * p_ShiftX;
            double x0 = GetFirstSmaller(nx, p_Dimension.Left, p_Dx, out n);
            return new CPoint2D(x0, y0);
        }

        /// <summary>
        /// Returns the value on the lattice X + k·Dx that is at or below StartX and less than one
        /// step from it, plus the step count n back from X. Example: X 10, StartX 3.5, Dx 2 give n
        /// = ceil(3.25) = 4 and result 2. Dx must be non-zero.
        /// </summary>
        public static double GetFirstSmaller(double p_X, double p_StartX, double p_Dx, out int p_N) {
            double delta = p_X - p_StartX;
            p_N = (int)Math.Ceiling(delta / p_Dx);
            return p_X - p_Dx * p_N;
        }

        public static double GetFirstSmaller(double p_X, double p_StartX, double p_Dx) {
            int notUsed;
            return GetFirstSmaller(p_X, p_StartX, p_Dx, out notUsed);
        }

        /// <summary>
        /// Counterpart returning the lattice value at or above EndX. Example: X 0, EndX 3.5, Dx 2
        /// give n = 2 and result 4.
        /// </summary>
        public static double GetFirstBigger(double p_X, double p_EndX, double p_Dx) {
            double delta = p_EndX - p_X;
            int n = (int)Math.Ceiling(delta / p_Dx);
            return p_X + p_Dx * n;
        }

        /// <summary>
        /// Collects cloud points in cloud order that lie within one cell diagonal (plus 1E-3) of
        /// the base point, up to a capacity. The capacity is 4 times the larger spacing over the
        /// smaller, clamped to 15..4096, so Dx 10, Dy 1 gives 40; it drops to 3 when either spacing
        /// is about zero. Slots left unfilled stay null.
        /// </summary>
        protected override CPoint2D[] GetNearGridPoints(CPoint2D p_Basepoint, CPoint2D[] p_PointCloud) {
            int maxPoints = 15;
            if(Math.Abs(_Dx) < 1E-5 || Math.Abs(_Dy) < 1E-5) {
                maxPoints = 3;
            } else {
                int ratio = _Dx > _Dy ? (int)(4 * _Dx / _Dy) : (int)(4 * _Dy / _Dx);
                maxPoints = Math.Max(ratio, maxPoints);
                maxPoints = Math.Min(maxPoints, 4096);
            }
            CPoint2D[] rslt = new CPoint2D[maxPoints];
            double maxDist = (Math.Sqrt(Math.Pow(Dx, 2) + Math.Pow(Dy, 2))) + 1E-3;
            int cnt = 0;
            foreach(CPoint2D point in p_PointCloud) {
                // Comparing against the squared radius avoids a square root per point.
                if(point.IsInCircleSquareRadius(p_Basepoint, maxDist * maxDist)) {
                    rslt[cnt] = point;
                    cnt++;
                    if(cnt == rslt.Length) {
                        break;
                    }
                }
            }
            return rslt;
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Copies the four spacing and shift values into a new grid.
        /// </summary>
        public override object Clone() {
            CGrid rslt = new CGrid {
                _Dy = _Dy,
                _Dx = _Dx,
                _Shifty = _Shifty,
                _Shiftx = _Shiftx
            };
            return rslt;
        }

        #endregion

    }

}
