/*
 * Computes and draws a theodolite-style crosshair over a video image. Adjust works out the line
 * end points, the center rectangle and the pen width from the image size and crosshair position,
 * and Draw strokes that stored geometry with a pen of the given color. The constructor calls
 * Adjust once, so Draw has geometry before any other Adjust call.
 */
using System;
using System.Drawing;

namespace CyleNor.Core.Imaging
{
    /// <summary>
    /// plot the crosshair typically found in a theodolite
    /// </summary>
    public class CCrossHairPlotter
    {
        private readonly bool _VariableCrosshairStrength;
        /// <summary>
        /// Gap between the crosshair center and the inner end of each outer line. Draw also uses it
        /// as the size of the small center cross. At 0 or less, the center cross and the doubled
        /// lower line are left out.
        /// </summary>
        private readonly int _CenterCircleDia = 20;
        private Size _VisibleSize;
        private Point _CrossHairPosition;
        private Rectangle _SightCircleRect;
        private Point _PHL1;
        private Point _PHL2;

        private Point _PHR1;
        private Point _PHR2;

        private Point _PVU1;
        private Point _PVU2;

        private Point _PVDL1;
        private Point _PVDL2;

        private Point _PVDR1;
        private Point _PVDR2;
        private float _PenWidth = 1.0f;

        public CCrossHairPlotter(int p_CenterSize, bool p_VariableCrosshairStrength)
        {
            _CenterCircleDia = p_CenterSize;
            _VariableCrosshairStrength = p_VariableCrosshairStrength;
            // The fields start as an empty size and the origin, so this first call always computes
            // the geometry.
            Adjust(new Size(640, 480), new Point(320, 240));
        }

        /// <summary>
        /// Current video image size
        /// </summary>
        /// <param name="p_VisibleSize">current video image size</param>
        /// <param name="p_CrossHairPosition">current crosshair position in azimuth and elevation in video image size coordinates</param>
        public void Adjust(Size p_VisibleSize, Point p_CrossHairPosition)
        {
            // Skips the work when neither input changed, so the pen width and points only change
            // here.
            if (_VisibleSize != p_VisibleSize || _CrossHairPosition != p_CrossHairPosition)
            {
                _VisibleSize = p_VisibleSize;

                _CrossHairPosition = p_CrossHairPosition;

                float factorx = _VisibleSize.Width / 604.0f;
                float factory = _VisibleSize.Height / 380.0f;
                // Taking the smaller ratio keeps the crosshair inside both dimensions. For
                // 640x480: 640/604 ≈ 1.06 and 480/380 ≈ 1.26, so the zoom is 1.06 and
                // visibleextend is 105 px.
                float zoomfactor = Math.Min(factorx, factory);

                //we cannot make the center circle smaller
                int offset = (_CenterCircleDia > 0) ? (int)(_PenWidth * 2.0f) : 0;
                // Set after offset, so offset uses the previous call's pen width (1.0 on the first
                // call, which gives 2 px). The width grows with zoom but never drops below 1.
                _PenWidth = (_VariableCrosshairStrength) ? Math.Max(1.0f * zoomfactor, 1.0f) : 1.0f;
                int visibleextend = (int)(100.0f * zoomfactor);

                // Each outer arm runs from visibleextend out to _CenterCircleDia from the center.
                _PHL1 = new Point(_CrossHairPosition.X - visibleextend, _CrossHairPosition.Y);
                _PHL2 = new Point(_CrossHairPosition.X - _CenterCircleDia, _CrossHairPosition.Y);

                _PHR1 = new Point(_CrossHairPosition.X + visibleextend, _CrossHairPosition.Y);
                _PHR2 = new Point(_CrossHairPosition.X + _CenterCircleDia, _CrossHairPosition.Y);

                _PVU1 = new Point(_CrossHairPosition.X, _CrossHairPosition.Y - visibleextend);
                _PVU2 = new Point(_CrossHairPosition.X, _CrossHairPosition.Y - _CenterCircleDia);

                // The lower arm is drawn twice, shifted by offset to the left and right.
                _PVDL1 = new Point(_CrossHairPosition.X - offset, _CrossHairPosition.Y + visibleextend);
                _PVDL2 = new Point(_CrossHairPosition.X - offset, _CrossHairPosition.Y + _CenterCircleDia);

                _PVDR1 = new Point(_CrossHairPosition.X + offset, _CrossHairPosition.Y + visibleextend);
                _PVDR2 = new Point(_CrossHairPosition.X + offset, _CrossHairPosition.Y + _CenterCircleDia);

                // Square of side _CenterCircleDia centered on the crosshair. Integer division
                // shifts it left and up by half a pixel for odd sizes.
                _SightCircleRect = new Rectangle(_CrossHairPosition.X - (_CenterCircleDia / 2), _CrossHairPosition.Y - (_CenterCircleDia / 2), _CenterCircleDia, _CenterCircleDia);
            }
        }

        /// <summary>
        /// draws camera crosshair
        /// </summary>
        /// <param name="p_Graphics">graphic context</param>
        /// <param name="p_Color">crosshair color</param>
        public void Draw(Graphics p_Graphics, Color p_Color)
        {
            // The pen is created per call and disposed when drawing ends.
            using (Pen crosshairpen = new Pen(p_Color, _PenWidth))
            {
                if (_CenterCircleDia > 0)
                {
                    //Horizontal line
                    p_Graphics.DrawLine(crosshairpen, _SightCircleRect.Left, _PHL1.Y,
                                        _SightCircleRect.Left + _SightCircleRect.Width,
                                        _PHL1.Y);
                    //Vertical line
                    p_Graphics.DrawLine(crosshairpen, _PVU1.X, _SightCircleRect.Top,
                                        _PVU1.X,
                                        _SightCircleRect.Top + _SightCircleRect.Height);

                    p_Graphics.DrawLine(crosshairpen, _PVDL1, _PVDL2);
                    p_Graphics.DrawLine(crosshairpen, _PVDR1, _PVDR2);
                }
                else
                {
                    // With no center cross, offset is 0, so this single line lies on the
                    // crosshair's X.
                    p_Graphics.DrawLine(crosshairpen, _PVDL1, _PVDL2);
                }

                /*Lines*/
                //Upper
                p_Graphics.DrawLine(crosshairpen, _PHL1, _PHL2);
                p_Graphics.DrawLine(crosshairpen, _PHR1, _PHR2);
                p_Graphics.DrawLine(crosshairpen, _PVU1, _PVU2);
            }
        }
    }
}
