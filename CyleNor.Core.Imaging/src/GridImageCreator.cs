/*
 * Draws a fixed 290 by 240 diagram of four grid points with measure lines labelled with the two
 * grid spacings and, when a shift is to be shown, red lines labelled with the shift values. Points
 * are laid out in local coordinates with y pointing up, and every drawing call maps them through
 * PointToScreen, which adds the margin and flips y into bitmap coordinates. DrawMeasureLine draws
 * a line with end ticks and DrawMeasureText places its label; colors and the font come from
 * CConfiguration.Instance.
 */
using System.Drawing;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;

namespace CyleNor.Core.Imaging
{
    public static class GridImageCreator
    {
        /// <summary>
        /// The local origin lands at bitmap position (50, 190).
        /// </summary>
        private const int margin = 50;
        private const int dist = 100;
        /// <summary>
        /// Distance by which shifted points move; measurelineoffset is the gap between the points
        /// and their measure lines.
        /// </summary>
        private const int offset = 40;
        private const int measurelineoffset = 12;
        private const int _Width = 290;
        private const int _Height = 240;

        /// <summary>
        /// Returns a new bitmap that the caller must dispose.
        /// </summary>
        public static Image Create(CGrid p_Grid, string p_DX, string p_DY, string p_ShiftDX, string p_ShiftDY, string p_LocalizedZero)
        {
            Bitmap result = new Bitmap(_Width, _Height);
            //Grid points
            Point p1 = new Point(0, 0);
            // Unshifted points form a 100 by 100 square: p2 to the right of p1, p3 above it, p4
            // diagonal.
            Point p2 = new Point(dist, 0);
            Point p3 = new Point(0, dist);
            Point p4 = new Point(dist, dist);

            // A shift is shown only when Shiftx is nonzero and its text differs from both the DX
            // text and the localized zero text; p2 and p4 then move up by 40, for example p2 to
            // (100, 40).
            bool showshiftdx = p_Grid.Shiftx != 0 && p_DX != p_ShiftDX && p_DX != p_LocalizedZero;
            if (showshiftdx)
            {
                p2.Offset(new Point(0, offset));
                p4.Offset(new Point(0, offset));
            }
            // p3 and p4 move right by 40; with both shifts, p4 ends at (140, 140).
            bool showshiftdy = p_Grid.Shifty != 0 && p_DY != p_ShiftDY && p_DY != p_LocalizedZero;
            if (showshiftdy)
            {
                p3.Offset(new Point(offset, 0));
                p4.Offset(new Point(offset, 0));
            }

            using (Graphics grx = Graphics.FromImage(result))
            {
                Color colorbackground = CConfiguration.Instance.GetColor(CColorID.COLOR_IMAGEANALYZER_BACKGROUND);

                Pen linepen = new Pen(new SolidBrush(CConfiguration.Instance.GetColor(CColorID.COLOR_IMAGEANALYZER_LINE)));
                Pen linepenred = new Pen(new SolidBrush(Color.Red));
                Brush textbrush = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.COLOR_IMAGEANALYZER_TEXT));
                Brush textbrushred = new SolidBrush(Color.Red);

                grx.Clear(colorbackground);

                //Measureline
                DrawMeasureLine(grx, p1, p3, linepen, false, -measurelineoffset);
                // The DX text labels the vertical line from p1 to p3 at local x -12 (bitmap x 38);
                // the text starts at x -27, vertically centred.
                DrawMeasureText(grx, p_DX, textbrush, new Point(-27, (p1.Y + p3.Y) / 2), false);
                DrawMeasureLine(grx, p1, p2, linepen, true, -measurelineoffset);
                // The DY text labels the horizontal line from p1 to p2 at local y -12, centred at
                // y -27.
                DrawMeasureText(grx, p_DY, textbrush, new Point((p1.X + p2.X) / 2, -27), true);

                if (showshiftdx)
                {
                    // Red vertical line at x p2.X+12 = 112, from y 0 up to p2.Y (40), with its
                    // text starting at x 127.
                    DrawMeasureLine(grx, p1, p2, linepenred, false, p2.X + measurelineoffset);
                    DrawMeasureText(grx, p_ShiftDX, textbrushred, new Point(p2.X + measurelineoffset + 15, (p1.Y + p2.Y) / 2), false);
                }

