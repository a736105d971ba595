/*
 * Models a scan as a plane plus a collection of border points and lines, and derives its extent,
 * outline length, area, centre and depth from those items. For the area, the code walks the border
 * lines from vertex to vertex, projects the ordered vertices into the scan's plane and measures
 * the polygon. The area is cached in _Area until Items is replaced or nested measurements are
 * re-resolved. Outline, centre and depth use the items directly, in collection order.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
    public class CScan : CMeasurement
    {
        private static int _ScanCounter;

        private CMeasurementCollection _Items;
        private CPlane _Plane;
        /// <summary>
        /// Cached area; NaN means not yet computed or not computable, and GetArea retries on every
        /// call while it stays NaN.
        /// </summary>
        private double _Area = double.NaN;

        public virtual CPlane Plane
        {
            get => _Plane;
            set => _Plane = value;
        }

        /// <summary>
        /// Exposes the item collection as a plain list; setting it wraps the list in a new
        /// collection without clearing the cached area.
        /// </summary>
        protected virtual IList<CMeasurement> PersistentItems
        {
            get => _Items;
            set => _Items = new CMeasurementCollection(value);
        }

        public virtual CMeasurementCollection Items
        {
            get => _Items;
            // Replacing the items clears the cached area so the next GetArea recomputes it.
            set { _Items = value; _Area = double.NaN; }
        }

        protected CScan()
        {
            _Plane = null;
            _Items = new CMeasurementCollection();
        }

        public CScan(CPlane p_Plane, CMeasurementCollection p_Items) : base(DateTime.UtcNow)
        {
            _Plane = p_Plane;
            _Items = p_Items;
        }

        /// <summary>
        /// Rebuilds the items in their existing order from the same-Id measurements in
        /// p_Measurements, then clears the cached area because the resolved points may lie
        /// elsewhere.
        /// </summary>
        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            CMeasurementCollection tempCol = new CMeasurementCollection();
            CMeasurement dummy;
            foreach (CMeasurement temp in _Items)
            {
                dummy = FindInList(temp.Id, p_Measurements);
                tempCol.Add(dummy);
            }
            _Items = tempCol;
            _Area = double.NaN;
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _ScanCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            // Counter 41 yields "_A_0042"; the counter is shared by all scans and is also set by
            // SetCounter.
            return "_A_" + (++_ScanCounter).ToString("0000");
        }



        /// <summary>
        /// Items must match one by one in the same order, so the same items in a different order
        /// count as different.
        /// </summary>
        public override bool IsSame(CMeasurement p_Measurement)
        {
            CScan p_Scan = p_Measurement as CScan;
            if (p_Scan == null || !base.IsSame(p_Measurement) || !_Plane.Equals(p_Scan._Plane) || _Items.Count != p_Scan._Items.Count)
            {
                return false;
            }
            for (int i = 0; i < _Items.Count; i++)
            {
                if (!_Items[i].Equals(p_Scan._Items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only unfold and scan projections outside ground view can exclude a scan. A horizontal
        /// plane is excluded outright; otherwise every point item must exist in p_Measurements and
        /// itself be in the projection. Line items are not checked, and any other projection
        /// includes the scan.
        /// </summary>
        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            ITransformation3DTo2D unfold = p_Projection as CUnfoldProjection;
            if (unfold == null)
            {
                unfold = p_Projection as CScanProjection;
            }
            if (unfold != null && !unfold.IsGroundView)
            {
                if (!_Plane.IsHorizontal)
                {
                    foreach (CMeasurement temp in _Items)
                    {
                        if (temp is CPoint)
                        {
                            CMeasurement m = p_Measurements.Find(temp);
                            if (m == null || !m.IsInProjection(p_Projection, p_Measurements))
                            {
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Union of each item's extent; null for a scan with no items.
        /// </summary>
        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            CDimension2D dim = null;
            foreach (CMeasurement temp in _Items)
            {
                dim += temp.GetDimension2D(p_Transformation);
            }
            return dim;
        }

        public override CDimension3D GetDimension()
        {
            CDimension3D dim = null;
            foreach (CMeasurement temp in _Items)
            {
                dim += temp.GetDimension();
            }
            return dim;
        }

        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            List<CResult> results = new List<CResult>();
            results.Add(new CResult("SCANOUTLINE", EResultValueType.eDistance, GetOutline()));
            results.Add(new CResult("SCANAREA", EResultValueType.eArea, GetArea()));
            return results;
        }

        public override bool Contains(CMeasurement p_Measurement)
        {
            foreach (CMeasurement temp in _Items)
            {
                if (temp.Equals(p_Measurement))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums the slope lengths of the non-deleted lines; points add nothing, and an empty scan
        /// gives 0.
        /// </summary>
        public virtual double GetOutline()
        {
            double outline = 0;
            foreach (CMeasurement temp in _Items)
            {
                if (!temp.Deleted && temp is CLine)
                {
                    outline += ((CLine)temp).GetSlopeDist();
                }
            }
            return outline;
        }

        /// <summary>
        /// An empty scan gives 0, but fewer than three ordered vertices or a failed computation
        /// leave NaN.
        /// </summary>
        public virtual double GetArea()
        {
            if (_Items == null || _Items.Count == 0)
            {
                return 0;
            }
            CPolygon2D polyTemp;
            // The lock keeps concurrent callers from computing and writing the cache at the same
            // time.
            lock (this)
            {
                if (double.IsNaN(_Area))
                {
                    try
                    {
                        polyTemp = GetProjectedPolygon();
                        if (polyTemp != null)
                        {
                            _Area = polyTemp.GetPolygonArea();
                        }
                    }
                    catch { }
                }
            }
            return _Area;
        }

        /// <summary>
        /// Returns the first line in collection order, other than p_BoderLine, that ends at
        /// p_ConnectionPoint; null when none does.
        /// </summary>
        private CLine GetNeighbourBorderLine(CLine p_BoderLine, CPoint p_ConnectionPoint)
        {
            CLine ret = null;
            CLine firstLine = (CLine)_Items.GetFirstMeasurement(typeof(CLine));
            while (firstLine != null)
            {
                if (p_ConnectionPoint.Equals(firstLine.StartPoint) || p_ConnectionPoint.Equals(firstLine.EndPoint))
                {
                    if (!firstLine.Equals(p_BoderLine))
                    {
                        ret = firstLine;
                        break;
                    }
                }
                firstLine = (CLine)_Items.GetNextMeasurement(firstLine, typeof(CLine));
            }
            return ret;
        }

        /// <summary>
        /// Walks the border from the first line's start point, adding each vertex until the walk
        /// returns to that point; for lines A-B, B-C, C-A in that order the result is A, B, C. The
        /// next line in collection order is taken when it starts at the current vertex. Otherwise
        /// the code searches for any other line touching that vertex, and the walk continues at
        /// that line's far end.
        /// </summary>
        private CPoint[] GetAllOrderedVertices()
        {
            List<CPoint> ret = new List<CPoint>();
            CLine tempLine;
            CPoint tempPoint;
            tempLine = (CLine)_Items.GetFirstMeasurement(typeof(CLine));
            ret.Add(tempLine.StartPoint);
            tempPoint = tempLine.EndPoint;
            while (tempPoint != ret[0])
            {
                ret.Add(tempPoint);
                CLine check = (CLine)_Items.GetNextMeasurement(tempLine, typeof(CLine));
                if (check != null && check.StartPoint == tempPoint)
                {
                    tempLine = check;
                }
                else
                {
                    tempLine = GetNeighbourBorderLine(tempLine, tempPoint);
                }
                // A dead end stops the walk and returns the open chain found so far.
                if (tempLine == null)
                {
                    break;
                }
                if (tempPoint.Equals(tempLine.StartPoint))
                {
                    tempPoint = tempLine.EndPoint;
                }
                else
                {
                    tempPoint = tempLine.StartPoint;
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Every point item in collection order, which need not be border order.
        /// </summary>
        private CPoint[] GetAllVertices()
        {
            List<CPoint> ret = new List<CPoint>();
            CPoint temp;
            foreach (CMeasurement m in _Items)
            {
                temp = m as CPoint;
                if (temp != null)
                {
                    ret.Add(temp);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Plain average of the projected point items; for (0,0), (2,0), (2,2) and (0,2) it is
        /// (1,1). Null when the scan has no points.
        /// </summary>
        public virtual CPoint2D GetCenter(ITransformation3DTo2D p_Projection)
        {
            CPoint2D[] tempPoints = GetProjectedVertices(p_Projection);
            if (tempPoints == null || tempPoints.Length == 0)
            {
                return null;
            }
            double x = 0, y = 0;
            foreach (CPoint2D p in tempPoints)
            {
                x += p.X;
                y += p.Y;
            }
            return new CPoint2D(x / tempPoints.Length, y / tempPoints.Length);
        }

        /// <summary>
        /// Builds a plane from the first point and the vector from the first point to the last, and
        /// projects each point between them onto it. It keeps the largest slope distance from the
        /// first point to a projection and adds p_MinDist. With no point between the first and
        /// last, the result is p_MinDist.
        /// </summary>
        public virtual double GetScanDepth(double p_MinDist)
        {
            CPoint startPoint = (CPoint)_Items.GetFirstMeasurement(typeof(CPoint));
            CPoint endPoint = _Items.GetLastMeasurement<CPoint>();
            CVector p = new CVector(startPoint.ModelPoint, endPoint.ModelPoint);
            CPlane tempPlane = new CPlane(startPoint.ModelPoint, p);
            double depth = 0;
            CPoint tempPoint = (CPoint)_Items.GetNextMeasurement(startPoint, typeof(CPoint));
            while (tempPoint != null && !tempPoint.Equals(endPoint))
            {
                CModelPoint tempProjection = tempPlane.GetPointProjection(tempPoint.ModelPoint);
                depth = Math.Max(depth, startPoint.ModelPoint.GetSlopeDist(tempProjection));
                tempPoint = (CPoint)_Items.GetNextMeasurement(tempPoint, typeof(CPoint));
            }
            return depth + p_MinDist;
        }

        private CPoint2D[] GetProjectedVertices(ITransformation3DTo2D p_Projection)
        {
            CPoint[] points = GetAllVertices();
            CPoint2D[] ret = new CPoint2D[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ret[i] = p_Projection.Transform(points[i].ModelPoint);
            }
            return ret;
        }

        private CPoint2D[] GetProjectedOrderedVertices(ITransformation3DTo2D p_Projection)
        {
            CPoint[] points = GetAllOrderedVertices();
            CPoint2D[] ret = new CPoint2D[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                ret[i] = p_Projection.Transform(points[i].ModelPoint);
            }
            return ret;
        }

        /// <summary>
        /// Projects into the scan's own plane, using the scan's extent and the configured scan
        /// projection depth.
        /// </summary>
        private CPoint2D[] GetProjectedOrderedVertices()
        {
            double depth = CConfiguration.Instance.SystemSettings.ScanProjectionDepth;
            CScanProjection projection = new CScanProjection(_Plane, CModelPoint.FirstPoint, GetDimension(), depth);
            return GetProjectedOrderedVertices(projection);
        }

        private CPolygon2D GetProjectedPolygon()
        {
            CPoint2D[] projected = GetProjectedOrderedVertices();
            // Fewer than three vertices cannot enclose an area, so no polygon is built.
            if (projected.Length < 3)
            {
                return null;
            }
            return new CPolygon2D(projected);
        }

        internal static void SetCounter(int p_Value)
        {
            _ScanCounter = p_Value;
        }
    }
}
