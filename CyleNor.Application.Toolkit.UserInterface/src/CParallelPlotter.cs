/*
 * Draws the parallel-line tool view: the sensor, a reference line with its end points, two lines
 * parallel to it at a set distance on either side, and the targeted points. Paint takes every
 * input from a CParallelController, so a controller of another type fails at the cast. Each
 * parallel offset is built in 3D on the reference plane, projected back to 2D, and clipped to the
 * rectangle in _Dimension before drawing. GetDimension makes the view square around the first
 * line's centre, or around the sensor when there are no lines.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.Application.Toolkit.UserInterface
{
    /// <summary>
    /// Plotter paired with CParallelController.
    /// </summary>
    internal class CParallelPlotter : CToolPlotter
    {
        #region Construction

        internal CParallelPlotter()
            : base()
        {
        }

        #endregion

        #region CToolPlotter

        public override void Paint(CToolController p_Controller)
        {

            CParallelController l_Con = (CParallelController)p_Controller;
            IList<CSensorPointLine> l_TargetedLines = l_Con.TargetedPoints;
            CSensorPointLine l_AnchorLine = l_Con.ReferenceLine;

            // Nothing is drawn until the zoom is positive and the controller has both targeted
            // lines and a reference line.
            if (ZoomFactor > 0 && l_TargetedLines != null && l_AnchorLine != null)
            {
                CPoint2D l_SensorLocation = l_Con.SensorLocation;
                CPlane l_ProjectionPlane = l_Con.ReferencePlane;
                CProjection l_Projection = l_Con.Projection;

                // The reference area is drawn before the points, so the points are drawn over the
                // lines.
                PlotReferenceArea(l_TargetedLines, l_ProjectionPlane, l_Con.SensorLocation3D, 
                    l_Con.SensorLocation, l_AnchorLine, l_Con.DistanceToParallel, l_Projection.IsGroundView);

                // The loop starts at 1, so entry 0 of TargetedPoints is not drawn as a targeted
                // point; indexes are kept, so labels stay 1-based in list order.
                for (int i = 1; i < l_TargetedLines.Count; ++i)
                {
                    CSensorPointLine l_Line = l_TargetedLines[i];
                    // A point is active when its end point equals the controller's ActivePoint.
                    PlotTargetedPoint(l_ProjectionPlane, l_Line, 
                        l_Line.EndPt == l_Con.ActivePoint, i);
                }
            }
        }

        private void PlotTargetedPoint(CPlane p_ProjectionPlane, CSensorPointLine p_TargetedLine, bool p_IsActive, int p_LabelId)
        {
            // the active point is labelled
            if (p_IsActive) 
            {
                // The label is the point's index in TargetedPoints, as text.
                PlotPoint(p_TargetedLine.EndPt2D, p_IsActive, Convert.ToString(p_LabelId));
            }
            else
            {
                PlotPoint(p_TargetedLine.EndPt2D, p_IsActive);
            }
        }

        // plane through three points
        private CPlane GetProjectionPlane(CModelPoint p_p1, CModelPoint p_p2, CModelPoint p_p3)
        {
            // The normal is the cross product of p1→p2 and p1→p3, so swapping p2 and p3 flips its
            // direction.
            CVector l_Vect = CVector.CrossProduct(new CVector(p_p1, p_p2), new CVector(p_p1, p_p3));
            return new CPlane(p_p1, l_Vect);
        }

        private void PlotReferenceArea(IList<CSensorPointLine> p_Lines, CPlane p_ProjectionPlane, CModelPoint p_SensorLocation3D,
            CPoint2D p_SensorLocation, CSensorPointLine p_ReferenceLine, double p_DistanceToParallel, bool p_GroundView)
        {
            PlotSensor(p_SensorLocation, p_GroundView);
            PlotLine(p_ReferenceLine.StartPt2D, p_ReferenceLine.EndPt2D, false);
            PlotPoint(p_ReferenceLine.StartPt2D, false);
            PlotPoint(p_ReferenceLine.EndPt2D, false);
            // The reference line is offset once by +distance and once by −distance, giving one
            // parallel on each side.
            PlotParallelLine(p_Lines, p_ProjectionPlane, p_SensorLocation3D, p_SensorLocation,
                p_ReferenceLine, p_DistanceToParallel);
            PlotParallelLine(p_Lines, p_ProjectionPlane, p_SensorLocation3D, p_SensorLocation,
                p_ReferenceLine, -p_DistanceToParallel);
        }

        private void PlotParallelLine(IList<CSensorPointLine> p_Lines, CPlane p_ProjectionPlane, CModelPoint p_SensorLocation3D,
            CPoint2D p_SensorLocation, CSensorPointLine p_RefLine, double p_Distance)
        {
            CLine2D l_Parallel = GetParallel(p_ProjectionPlane, p_SensorLocation3D, p_RefLine, p_Distance);
            // A null segment means the parallel does not cross the view rectangle, and nothing is
            // drawn.
            CLineSegment2D l_Segment = GetSegment(l_Parallel, _Dimension);

            if (l_Segment != null)
            {
                PlotLine(l_Segment.StartPoint, l_Segment.EndPoint, false, true);
            }
        }

        // calculate the line parallel to p_RefLine and located at p_Distance onto the projection plane
        private CLine2D GetParallel(CPlane p_ProjectionPlane, CModelPoint p_SensorLocation3D, CSensorPointLine p_RefLine, double p_Distance)
        {
            CProjection l_Projection = p_ProjectionPlane.GetProjection(p_SensorLocation3D);
            // The 2D end points are lifted onto the plane as seen from the sensor, so the offset
            // is measured in model units, not screen units.
            CModelPoint l_StartPt3D = l_Projection.GetPoint3D(p_RefLine.StartPt2D);
            CModelPoint l_EndPt3D = l_Projection.GetPoint3D(p_RefLine.EndPt2D);
            CVector l_Normal = new CVector(l_StartPt3D, l_EndPt3D);
            // Crossing the line direction with the plane normal gives a vector that lies in the
            // plane and is perpendicular to the line.
            CVector l_CrossVector = CVector.CrossProduct(l_Normal, p_ProjectionPlane.Normal);
            // Scales that vector to length |p_Distance|, and the sign picks the side; e.g. a cross
            // vector of length 4 with distance −2 is scaled by −0.5, giving length 2 pointing the
            // other way.
            CVector l_ParallelVector = (p_Distance / l_CrossVector.Length) * l_CrossVector;
            CModelPoint l_XModel = new CModelPoint(l_StartPt3D, l_ParallelVector);
            CPoint2D l_XPoint = l_Projection.Transform(l_XModel);
            CLine2D l_RefLine = new CLine2D(p_RefLine.StartPt2D, p_RefLine.EndPt2D);

            // The offset start point, projected back to 2D, is the point the 2D parallel must pass
            // through.
            return l_RefLine.GetParallel(l_XPoint);
        }

        // calculate the segment on the parallel line inside the rectangle p_Dimension2D
        private CLineSegment2D GetSegment(CLine2D p_Parallel, CDimension2D p_Dimension2D)
        {
            CLineSegment2D l_Segment2D = null;
            // Edges in order: left, bottom, right, top; the search below pairs each edge with the
            // one after it.
            CLine2D[] l_RectLines = new CLine2D[4] {new CLine2D( 
                new CPoint2D(p_Dimension2D.Left, p_Dimension2D.Top), 
                new CPoint2D(p_Dimension2D.Left, p_Dimension2D.Bottom)),
                 new CLine2D(
                new CPoint2D(p_Dimension2D.Left, p_Dimension2D.Bottom), 
                new CPoint2D(p_Dimension2D.Right, p_Dimension2D.Bottom)),
            new CLine2D(
                new CPoint2D(p_Dimension2D.Right, p_Dimension2D.Bottom), 
                new CPoint2D(p_Dimension2D.Right, p_Dimension2D.Top)),
            new CLine2D(
                new CPoint2D(p_Dimension2D.Right, p_Dimension2D.Top), 
                new CPoint2D(p_Dimension2D.Left, p_Dimension2D.Top))
            };

            CDimension2D l_Dim = p_Dimension2D.Extend(0.01, 0.01);
            l_Dim = l_Dim.Extend(-0.01, -0.01);
            CPoint2D l_IPoint = null;
            CPoint2D l_FPoint = null;

            // i runs 0 to 2; the first edge whose intersection lies inside the rectangle gives the
            // start point, then only the following edges are tried for the end point. E.g. a
            // horizontal parallel: left edge at i=0 gives the start; if the bottom edge gives no
            // contained intersection, the right edge at i=1 gives the end.
            for (int i = 0; i < l_RectLines.Length - 1 && (l_IPoint == null || l_FPoint == null); ++i)
            {
                if (l_IPoint == null)
                {
                    CPoint2D l_IInter = l_RectLines[i].IntersectionWith(p_Parallel);
                    // The edges are full lines, so an intersection can fall outside the rectangle;
                    // only contained ones count.
                    if (l_IInter != null && l_Dim.Contains(l_IInter)) 
                    {
                        l_IPoint = l_IInter;
                    }
                }

                if (l_IPoint != null && l_FPoint == null)
                {
                    CPoint2D l_FInter = l_RectLines[i + 1].IntersectionWith(p_Parallel);
                    if (l_FInter != null && l_Dim.Contains(l_FInter))
                    {
                        l_FPoint = l_FInter;
                    }
                }
            }

            // Without both end points the result is null.
            if (l_IPoint != null && l_FPoint != null)
            {
                l_Segment2D = new CLineSegment2D(l_IPoint, l_FPoint); 
            }

            return l_Segment2D;
        }

        // the dimension must be square
        public override CDimension2D GetDimension(IList<CSensorPointLine> p_Lines, CPoint2D p_SensorLocation)
        {
            CDimension2D l_Dimension2D = base.GetDimension(p_Lines, p_SensorLocation);

            l_Dimension2D = GetExtendedDimension(l_Dimension2D);

            CPoint2D l_Center;

            // With no lines, the view is centred on the sensor.
            if (p_Lines.Count > 0)
            {
                l_Center = p_Lines[0].GetCenterPoint();
            }
            else
            {
                l_Center = p_SensorLocation;
            }

            return CDimension2D.CreateCenteredDimension(l_Dimension2D, l_Center);
        }

        private CDimension2D GetExtendedDimension(CDimension2D p_Dim)
        {
            CDimension2D l_Dimension2D = null;
            if (p_Dim != null)
            {
                double l_Ratio = (double)_PanelSize.Width / (double)_PanelSize.Height;
                // The side is the larger extent times the panel's width/height ratio; e.g. a 10×6
                // area in an 800×400 panel gives 20.
                double l_Size = Math.Max(p_Dim.Height, p_Dim.Width) * l_Ratio;

                double l_DeltaY = 0.5 * (p_Dim.Height - l_Size);
                // Half the size difference moves the origin so the centre stays put: for 10×6 to
                // 20×20, x moves by −5 and y by −7.
                double l_DeltaX = 0.5 * (p_Dim.Width - l_Size);

                l_Dimension2D = new CDimension2D(p_Dim.Left + l_DeltaX, p_Dim.Bottom + l_DeltaY, l_Size, l_Size);
            }
            return l_Dimension2D;
        }

        #endregion
    }
}
