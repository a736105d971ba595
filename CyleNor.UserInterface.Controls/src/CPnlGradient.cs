/*
 * Fills the panel with a linear gradient from Color1 to Color2, running left to right or, when
 * Vertical is set, top to bottom. Background painting is suppressed and the gradient is drawn in
 * OnPaint. Every resize invalidates the panel so the gradient stretches to the new size.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Panel used as keypad info panel with gradient background from color1 to color2 (input).
    /// </summary>
    public class CPnlGradient : Panel
    {
        private Color _Color1, _Color2;
        private bool _Vertical;

        /// <summary>
        /// Changing the colours or the direction does not invalidate; the new look appears on the
        /// next repaint.
        /// </summary>
        public Color Color1
        {
            get { return _Color1; }
            set { _Color1 = value; }
        }

        public Color Color2
        {
            get { return _Color2; }
            set { _Color2 = value; }
        }

        public bool Vertical
        {
            get { return _Vertical; }
            set { _Vertical = value; }
        }

        public CPnlGradient()
        {
            _Color1 = Color.White;
            _Color2 = Color.Black;
        }

        protected override void OnPaintBackground(PaintEventArgs p_EventArgs)
        {
            // Don't call the base method, it is not needed
        }

        protected override void OnPaint(PaintEventArgs p_EventArgs)
        {
            base.OnPaint(p_EventArgs);

            Point p1 = new Point(0, 0);
            // For example, on a 200×50 panel the horizontal gradient runs from (0,0) to (200,0)
            // and the vertical one from (0,0) to (0,50).
            Point p2 = _Vertical ? new Point(0, this.Height) : new Point(this.Width, 0);

            using (Brush backBrush = new LinearGradientBrush(p1, p2, _Color1, _Color2))
            {
                // Only the clip rectangle is filled, but the brush spans the whole panel, so a
                // partial repaint matches the rest.
                p_EventArgs.Graphics.FillRectangle(backBrush, p_EventArgs.ClipRectangle);
            }
        }

        /// <summary>
        /// Since the background is always custom painted, we need to redraw the
        /// control every time it's resized.
        /// </summary>
        /// <param name="p_Eventargs">Resize event arguments.</param>
        protected override void OnResize(System.EventArgs p_Eventargs)
        {
            base.OnResize(p_Eventargs);
            this.Invalidate();
        }
    }
} 
