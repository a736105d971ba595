/*
 * Freehand drawing surface: dragging with the left mouse button draws black line segments into an
 * offscreen bitmap, and painting copies that bitmap onto the control. Each resize discards the
 * bitmap and creates a new white one at the new size, so earlier drawing is lost. Mouse-up forgets
 * the last point, so the next drag starts a new stroke instead of joining the old one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyleNor.UserInterface.Controls
{
    public class CPnlPaintControl : UserControl
    {
        public CPnlPaintControl()
        {
            InitializeComponent();
            _Pen = new Pen(Color.Black);
        }

        /// <summary>
        /// OnPaint fills the whole area itself, with the bitmap or a white clear, so no separate
        /// background erase is needed.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            //Does not call base class
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_Bitmap != null)
            {
                e.Graphics.DrawImage(_Bitmap, 0, 0, Width, Height);
            }
            else
            {
                e.Graphics.Clear(Color.White);
            }
        }


        private void OnResize(object sender, EventArgs e)
        {
            if (_Bitmap != null)
            {
                _Bitmap.Dispose();
                _Bitmap = null;
            }
            // A zero-size control leaves _Bitmap null, so OnPaint clears to white and OnMouseMove
            // ignores input until the next usable resize.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }
            _Bitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(_Bitmap))
            {
                g.Clear(Color.White);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs p_EventArgs)
        {
            if (((p_EventArgs.Button & MouseButtons.Left) == MouseButtons.Left)
                && _PreviousPoint != p_EventArgs.Location && _Bitmap != null)
            {
                // Point.Empty marks that no stroke is in progress, so the first move of a drag
                // only records a start point and draws nothing.
                if (_PreviousPoint != Point.Empty)
                {
                    using (Graphics g = Graphics.FromImage(_Bitmap))
                    {
                        g.DrawLine(_Pen, _PreviousPoint, p_EventArgs.Location);
                    }
                    // Queues a repaint so the new segment is shown through OnPaint.
                    Invalidate();
                }
                _PreviousPoint = p_EventArgs.Location;
            }
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            _PreviousPoint = Point.Empty;
        }

        /// <summary>
        /// The bitmap is released whatever the value of disposing; the pen and designer components
        /// are released only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_Bitmap != null)
            {
                _Bitmap.Dispose();
                _Bitmap = null;
            }
            if (disposing)
            {
                if (_Pen != null)
                {
                    _Pen.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region private member-data

        private Bitmap       _Bitmap;

        private Point        _PreviousPoint;

        private readonly Pen _Pen;

        #endregion
        #region designer code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "CPnlPaintControl";
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.Resize += new EventHandler(this.OnResize);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;

        #endregion
    }
}
