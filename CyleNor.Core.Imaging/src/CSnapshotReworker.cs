/*
 * Produces the live-view snapshot: Prepare copies the sensor image into a new bitmap and draws
 * overlays on that copy in a fixed order. The order is check point symbols, the active point
 * label, a crosshair whose color follows the image brightness, and a footer band with left and
 * right texts. Later drawings cover earlier ones. Point and font sizes come from the configuration
 * singleton and are scaled to the image width. The caller owns the returned bitmap.
 */
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Core;
using CyleNor.Core.Configuration;
using log4net;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// Die statische Klasse CSnapshotReworker hat den Zweck das Sensor-Bild, 
    /// für die Live-Ansicht so zu bearbeiten, dass die aktuellen Geodaten im Bild überlagert
    /// angezeigt werden.
    /// </summary>
    public static class CSnapshotReworker
    {
        public static Bitmap Prepare(
            Image p_SensorImage,
            List<Point> p_CheckPoints,
            Point p_ActivePoint,
            string p_ActivePointId,
            Point p_CrossHairPosition,
            string p_FootTextLeft,
            string p_FootTextRight,
            ILog p_Logger)
        {
            // Sizes in the settings refer to a 640 px wide image. For example, a 1280 px image
            // gives a factor of 2.0, so a configured point diameter of 8 becomes 16 px.
            var l_ResizeFactor = p_SensorImage.Width / 640.0;   // Bezugsbreite 640 Pixel
            var l_PointDiameterPx = (int)(CConfiguration.Instance.SystemSettings.ViewfinderPointDia * l_ResizeFactor);
            var l_ActiveDiameterPx = CConfiguration.Instance.SystemSettings.ViewfinderActivePointDia;
            var l_PointColor = CConfiguration.Instance.GetColor(CColorID.Mark);
            var l_Font = (float)(CConfiguration.Instance.SystemSettings.ViewfinderFontSize * l_ResizeFactor);
            var l_TextOffsetPt = CConfiguration.Instance.SystemSettings.ViewfinderTextOffset;
            // The offset is scaled on both axes by the same width-based factor.
            var l_TextOffsetPx = new Point((int)(l_TextOffsetPt.X * l_ResizeFactor), (int)(l_TextOffsetPt.Y * l_ResizeFactor));
            var l_FontFamily = CConfiguration.Instance.SystemSettings.FontFamily;
            var l_FootFont = (float)(CConfiguration.Instance.SystemSettings.SnapshotFootFontSize * l_ResizeFactor);
            var l_FootFontColor = CConfiguration.Instance.GetColor(CColorID.Reference);
            var l_FootBackColor = CConfiguration.Instance.GetColor(CColorID.RefBackground);

            // All drawing goes to this copy, so the passed sensor image is not changed.
            var l_Result = new Bitmap(p_SensorImage);
            using (var l_RightGraphics = Graphics.FromImage(l_Result))
            {
                if (p_CheckPoints != null)      // Zeichnung der Kontrollpunkte
                {
                    // The symbol is built once, with a 1 px white border, reused for every point
                    // and disposed after the loop.
                    using (Image l_CheckPointImage =
                        CSymbolGenerator.CreatePoint(l_PointDiameterPx, l_PointColor, 1, Color.White))
                    {
                        // Subtracting half the symbol width centers each symbol on its point
                        // instead of putting its top-left corner there.
                        var l_CheckPointOffset = l_CheckPointImage.Width / 2;
                        foreach (var l_CheckPointPosition in p_CheckPoints)
                        {
                            l_RightGraphics.DrawImage(
                                l_CheckPointImage,
                                l_CheckPointPosition.X - l_CheckPointOffset,
                                l_CheckPointPosition.Y - l_CheckPointOffset,
                                l_CheckPointImage.Width,
                                l_CheckPointImage.Height);
                        }
                    }
                }
                // Point.Empty (0,0) means no active point. A point exactly at the origin is
                // therefore never labelled.
                if (p_ActivePoint != Point.Empty)   // Beschriftung des Aktiven Punktes
                {
                    using (var l_Font2 = new Font(l_FontFamily, l_Font))
                    {
                        using (var l_Brush = new SolidBrush(l_PointColor))
                        {
                            l_RightGraphics.DrawString(
                                p_ActivePointId,
                                l_Font2,
                                l_Brush,
                                p_ActivePoint.X + l_TextOffsetPx.X,
                                p_ActivePoint.Y + l_TextOffsetPx.Y);
                        }
                    }
                }
                var l_CHDia = CConfiguration.Instance.SystemSettings.CrossHairCircleDia;

                var l_CrosshairColor = Color.White;
                // The cast requires the sensor image to be a Bitmap. Brightness is measured on the
                // original image, not on the copy with overlays already drawn.
                var l_AverageBrightness = CImageAnalyzer.GetImageBrightness((Bitmap)p_SensorImage, 20);
                if (l_AverageBrightness > 0.5)
                {
                    l_CrosshairColor = Color.Black;
                }

                var l_CHPlotter = new CCrossHairPlotter(l_CHDia, true);
                // Adjust must run before Draw so the crosshair is placed for this bitmap's size
                // and position.
                l_CHPlotter.Adjust(l_Result.Size, p_CrossHairPosition);
                l_CHPlotter.Draw(l_RightGraphics, l_CrosshairColor);

                using (var l_FootFont2 = new Font(l_FontFamily, l_FootFont))
                {
                    // Only the right text is measured. Its height sets the band height for both
                    // texts.
                    var l_StringSize = l_RightGraphics.MeasureString(p_FootTextRight, l_FootFont2);
                    var l_TextHeight = l_StringSize.Height;
                    // The band spans the full width at the bottom, 10 px taller than the text.
                    // Both texts start 5 px below its top.
                    var l_FootBackgroundRectangle = new RectangleF(0, l_Result.Height - l_TextHeight - 10, l_Result.Width, l_TextHeight + 10);

                    using (var l_BackBrush = new SolidBrush(l_FootBackColor))
                    {
                        l_RightGraphics.FillRectangle(l_BackBrush, l_FootBackgroundRectangle);
                    }

                    using (var l_ForwardBrush = new SolidBrush(l_FootFontColor))
                    {
                        l_RightGraphics.DrawString(p_FootTextLeft, l_FootFont2, l_ForwardBrush, 5, l_FootBackgroundRectangle.Top + 5);
                        // Subtracting the measured width aligns the right text with the right
                        // image edge.
                        l_RightGraphics.DrawString(p_FootTextRight, l_FootFont2, l_ForwardBrush, l_Result.Width - l_StringSize.Width, l_FootBackgroundRectangle.Top + 5);
                    }
                }
            }
            return l_Result;
        }
    }
}
