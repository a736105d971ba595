/*
 * Base class for point-cloud importers. Beyond the abstract Import and Preview, it provides
 * helpers that turn localized coordinates into internal distance units, collect points without
 * duplicates, compute their bounding dimension, and plot them into a preview image. A preview is
 * drawn by getting a dimension, deriving a zoom factor from it and the image size, and mapping
 * each point to pixels inside a fixed margin. The point bitmap and pen are created in the
 * constructor and released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using log4net;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.ImportExport.Common
{
    /// <summary>
    /// Base class of point cloud importers (point few)
    /// </summary>
    public abstract class CImporter
    {
        #region Member variables

        /// <summary>
        /// Pixel gap kept free on every side of the preview image.
        /// </summary>
        protected const int Margin = 5;

        protected ILog Logger;
        /// <summary>
        /// Marker image drawn centred on each plotted point. Its size comes from the configured
        /// plot point diameter.
        /// </summary>
        protected Image BmpPoint;
        protected Pen Pen;
        #endregion
        #region ABSTRACT METHODS AND PROPERTIES

        public abstract EImportFileType FileType
        {
            get;
        }


        public abstract CImportedPointCloud Import(string fullFileName);

        /// <summary>
        /// Retrieve preview sketch from file
        /// </summary>
        /// <param name="fullFileName">Full name of the CSV file</param>
        /// <param name="sketch">Sketch of the point few</param>
        /// <param name="substs">List of measurement substs</param>
        /// <remarks>
        /// Common column names (separated by comma in header line),
        /// exact case sensitive string should be searched for:
        /// X (mandatory) or Recording Easting
        /// Y (mandatory) or Recording Northing
        /// </remarks>
        public abstract void Preview(string fullFileName, Size imageSize, out Bitmap sketch, out string[] substs);
        #endregion

        /// <summary>
        /// Reads the marker diameter and mark colour from CConfiguration, so the configuration must
        /// be available before any importer is built.
        /// </summary>
        protected CImporter(ILog logger)
        {
            Logger = logger;
            var diameter = CConfiguration.Instance.SystemSettings.PlotPointDia;
            BmpPoint = CSymbolGenerator.CreatePoint(diameter, CConfiguration.Instance.GetColor(CColorID.Mark), 1, Color.White);
            Pen = new Pen(Color.Gray);
        }

        #region Protected methods
        /// <summary>
        /// Add point to pointList
        /// </summary>
        /// <param name="point">Point in default coordinates</param>
        /// <param name="points">The list of points</param>
        /// <returns>The duplicate of point instance in the list</returns>
        protected CPoint2D AddPoint(CPoint2D point, ref List<CPoint2D> points)
        {
            // The point is delocalized first, so the comparison and the stored value are both in
            // internal units. A match found by the linear scan returns the existing instance and
            // leaves the list unchanged.
            var newPoint = GetDelocalizedPoint(point);

            foreach (var p in points)
            {
                if (p.IsSamePoint(newPoint))
                    return p;
            }

            points.Add(newPoint);
            return newPoint;
        }

        /// <summary>
        /// Gets delocalized value of distance
        /// </summary>
        /// <param name="point">point</param>
        /// <returns>point with delocalized distance values</returns>
        protected CPoint2D GetDelocalizedPoint(CPoint2D point)
        {
            return GetDelocalizedPoint(point.X, point.Y);
        }

        /// <summary>
        /// Delocalizes passed point
        /// </summary>
        /// <param name="localizedX">Localized x coordinate</param>
        /// <param name="localizedY">Localized y coordinate</param>
        /// <returns>Point with delocalized values</returns>
        protected CPoint2D GetDelocalizedPoint(double localizedX, double localizedY)
        {
            // Both axes are converted as distances, using the current localization units.
            var x = CLocalization.Instance.Units.GetDelocalizedValue(localizedX, EResultValueType.eDistance);
            var y = CLocalization.Instance.Units.GetDelocalizedValue(localizedY, EResultValueType.eDistance);
            return new CPoint2D(x, y);
        }

        protected CDimension2D GetDimension(List<CPoint2D> points)
        {
            // Starts at null and accumulates through CDimension2D's + operator. An empty list
            // therefore returns null.
            CDimension2D dim = null;
            foreach (var p in points)
            {
                dim += p.GetDimension();
            }
            return dim;
        }

        /// <summary>
        /// Same accumulation as for points, using each circle's own dimension. No circles gives
        /// null.
        /// </summary>
        protected CDimension2D GetDimension(List<CImportedCircle> circles)
        {
            CDimension2D dimension = null;
            foreach (var circle in circles)
            {
                dimension += circle.GetDimension();
            }
            return dimension;
        }

        protected void PlotPoints(Graphics graphics, List<CPoint2D> points, double zoomFactor, CDimension2D dimension, Size size)
        {
            foreach (var p in points)
            {
                Point point2D = ScreenCoordintes(p, dimension, zoomFactor, size);
                DrawPoint(graphics, point2D);
            }
        }

        protected void DrawPoint(Graphics graphics, Point point)
        {
            // Shifting by half the marker width centres the image on the point instead of placing
            // its top-left corner there.
            int offset = BmpPoint.Width / 2;
            graphics.DrawImage(BmpPoint, point.X - offset, point.Y - offset);
        }

        protected Point ScreenCoordintes(CPoint2D point2D, CDimension2D dimension, double zoomFactor, Size imageSize)
        {
            var correctedDimension = GetCorrectedDimension(dimension);
            // X grows from the left margin. Y is flipped because screen Y points down. For
            // example, with height 200 and a point on the bottom edge of the dimension, Y = 200 -
            // 5 - 0 = 195.
            var dotPoint = new Point
                {
                    X = Margin + (int)((point2D.X - correctedDimension.Left) / zoomFactor),
                    Y = imageSize.Height - Margin - (int)((point2D.Y - correctedDimension.Bottom) / zoomFactor)
                };
            return dotPoint;
        }

        protected CDimension2D GetCorrectedDimension(CDimension2D dimension)
        {
            // This uses the same correction as GetZoomFactor, so a zero-size cloud maps
            // consistently with its zoom.
            var correctedDimension = dimension.Clone();

            // A flat extent, below 0.001, is widened to 0.1 and shifted down by 0.05, so a single
            // point lands in the middle. Without this the zoom factor would be 0.
            if (correctedDimension.Height < 0.001)
            {
                correctedDimension.Bottom -= 0.05;
                correctedDimension.Height = 0.1;
            }
            if (correctedDimension.Width < 0.001)
            {
                correctedDimension.Left -= 0.05;
                correctedDimension.Width = 0.1;
            }
            return correctedDimension;
        }

        protected double GetZoomFactor(CDimension2D dimension, Size panelSize)
        {
            double zoomFactor;
            if (dimension != null)
            {
                var correctedDimension = GetCorrectedDimension(dimension);

                // The zoom factor is data units per pixel over the area inside the margins. For
                // example, a width of 100 on a 210-pixel panel gives 100 / 200 = 0.5. Taking the
                // larger axis factor makes both axes fit.
                double factorX = correctedDimension.Width / (panelSize.Width - (2 * Margin));
                double factorY = correctedDimension.Height / (panelSize.Height - (2 * Margin));
                zoomFactor = Math.Max(factorX, factorY);
            }
            else
            {
                // With no dimension, which is the result of an empty point list, the factor is 0.
                zoomFactor = 0;
            }
            return zoomFactor;
        }

        /// <summary>
        /// Fields are nulled after disposal, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {

            if (BmpPoint != null)
            {
                BmpPoint.Dispose();
                BmpPoint = null;
            }
            if (Pen != null)
            {
                Pen.Dispose();
                Pen = null;
            }
        }
        #endregion
    }
}
