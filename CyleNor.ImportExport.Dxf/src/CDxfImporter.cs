/*
 * Reads DXF drawings through netDxf into lists of 2D points, lines and circles, either to build a
 * CImportedPointCloud or to render a preview bitmap with size and point-count texts. Import and
 * Preview each load the file and call ImportEntities, which runs one AddEntities overload per
 * entity kind. Every coordinate goes through AddPoint, so lines and circles are built from the
 * points it returns, and AddLine and AddCircle drop duplicates. Preview then sizes the drawing
 * from the collected points and circles and hands it to Plot, which draws the DXF lines, polylines
 * and circles and then the collected points. Z coordinates are dropped throughout.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

using netDxf;
using netDxf.Entities;
using Point = System.Drawing.Point;

using log4net;

using CyleNor.ImportExport.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;

namespace CyleNor.ImportExport.Dxf
{
    public class CDxfImporter : CImporter
    {
        /// <summary>
        /// Only forwards the logger to CImporter, whose Logger property is used for the debug
        /// counts in Import.
        /// </summary>
        public CDxfImporter(ILog p_Logger) : base(p_Logger)
        {
        }

        public override EImportFileType FileType
        {
            get { return EImportFileType.Dxf; }
        }

        /// <summary>
        /// Returns null when no points were collected. Every line, circle, polyline vertex and
        /// insert also adds a point, so null means the drawing had none of these entities. Errors
        /// from netDxf while loading are not caught here and reach the caller.
        /// </summary>
        public override CImportedPointCloud Import(string p_FullFileName)
        {
            CImportedPointCloud importedPointCloud = null;

            DxfDocument dxfFile = new DxfDocument();
            dxfFile.Load(p_FullFileName);

            // Only the raw POINT and LINE counts are logged, taken before any duplicate filtering;
            // circles, polylines and inserts are not counted.
            int dxfPointCount = dxfFile.Points.Count;
            int dxfLineCount = dxfFile.Lines.Count;
            Logger.Debug("Dxf points: " + dxfPointCount.ToString(CultureInfo.InvariantCulture));
            Logger.Debug("Dxf lines: " + dxfLineCount.ToString(CultureInfo.InvariantCulture));

            List<CPoint2D> importedPoints = new List<CPoint2D>();
            List<CImportedLine> importedLines = new List<CImportedLine>();
            List<CImportedCircle> importedCircles = new List<CImportedCircle>();
            ImportEntities(dxfFile, ref importedPoints, ref importedLines, ref importedCircles);

            // Lines and circles reach the point cloud only together with a non-empty point list.
            if (importedPoints.Count > 0)
            {
                importedPointCloud = new CImportedPointCloud();
                importedPointCloud.FileName = p_FullFileName;

                importedPointCloud.SetPointCloud(importedPoints, importedLines, importedCircles);
            }
            return importedPointCloud;
        }

        /// <summary>
        /// Slot 0 is filled before the try block, so the file name is available even when loading
        /// fails. Slots 1 to 3 (width, height and point count) are filled only when the whole
        /// preview succeeds.
        /// </summary>
        public override void Preview(string p_FullFileName, Size p_ImageSize, out Bitmap p_Sketch, out string[] p_Substs)
        {
            p_Substs = new string[5];
            p_Substs[0] = System.IO.Path.GetFileName(p_FullFileName);

            // Any exception from loading, collecting, drawing or formatting is swallowed and
            // leaves p_Sketch null, so callers test the bitmap instead of catching.
            try
            {
                DxfDocument dxfFile = new DxfDocument();
                dxfFile.Load(p_FullFileName);

                List<CPoint2D> importedPoints = new List<CPoint2D>();
                List<CImportedLine> importedLines = new List<CImportedLine>();
                List<CImportedCircle> importedCircles = new List<CImportedCircle>();
                ImportEntities(dxfFile, ref importedPoints, ref importedLines, ref importedCircles);

                // The extent of the points and the extent of the circles are combined with the +
                // operator of CDimension2D. This single dimension drives both the plot scale and
                // the width and height texts.
                CDimension2D dimension = GetDimension(importedPoints) + GetDimension(importedCircles);

                // The bitmap is 24-bit RGB with no alpha, and Plot clears it to white first. The
                // using block disposes only the Graphics, and the bitmap goes back to the caller
                // through p_Sketch.
                p_Sketch = new Bitmap(p_ImageSize.Width, p_ImageSize.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                using (Graphics graphics = Graphics.FromImage(p_Sketch))
                {
                    Plot(graphics, dxfFile, importedPoints, dimension, p_ImageSize);
                }

                // Width and height are formatted in the current localization units, while the
                // point count uses invariant-culture digits.
                CUnits formatUnits = CLocalization.Instance.Units;
                p_Substs[1] = formatUnits.GetFormattedValue(dimension.Width, CyleNor.Core.Messaging.EResultValueType.eDistance);
                p_Substs[2] = formatUnits.GetFormattedValue(dimension.Height, CyleNor.Core.Messaging.EResultValueType.eDistance);
                p_Substs[3] = importedPoints.Count.ToString(CultureInfo.InvariantCulture);
            }
            catch
            {
                p_Sketch = null;
            }
        }

        /// <summary>
        /// The call order fixes the order of the point list: POINT locations come first, then line
        /// endpoints, circle centers, polyline vertices and insert points. LINE entities and
        /// polyline edges share one line list, so a polyline edge that IsSame matches to an earlier
        /// LINE is skipped.
        /// </summary>
        private void ImportEntities(DxfDocument p_DxfFile,
                                    ref List<CPoint2D> p_ImportedPoints,
                                    ref List<CImportedLine> p_ImportedLines,
                                    ref List<CImportedCircle> p_ImportedCircles)
        {
            AddEntities(p_DxfFile.Points, ref p_ImportedPoints);
            AddEntities(p_DxfFile.Lines, ref p_ImportedPoints, ref p_ImportedLines);
            AddEntities(p_DxfFile.Circles, ref p_ImportedPoints, ref p_ImportedCircles);
            AddEntities(p_DxfFile.Polylines, ref p_ImportedPoints, ref p_ImportedLines);
            AddEntities(p_DxfFile.Inserts, ref p_ImportedPoints);
        }

        /// <summary>
        /// POINT entities contribute only their location, and the point returned by AddPoint is not
        /// needed here.
        /// </summary>
        private void AddEntities(IEnumerable<netDxf.Entities.Point> p_DxfPoints, ref List<CPoint2D> p_ImportedPoints)
        {
            foreach (netDxf.Entities.Point dxfPoint in p_DxfPoints)
            {
                AddPoint(dxfPoint.Location, ref p_ImportedPoints);
            }
        }

        /// <summary>
        /// Each LINE adds two points and one line built from the instances AddPoint returns, so the
        /// line refers to the same objects that were handed back for the point list.
        /// </summary>
        private void AddEntities(IEnumerable<Line> p_DxfLines, ref List<CPoint2D> p_ImportedPoints, ref List<CImportedLine> p_ImportedLines)
        {
            CPoint2D startPoint, endPoint;
            foreach (Line dxfLine in p_DxfLines)
            {
                startPoint = AddPoint(dxfLine.StartPoint, ref p_ImportedPoints);
                endPoint = AddPoint(dxfLine.EndPoint, ref p_ImportedPoints);
                AddLine(new CImportedLine(startPoint, endPoint), ref p_ImportedLines);
            }
        }

        /// <summary>
        /// Links each vertex to the previous one in order. For a closed Polyline or
        /// LightWeightPolyline, the first vertex is remembered and joined to the last vertex after
        /// the loop. For example, a closed lightweight polyline A, B, C gives the edges A-B, B-C
        /// and then A-C. The Polyline3d branch has no closing step.
        /// </summary>
        private void AddEntities(IEnumerable<IPolyline> p_DxfPolylines, ref List<CPoint2D> p_ImportedPoints, ref List<CImportedLine> p_ImportedLines)
        {
            CPoint2D firstPoint, previousPoint, vertexPoint;

            foreach (IPolyline dxfPolyline in p_DxfPolylines)
            {
                // The reset happens per polyline so that no edge joins the last vertex of one
                // polyline to the first vertex of the next.
                firstPoint = previousPoint = vertexPoint = null;

                if (dxfPolyline is Polyline)
                {
                    foreach (PolylineVertex vertex in ((Polyline)dxfPolyline).Vertexes)
                    {
                        vertexPoint = AddPoint(vertex.Location, ref p_ImportedPoints);
                        // firstPoint stays null for an open polyline, and that skips the closing
                        // edge after the loop.
                        if (((Polyline)dxfPolyline).IsClosed && firstPoint == null) firstPoint = vertexPoint;
                        if (previousPoint != null)
                        {
                            AddLine(new CImportedLine(previousPoint, vertexPoint), ref p_ImportedLines);
                        }
                        previousPoint = vertexPoint;
                    }
                    // For a closed polyline with a single vertex A, both firstPoint and
                    // vertexPoint are A, so a zero-length line A-A is passed to AddLine.
                    if (firstPoint != null)
                    {
                        AddLine(new CImportedLine(firstPoint, vertexPoint), ref p_ImportedLines);
                    }
                }
                else if (dxfPolyline is Polyline3d)
                {
                    foreach (Polyline3dVertex vertex in ((Polyline3d)dxfPolyline).Vertexes)
                    {
                        vertexPoint = AddPoint(vertex.Location, ref p_ImportedPoints);
                        if (previousPoint != null)
                        {
                            AddLine(new CImportedLine(previousPoint, vertexPoint), ref p_ImportedLines);
                        }
                        previousPoint = vertexPoint;
                    }
                }
                else if (dxfPolyline is  LightWeightPolyline)
                {
                    foreach (LightWeightPolylineVertex vertex in ((LightWeightPolyline)dxfPolyline).Vertexes)
                    {
                        vertexPoint = AddPoint(vertex.Location, ref p_ImportedPoints);
                        if (((LightWeightPolyline)dxfPolyline).IsClosed && firstPoint == null) firstPoint = vertexPoint;
                        if (previousPoint != null)
                        {
                            AddLine(new CImportedLine(previousPoint, vertexPoint), ref p_ImportedLines);
                        }
                        previousPoint = vertexPoint;
                    }
                    if (firstPoint != null)
                    {
                        AddLine(new CImportedLine(firstPoint, vertexPoint), ref p_ImportedLines);
                    }
                }
            }
        }

        /// <summary>
        /// The center is stored as an ordinary point with its X and Y taken as they are. Only the
        /// radius is converted, with GetDelocalizedValue for distances.
        /// </summary>
        private void AddEntities(IEnumerable<Circle> p_DxfCircles, ref List<CPoint2D> p_ImportedPoints, ref List<CImportedCircle> p_ImportedCircles)
        {
            CPoint2D center;
            double radius;
            foreach (Circle dxfCircle in p_DxfCircles)
            {
                center = AddPoint(dxfCircle.Center, ref p_ImportedPoints);
                radius = CLocalization.Instance.Units.GetDelocalizedValue((double)dxfCircle.Radius, CyleNor.Core.Messaging.EResultValueType.eDistance);
                AddCircle(new CImportedCircle(center, radius), ref p_ImportedCircles);
            }
        }

        /// <summary>
        /// A block reference counts only as its insertion point; the geometry inside the block is
        /// not read.
        /// </summary>
        private void AddEntities(IEnumerable<Insert> p_DxfInserts, ref List<CPoint2D> p_ImportedPoints)
        {
            foreach (Insert dxfInsert in p_DxfInserts)
            {
                AddPoint(dxfInsert.InsertionPoint, ref p_ImportedPoints);
            }
        }

        /// <summary>
        /// Both overloads keep only X and Y and return whatever the CPoint2D overload of AddPoint
        /// returns. Callers build their lines and circles from that returned instance.
        /// </summary>
        private CPoint2D AddPoint(Vector3f p_Point, ref List<CPoint2D> p_Points)
        {
            CPoint2D importedPoint = new CPoint2D(p_Point.X, p_Point.Y);
            importedPoint = AddPoint(importedPoint, ref p_Points);
            return importedPoint;
        }

        private CPoint2D AddPoint(Vector2f p_Point, ref List<CPoint2D> p_Points)
        {
            CPoint2D importedPoint = new CPoint2D(p_Point.X, p_Point.Y);
            importedPoint = AddPoint(importedPoint, ref p_Points);
            return importedPoint;
        }

        /// <summary>
        /// Each new line is checked against every stored line, so n lines cost on the order of n²
        /// IsSame calls. When two lines match, the first one stored is kept.
        /// </summary>
        private void AddLine(CImportedLine p_Line, ref List<CImportedLine> p_ImportedLines)
        {
            foreach (CImportedLine importedLine in p_ImportedLines)
            {
                if (p_Line.IsSame(importedLine, true)) return;
            }
            p_ImportedLines.Add(p_Line);
        }

        /// <summary>
        /// Uses the same first-wins duplicate filter as AddLine, here with CImportedCircle.IsSame.
        /// </summary>
        private void AddCircle(CImportedCircle p_Circle, ref List<CImportedCircle> p_ImportedCircles)
        {
            foreach (CImportedCircle importedCircle in p_ImportedCircles)
            {
                if (p_Circle.IsSame(importedCircle)) return;
            }
            p_ImportedCircles.Add(p_Circle);
        }

        /// <summary>
        /// The background is always cleared to white. If GetZoomFactor returns zero or less,
        /// nothing else is drawn. Later calls paint over earlier ones, so the points appear on top
        /// of the lines, polylines and circles.
        /// </summary>
        private void Plot(Graphics p_Graphics, DxfDocument p_DxfFile, List<CPoint2D> p_Points, CDimension2D p_Dimension, Size p_Size)
        {
            p_Graphics.Clear(Color.White);

            double zoomFactor = GetZoomFactor(p_Dimension, p_Size);
            if (zoomFactor > 0)
            {
                // Plot draws the DXF entities directly rather than the filtered line and circle
                // lists, so duplicate entities are drawn again. Only the points come from the
                // collected list.
                PlotEntities(p_Graphics, p_DxfFile.Lines, zoomFactor, p_Dimension, p_Size);
                PlotEntities(p_Graphics, p_DxfFile.Polylines, zoomFactor, p_Dimension, p_Size);
                PlotEntities(p_Graphics, p_DxfFile.Circles, zoomFactor, p_Dimension, p_Size);
                PlotPoints(p_Graphics, p_Points, zoomFactor, p_Dimension, p_Size);
            }
        }

        /// <summary>
        /// Each endpoint goes through GetDelocalizedPoint and then ScreenCoordintes, using the same
        /// extent and zoom as every other entity, so lines and points line up.
        /// </summary>
        private void PlotEntities(Graphics p_Graphics, IEnumerable<Line> p_DxfLines, double p_ZoomFactor, CDimension2D p_Dimension, Size p_Size)
        {
            CPoint2D delocalizedStartPoint, delocalizedEndPoint;
            Point screenStartPoint, screenEndPoint;
            foreach (Line dxfLine in p_DxfLines)
            {
                delocalizedStartPoint = GetDelocalizedPoint(dxfLine.StartPoint.X, dxfLine.StartPoint.Y);
                screenStartPoint = ScreenCoordintes(delocalizedStartPoint, p_Dimension, p_ZoomFactor, p_Size);

                delocalizedEndPoint = GetDelocalizedPoint(dxfLine.EndPoint.X, dxfLine.EndPoint.Y);
                screenEndPoint = ScreenCoordintes(delocalizedEndPoint, p_Dimension, p_ZoomFactor, p_Size);

                p_Graphics.DrawLine(Pen, screenStartPoint, screenEndPoint);
            }
        }

        /// <summary>
        /// Follows the same vertex walk as the polyline import: consecutive vertices are joined,
        /// and a closed Polyline or LightWeightPolyline also gets a segment between its first and
        /// last vertex. Nothing is collected here; the segments are only drawn.
        /// </summary>
        private void PlotEntities(Graphics p_Graphics, IEnumerable<IPolyline> p_DxfPolylines, double p_ZoomFactor, CDimension2D p_Dimension, Size p_Size)
        {
            CPoint2D firstPoint, previousPoint, vertexPoint;
            Point previousScreenPoint, vertexScreenPoint;
            Point firstScreenPoint, lastScreenPoint;

            foreach (IPolyline dxfPolyline in p_DxfPolylines)
            {
                firstPoint = previousPoint = vertexPoint = null;

                if (dxfPolyline is Polyline)
                {
                    foreach (PolylineVertex vertex in ((Polyline)dxfPolyline).Vertexes)
                    {
                        vertexPoint = GetDelocalizedPoint(vertex.Location.X, vertex.Location.Y);
                        if (((Polyline)dxfPolyline).IsClosed && firstPoint == null) firstPoint = vertexPoint;

                        // A vertex that GetDelocalizedPoint returns as null is not drawn. It still
                        // becomes previousPoint, so the segment to the next vertex is skipped as
                        // well.
                        if (previousPoint != null && vertexPoint != null)
                        {
                            previousScreenPoint = ScreenCoordintes(previousPoint, p_Dimension, p_ZoomFactor, p_Size);
                            vertexScreenPoint = ScreenCoordintes(vertexPoint, p_Dimension, p_ZoomFactor, p_Size);

                            p_Graphics.DrawLine(Pen, previousScreenPoint, vertexScreenPoint);
                        }
                        previousPoint = vertexPoint;
                    }
                    if (firstPoint != null)
                    {
                        // lastScreenPoint holds the first vertex and firstScreenPoint holds the
                        // last vertex; the segment between them closes the outline.
                        lastScreenPoint = ScreenCoordintes(firstPoint, p_Dimension, p_ZoomFactor, p_Size);
                        firstScreenPoint = ScreenCoordintes(vertexPoint, p_Dimension, p_ZoomFactor, p_Size);

                        p_Graphics.DrawLine(Pen, lastScreenPoint, firstScreenPoint);
                    }
                }
                else if (dxfPolyline is Polyline3d)
                {
                    foreach (Polyline3dVertex vertex in ((Polyline3d)dxfPolyline).Vertexes)
                    {
                        vertexPoint = GetDelocalizedPoint(vertex.Location.X, vertex.Location.Y);

                        if (previousPoint != null && vertexPoint != null)
                        {
                            previousScreenPoint = ScreenCoordintes(previousPoint, p_Dimension, p_ZoomFactor, p_Size);
                            vertexScreenPoint = ScreenCoordintes(vertexPoint, p_Dimension, p_ZoomFactor, p_Size);

                            p_Graphics.DrawLine(Pen, previousScreenPoint, vertexScreenPoint);
                        }
                        previousPoint = vertexPoint;
                    }
                }
                else if (dxfPolyline is LightWeightPolyline)
                {
                    foreach (LightWeightPolylineVertex vertex in ((LightWeightPolyline)dxfPolyline).Vertexes)
                    {
                        vertexPoint = GetDelocalizedPoint(vertex.Location.X, vertex.Location.Y);
                        if (((LightWeightPolyline)dxfPolyline).IsClosed && firstPoint == null) firstPoint = vertexPoint;

                        if (previousPoint != null && vertexPoint != null)
                        {
                            previousScreenPoint = ScreenCoordintes(previousPoint, p_Dimension, p_ZoomFactor, p_Size);
                            vertexScreenPoint = ScreenCoordintes(vertexPoint, p_Dimension, p_ZoomFactor, p_Size);

                            p_Graphics.DrawLine(Pen, previousScreenPoint, vertexScreenPoint);
                        }
                        previousPoint = vertexPoint;
                    }
                    if (firstPoint != null)
                    {
                        lastScreenPoint = ScreenCoordintes(firstPoint, p_Dimension, p_ZoomFactor, p_Size);
                        firstScreenPoint = ScreenCoordintes(vertexPoint, p_Dimension, p_ZoomFactor, p_Size);

                        p_Graphics.DrawLine(Pen, lastScreenPoint, firstScreenPoint);
                    }
                }
            }
        }

        /// <summary>
        /// The radius is converted as on import and then divided by the zoom factor to give pixels.
        /// The int cast is applied before doubling: a radius of 3.7 pixels becomes 3, which gives a
        /// 6 by 6 box around the center.
        /// </summary>
        private void PlotEntities(Graphics p_Graphics, IEnumerable<Circle> p_DxfCircles, double p_ZoomFactor, CDimension2D p_Dimension, Size p_Size)
        {
            CPoint2D center;
            double radius;
            Point screenCenter;

            foreach (Circle dxfCircle in p_DxfCircles)
            {
                center = GetDelocalizedPoint(dxfCircle.Center.X, dxfCircle.Center.Y);

                radius = CLocalization.Instance.Units.GetDelocalizedValue((double)dxfCircle.Radius, CyleNor.Core.Messaging.EResultValueType.eDistance) / p_ZoomFactor;
                screenCenter = ScreenCoordintes(center, p_Dimension, p_ZoomFactor, p_Size);
                // The center is marked with DrawPoint before the circle is drawn around it.
                DrawPoint(p_Graphics, screenCenter);
                p_Graphics.DrawEllipse(Pen, screenCenter.X - (int)radius, screenCenter.Y - (int)radius, (int)radius * 2, (int)radius * 2);
            }
        }
    }
}
