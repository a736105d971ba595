/*
 * Holds the measurements of a model and answers 2D questions about them under a given 3D-to-2D
 * projection. It computes their combined 2D extent, finds which point, line, area or circle lies
 * under a screen position, and snaps to points and lines produced by the last alignment or
 * projection set-out builder. Lines and areas are hit-tested through snap polygons built by the
 * static BuildSnapPolygon overloads. Deleted measurements are skipped by every query, and
 * GetDimension2D, RemoveOrphans and Clone hold the collection's own lock while they run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// <summary>The measurement collection will be stored.</summary>
    /// </summary>
    public class CProjectedMeasurementCollection : CMeasurementCollection
    {
        /// <summary>
        /// Builds the combined 2D extent by adding each qualifying measurement's projected
        /// dimension to a running value that starts as null. If no measurement qualifies, the
        /// result stays null. When p_IncludeAllMeasuremets is false, IsIncluded leaves out
        /// reference heights and secure points.
        /// </summary>
        public CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation, bool p_IncludeAllMeasuremets)
        {
            CDimension2D l_Demension = null;
            lock (this)
            {
                foreach (CMeasurement l_Measurement in this)
                {
                    if (!l_Measurement.Deleted)
                    {
                        if (p_IncludeAllMeasuremets || IsIncluded(l_Measurement))
                        {
                            l_Demension = l_Demension + l_Measurement.GetDimension2D(p_Transformation);
                        }
                    }
                }
            }
            return l_Demension;
        }

        /// <summary>
        /// Reference heights and secure points return false, so they do not widen the extent when
        /// GetDimension2D is asked for included measurements only. Every other measurement type
        /// returns true.
        /// </summary>
        private static bool IsIncluded(CMeasurement p_Measurement)
        {
            if (p_Measurement is CReferenceHeight || p_Measurement is CSecurePoint)
                return false;
            return true;
        }

        /// <summary>
        /// Finds every live measurement that p_Measurement does not contain but that some live
        /// measurement of exactly the same runtime type in p_MeasurementFile does contain, and
        /// removes it from this collection.
        /// </summary>
        public void RemoveOrphans(CMeasurement p_Measurement, CMeasurementFile p_MeasurementFile)
        {
            lock (this)
            {
                List<CMeasurement> l_OrphanMeasurements = new List<CMeasurement>();
                foreach (CMeasurement l_Measurement in this)
                {
                    if (!l_Measurement.Deleted && !p_Measurement.Contains(l_Measurement))
                    {
                        Type l_P_MeasurmentType = p_Measurement.GetType();
                        foreach (CMeasurement l_MeasurementFileMeasuremnt in p_MeasurementFile.Measurements)
                        {
                            Type l_MeasurementFileMeasurmentType = l_MeasurementFileMeasuremnt.GetType();
                            // GetType equality is exact, so a subclass of p_Measurement's type
                            // does not count as a match here.
                            if (l_P_MeasurmentType == l_MeasurementFileMeasurmentType && !l_MeasurementFileMeasuremnt.Deleted && l_MeasurementFileMeasuremnt.Contains(l_Measurement))
                            {
                                l_OrphanMeasurements.Add(l_Measurement);
                            }
                        }
                    }
                }
                // Removal waits until the scan has finished, so the collection is not changed
                // while it is being enumerated.
                foreach (CMeasurement l_OrphanMeasurement in l_OrphanMeasurements)
                {
                    this.Remove(l_OrphanMeasurement);
                }
            }
        }

        /// <summary>
        /// Returns the live point whose projection lies nearest to p_Point2D within the snap
        /// radius, or null if none is in range. When two points are equally close, the first one in
        /// iteration order wins because the comparison is strict.
        /// </summary>
        public CPoint FindPoint(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CPoint l_Point = null;
            double l_MinDist = double.MaxValue;
            // The circle test takes a squared radius, so a snap radius of 3 is passed on as 9.
            double l_IsInCircleSquareRadiusSnapSize = p_SnapRadius * p_SnapRadius;
            foreach (CMeasurement l_Measurement in this)
            {
                CPoint l_PointToProof = l_Measurement as CPoint;
                if (l_PointToProof != null && !l_PointToProof.Deleted)
                {
                    CPoint2D l_Point2DToProof = l_PointToProof.ModelPoint.ToPoint2D(p_Projection);
                    if (l_Point2DToProof.IsInCircleSquareRadius(p_Point2D, l_IsInCircleSquareRadiusSnapSize))
                    {
                        double l_ActualDistance = l_Point2DToProof.GetDistance(p_Point2D);
                        if (l_ActualDistance < l_MinDist)
                        {
                            l_Point = l_PointToProof;
                            l_MinDist = l_ActualDistance;
                        }
                    }
                }
            }
            return l_Point;
        }

        /// <summary>
        /// Collects the live points whose projection lies within the snap radius. It scans from the
        /// last measurement back to the first, so later-added points come first in the result.
        /// </summary>
        public List<CPoint> FindPoints(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            double l_IsInCircleSquareRadiusSnapSize = p_SnapRadius * p_SnapRadius;
            List<CPoint> l_Points = new List<CPoint>();
            // The scan stops as soon as MaxSnappedPointCount points have been found, even if more
            // points are in range.
            for (int i = Count - 1; i >= 0 && l_Points.Count < MaxSnappedPointCount; i--)
            {
                CPoint l_PointToProof = this[i] as CPoint;
                if (l_PointToProof != null && !l_PointToProof.Deleted)
                {
                    CPoint2D l_Point2DToProof = l_PointToProof.ModelPoint.ToPoint2D(p_Projection);
                    if (l_Point2DToProof.IsInCircleSquareRadius(p_Point2D, l_IsInCircleSquareRadiusSnapSize))
                    {
                        l_Points.Add(l_PointToProof);
                    }
                }
            }
            // Callers get null rather than an empty list when nothing is in range.
            return l_Points.Count > 0 ? l_Points : null;
        }

        /// <summary>
        /// Snaps to a generated grid point rather than to a stored measurement. The last alignment
        /// builder takes priority. Otherwise the last projection set-out builder's alignment is
        /// used, and null is returned if neither exists.
        /// </summary>
        public CPoint2D FindCloudPoint(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CAlignmentBuilder l_AlignementBuilder = this.GetLastMeasurement<CAlignmentBuilder>();
            CProjectionSetOutBuilder l_PSetupBuilder = this.GetLastMeasurement<CProjectionSetOutBuilder>();
            if (l_AlignementBuilder != null)
            {
                return FindPoint(p_Point2D, l_AlignementBuilder.GetPoints2D(GetDimension2D(p_Projection, false)), p_SnapRadius);
            }
            else if (l_PSetupBuilder != null)
            {
                CAlignment l_Alignment = l_PSetupBuilder.Alignement;
                if (l_Alignment != null)
                {
                    // The alignment's reference extent is overwritten with the current projected
                    // extent of included measurements before its grid points are read.
                    l_Alignment.ReferenceDimension = GetDimension2D(p_Projection, false);
                    return FindPoint(p_Point2D, l_Alignment.GridPoints2D, p_SnapRadius);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first imported line of the last alignment builder whose snap rectangle
        /// contains the point, or null if there is no builder or no hit.
        /// </summary>
        public CImportedLine FindCloudLine(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CAlignmentBuilder l_AlignementBuilder = this.GetLastMeasurement<CAlignmentBuilder>();
            if (l_AlignementBuilder != null)
            {
                foreach (CImportedLine l_Line in l_AlignementBuilder.GetLines2D())
                {
                    CPoint2D[] l_SnapPolygon = BuildSnapPolygon(l_Line, p_SnapRadius, p_Projection);
                    if (p_Point2D.IsInPolygon(l_SnapPolygon))
                        return l_Line;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first candidate within p_Radius in enumeration order, not the nearest one.
        /// </summary>
        private static CPoint2D FindPoint(CPoint2D p_Point, IEnumerable<CPoint2D> p_Points, double p_Radius)
        {
            double l_IsInCircleSquareRadiusSnapSize = p_Radius * p_Radius;
            foreach (CPoint2D l_Point in p_Points)
            {
                if (l_Point.IsInCircleSquareRadius(p_Point, l_IsInCircleSquareRadiusSnapSize))
                    return l_Point;
            }
            return null;
        }

        /// <summary>
        /// Every live line whose snap rectangle contains the point overwrites the result, so the
        /// last hit in iteration order is returned.
        /// </summary>
        public CLine FindLine(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CLine l_Line = null;
            foreach (CMeasurement l_Measurement in this)
            {
                CLine l_CurrentLine = l_Measurement as CLine;
                if (l_CurrentLine != null && !l_CurrentLine.Deleted)
                {
                    CPoint2D[] l_SnapPolygon = BuildSnapPolygon(l_CurrentLine, p_SnapRadius, p_Projection);
                    if (p_Point2D.IsInPolygon(l_SnapPolygon))
                        l_Line = l_CurrentLine;
                }
            }
            return l_Line;
        }


        /// <summary>
        /// Among live areas whose projected outline contains the point, picks the one whose
        /// projected center is closest to the point.
        /// </summary>
        public CAreaVol FindArea(CPoint2D p_Point2D, ITransformation3DTo2D p_Projection)
        {
            CAreaVol l_AreaVol = null;
            double l_MinDist = double.MaxValue;
            foreach (CMeasurement l_Measurement in this)
            {
                if (!l_Measurement.Deleted && l_Measurement is CAreaVol)
                {
                    // A snap radius of 0 is passed because the area outline is used as it is and
                    // no margin is added.
                    CPoint2D[] l_SnapPolygon = BuildSnapPolygon(l_Measurement, 0, p_Projection);
                    if (p_Point2D.IsInPolygon(l_SnapPolygon))
                    {
                        CAreaVol l_CurrentAreaVol = (CAreaVol)l_Measurement;
                        double l_ActualDistance = p_Point2D.GetDistance(l_CurrentAreaVol.GetCenter(p_Projection));
                        if (l_ActualDistance < l_MinDist)
                        {
                            l_AreaVol = (CAreaVol)l_Measurement;
                            l_MinDist = l_ActualDistance;
                        }
                    }
                }
            }
            return l_AreaVol;
        }

        /// <summary>
        /// A circle is hit when the point's distance from the projected center differs from the
        /// radius by less than p_SnapRadius. For example, with radius 10 and snap radius 1,
        /// distances between 9 and 11 (both ends excluded) hit. The last matching circle wins.
        /// </summary>
        public CCircle FindCircle(CPoint2D p_Point2D, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CCircle l_Circle = null;
            foreach (CMeasurement l_Measurement in this)
            {
                if (!l_Measurement.Deleted && l_Measurement is CCircle)
                {
                    CCircle l_CurrentCircle = (CCircle)l_Measurement;
                    CModelPoint l_ModelPoint = l_CurrentCircle.Center.ModelPoint;
                    double l_Dist = p_Point2D.GetDistance(p_Projection.Transform(l_ModelPoint));
                    if (Math.Abs(l_Dist - l_CurrentCircle.Radius) < p_SnapRadius)
                    {
                        l_Circle = (CCircle)l_Measurement;
                    }

                }
            }
            return l_Circle;
        }

        /// <summary>
        /// Dispatches on the runtime type. Lines get a snap rectangle and areas their projected
        /// vertices; any other measurement yields null.
        /// </summary>
        public static CPoint2D[] BuildSnapPolygon(CMeasurement p_Measurement, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CPoint2D[] l_SnapPolygon = null;
            if (p_Measurement is CLine)
            {
                l_SnapPolygon = BuildSnapPolygon((CLine)p_Measurement, p_SnapRadius, p_Projection);
            }
            else if (p_Measurement is CAreaVol)
            {
                CAreaVol l_AreVol = (CAreaVol)p_Measurement;
                l_SnapPolygon = l_AreVol.GetProjectedVertices(p_Projection);
            }
            return l_SnapPolygon;
        }

        /// <summary>
        /// Builds a rectangle around the projected segment: the direction divided by its length and
        /// scaled by the snap radius gives an offset that is turned 90 degrees on both sides. For
        /// P0=(0,0), P1=(10,0) and radius 2, DesX=2 and DesY=0, which gives (0,2), (0,-2), (10,-2),
        /// (10,2). The rectangle does not extend past the endpoints.
        /// </summary>
        public static CPoint2D[] BuildSnapPolygon(CLine p_Line, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CPoint2D l_P0 = p_Line.StartPoint.ModelPoint.ToPoint2D(p_Projection);
            CPoint2D l_P1 = p_Line.EndPoint.ModelPoint.ToPoint2D(p_Projection);
            double l_DesX = ((l_P1.X - l_P0.X) / l_P0.GetDistance(l_P1)) * p_SnapRadius;
            double l_DesY = ((l_P1.Y - l_P0.Y) / l_P0.GetDistance(l_P1)) * p_SnapRadius;
            CPoint2D[] l_SnapPolygon = new CPoint2D[]{
                                                new CPoint2D(l_P0.X - l_DesY, l_P0.Y + l_DesX),
                                                new CPoint2D(l_P0.X + l_DesY, l_P0.Y - l_DesX),
                                                new CPoint2D(l_P1.X + l_DesY, l_P1.Y - l_DesX),
                                                new CPoint2D(l_P1.X - l_DesY, l_P1.Y + l_DesX)};
            return l_SnapPolygon;
        }

        /// <summary>
        /// Same rectangle construction as the CLine overload, but the endpoints are already 2D, so
        /// no projection step is applied.
        /// </summary>
        public static CPoint2D[] BuildSnapPolygon(CImportedLine p_Line, double p_SnapRadius, ITransformation3DTo2D p_Projection)
        {
            CPoint2D l_P0 = p_Line.StartPoint;
            CPoint2D l_P1 = p_Line.EndPoint;
            double l_DesX = ((l_P1.X - l_P0.X) / l_P0.GetDistance(l_P1)) * p_SnapRadius;
            double l_DesY = ((l_P1.Y - l_P0.Y) / l_P0.GetDistance(l_P1)) * p_SnapRadius;
            CPoint2D[] l_SnapPolygon = new CPoint2D[]{
                                                new CPoint2D(l_P0.X - l_DesY, l_P0.Y + l_DesX),
                                                new CPoint2D(l_P0.X + l_DesY, l_P0.Y - l_DesX),
                                                new CPoint2D(l_P1.X + l_DesY, l_P1.Y - l_DesX),
                                                new CPoint2D(l_P1.X - l_DesY, l_P1.Y + l_DesX)};
            return l_SnapPolygon;
        }

        /// <summary>
        /// Looks at the lines meeting at one endpoint of p_Line (the end point if p_EndPoint is
        /// true, otherwise the start point). It returns the one that forms the smallest absolute
        /// angle with p_Line at that pivot.
        /// </summary>
        public virtual CLine GetLineWithSmallestAngle(CLine p_Line, bool p_EndPoint, ITransformation3DTo2D p_Transformation)
        {
            CLine l_LineWithSmallestAngle = null;
            double l_SmallestAngle = Math.PI * 2;
            CPoint l_StartPoint = p_EndPoint ? p_Line.EndPoint : p_Line.StartPoint;
            CPoint l_EndPoint = p_EndPoint ? p_Line.StartPoint : p_Line.EndPoint;
            List<CLine> l_Lines = CLine.GetLinesFromPoint(l_StartPoint, this, true, true);
            // With one line or none at the pivot, only p_Line itself can be there, so null is
            // returned.
            if (l_Lines.Count > 1)
            {
                l_Lines.Remove(p_Line);
                foreach (CLine l_Line in l_Lines)
                {
                    CPoint l_TransferPoint = (l_StartPoint == l_Line.EndPoint) ? l_Line.StartPoint : l_Line.EndPoint;
                    // The angle is measured at the pivot between p_Line's far end and the
                    // neighbour's far end. The null check makes the first candidate win regardless
                    // of the 2π starting value.
                    double l_Angle = Math.Abs(l_StartPoint.ModelPoint.GetAngle(l_EndPoint.ModelPoint, l_TransferPoint.ModelPoint, p_Transformation));
                    if (l_LineWithSmallestAngle == null || l_Angle < l_SmallestAngle)
                    {
                        l_SmallestAngle = l_Angle;
                        l_LineWithSmallestAngle = l_Line;
                    }
                }
            }
            return l_LineWithSmallestAngle;
        }

        /// <summary>
        /// Uses the start point as the pivot and returns the signed angle to the best neighbour,
        /// unlike the absolute value used for the selection. It returns NaN when no neighbouring
        /// line exists.
        /// </summary>
        public virtual double GetSmallestAngle(CLine p_Line, ITransformation3DTo2D p_Transformation)
        {
            CLine l_NextLine = GetLineWithSmallestAngle(p_Line, false, p_Transformation);
            if (l_NextLine != null)
            {
                CPoint l_StartPoint = p_Line.StartPoint;
                CPoint l_EndPoint = p_Line.EndPoint;
                CPoint l_TransferPoint = (l_StartPoint == l_NextLine.EndPoint) ? l_NextLine.StartPoint : l_NextLine.EndPoint;
                return l_StartPoint.ModelPoint.GetAngle(l_EndPoint.ModelPoint, l_TransferPoint.ModelPoint, p_Transformation);
            }
            else
            {
                return double.NaN;
            }
        }



        /// <summary>
        /// Clones non-builder measurements first and builders afterwards. When a builder's AddClone
        /// runs, the new list already holds the clones of every other measurement.
        /// </summary>
        public override object Clone()
        {
            List<CMeasurement> l_MeasurementBuilders = new List<CMeasurement>();
            CProjectedMeasurementCollection l_ClonedList;

            lock (this)
            {
                l_ClonedList = new CProjectedMeasurementCollection();
                foreach (CMeasurement l_Measurement in this)
                {
                    if (l_Measurement is CMeasurementBuilder)
                        l_MeasurementBuilders.Add(l_Measurement);
                    else
                        l_Measurement.AddClone(l_ClonedList);
                }

                foreach (CMeasurementBuilder l_MeasurementBuilder in l_MeasurementBuilders)
                    l_MeasurementBuilder.AddClone(l_ClonedList);
                return l_ClonedList;
            }
        }

        /// <summary>
        /// Produces a header line followed by one line per measurement, deleted ones included.
        /// </summary>
        public override string ToString()
        {
            StringBuilder l_SB = new StringBuilder();
            l_SB.AppendLine("Projected Measurements:");
            foreach (CMeasurement l_Measurement in this)
                l_SB.AppendLine(l_Measurement.ToString());
            return l_SB.ToString();
        }
    }
}