                if (showshiftdy)
                {
                    // Red horizontal line at y p3.Y+12 = 112, from x 0 to p3.X (40), with its text
                    // centred at y 127.
                    DrawMeasureLine(grx, p1, p3, linepenred, true, p3.Y + measurelineoffset);
                    DrawMeasureText(grx, p_ShiftDY, textbrushred, new Point((p1.X + p3.X) / 2, p3.Y + measurelineoffset + 15), true);
                }

                //Grid Markierungen
                Image gridsymbol = CSymbolGenerator.CreatePoint(8, Color.White, 3, Color.Black);

                // The local offset (-6, 6) puts each symbol's top-left corner 6 pixels left of and
                // above its grid point on the bitmap.
                Point offsetsymbol = new Point(-6, 6);
                grx.DrawImage(gridsymbol, PointToScreen(p1.X + offsetsymbol.X, p1.Y + offsetsymbol.Y));
                grx.DrawImage(gridsymbol, PointToScreen(p3.X + offsetsymbol.X, p3.Y + offsetsymbol.Y));
                grx.DrawImage(gridsymbol, PointToScreen(p2.X + offsetsymbol.X, p2.Y + offsetsymbol.Y));
                grx.DrawImage(gridsymbol, PointToScreen(p4.X + offsetsymbol.X, p4.Y + offsetsymbol.Y));

                gridsymbol.Dispose();
                linepen.Dispose();
                linepenred.Dispose();
                textbrush.Dispose();
                textbrushred.Dispose();
            }

            return result;
        }

        /// <summary>
        /// p_XAxis true draws a horizontal line at local y p_MeasureLinePos between the two X
        /// values; false draws a vertical line at that x between the two Y values. Each end gets a
        /// 4-pixel tick across the line.
        /// </summary>
        private static void DrawMeasureLine(Graphics p_Grx, Point p_Point1, Point p_Point2, Pen p_LinePen, bool p_XAxis, int p_MeasureLinePos)
        {
            if (p_XAxis)
            {
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_Point1.X, p_MeasureLinePos), PointToScreen(p_Point2.X, p_MeasureLinePos));
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_Point1.X, p_MeasureLinePos - 2), PointToScreen(p_Point1.X, p_MeasureLinePos + 2));
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_Point2.X, p_MeasureLinePos - 2), PointToScreen(p_Point2.X, p_MeasureLinePos + 2));
            }
            else
            {
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_MeasureLinePos, p_Point1.Y), PointToScreen(p_MeasureLinePos, p_Point2.Y));
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_MeasureLinePos - 2, p_Point1.Y), PointToScreen(p_MeasureLinePos + 2, p_Point1.Y));
                p_Grx.DrawLine(p_LinePen, PointToScreen(p_MeasureLinePos - 2, p_Point2.Y), PointToScreen(p_MeasureLinePos + 2, p_Point2.Y));
            }
        }

        /// <summary>
        /// Measures the text in the small plot font. With p_HorCenter it centres the text on the
        /// point; otherwise the text starts at the point and is centred only vertically.
        /// </summary>
        private static void DrawMeasureText(Graphics p_Grx, string p_Text, Brush p_Brush, Point p_Pos, bool p_HorCenter)
        {
            Font font = CConfiguration.Instance.SystemSettings.PlotFontSmall;
            SizeF size = p_Grx.MeasureString(p_Text, font);
            Point p = PointToScreen(p_Pos);
            PointF position;
            if (p_HorCenter)
            {
                position = new PointF((float)p.X - size.Width / 2, (float)p.Y - size.Height / 2);
                
            }
            else
            {
                position = new PointF(p.X, (float)p.Y - size.Height / 2);
            }
            p_Grx.DrawString(p_Text, font, p_Brush, position);
        }

        private static Point PointToScreen(Point p_point)
        {
            return PointToScreen(p_point.X, p_point.Y);
        }

        private static Point PointToScreen(int p_X, int p_Y)
        {
            // Adds the margin to x and flips y against the bitmap height: (0, 0) becomes (50, 190)
            // and (100, 100) becomes (150, 90).
            return new Point(margin + p_X, _Height - margin - p_Y);
        }
    }
}
