/*
 * Draws the plot of whichever tool controller last became active. Each paint clears an off-screen
 * bitmap, picks a plotter by the controller's runtime type, sizes it to the points and sensor
 * location, and then copies the bitmap to the screen. Resizing replaces the bitmap. Model-change
 * events are moved onto the UI thread and repaint only for the current controller. A click snaps
 * to the nearest measured point and makes it active.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.UserInterface.Common;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CyleNor.Application.Toolkit.UserInterface
{
    public partial class CToolkitBox : UserControl
    {
        /// <summary>
        /// Off-screen bitmap matching the control's size; OnResize replaces it and OnPaint draws
        /// into it.
        /// </summary>
        private Image _BackBuffer;
        private CComfortPlumbPlotter _ComfortPlumbPlotter;
        private CComfortTargetPlotter _ComfortTargetPlotter;
        private CComforLevellingPlotter _RotatorPlotter;
        private CMeterMarkPlotter _MeterMarkPlotter;
        private CHeightTrackingPlotter _HeightTrackingPlotter;
        private CParallelPlotter _ParallelPlotter;

        public CToolkitBox()
        {
            InitializeComponent();

            // This 20-pixel margin is passed to the plotter on every paint to inset the plot from
            // the control's edges.
            this.Margin = new Padding(20, 20, 20, 20);

            // Called directly so a back buffer exists before the first paint, even though no
            // Resize event has fired yet.
            OnResize(this, null);

            if (CConfiguration.Instance != null)
            {
                BackColor = CConfiguration.Instance.GetColor(110);
            }
            else
            {
                // Used when no configuration instance exists.
                BackColor = Color.LightGreen;
            }

            CreatePlotters();
        }

        /// <summary>
        /// Leaving this empty keeps the control from erasing to the background first; the whole
        /// surface is covered by the buffered image, so there is no flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // do nothing so we draw only one time
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            CToolController l_LastController = GetController().LastController;
            using (Graphics l_Renderer = Graphics.FromImage(_BackBuffer))
            {
                l_Renderer.Clear(BackColor);
                CToolPlotter l_ActivePlotter = GetPlotter(l_LastController);
                // The plotter draws only if Initialize, given the dimension derived from the
                // targeted points and sensor location, reports success; otherwise the cleared
                // background is still shown.
                if (l_ActivePlotter != null && l_ActivePlotter.Initialize(l_Renderer, l_ActivePlotter.GetDimension(l_LastController.TargetedPoints, l_LastController.SensorLocation), Size, Margin))
                {
                    l_ActivePlotter.Paint(l_LastController);
                }
                e.Graphics.DrawImage(_BackBuffer, 0, 0);
            }
        }

        /// <summary>
        /// The first matching controller type wins. An unknown or null controller yields null, so
        /// nothing is plotted and clicks are ignored.
        /// </summary>
        private CToolPlotter GetPlotter(CToolController p_LastController)
        {
            CToolPlotter l_ActivePlotter = null;
            if (p_LastController is CComfortPlumbingController)
            {
                l_ActivePlotter = _ComfortPlumbPlotter;
            }
            else if (p_LastController is CComfortTargetingController)
            {
                l_ActivePlotter = _ComfortTargetPlotter;
            }
            else if (p_LastController is CComfortLevellingController)
            {
                l_ActivePlotter = _RotatorPlotter;
            }
            else if (p_LastController is CMeterMarkController)
            {
                l_ActivePlotter = _MeterMarkPlotter;
            }
            else if (p_LastController is CHeightTrackingController)
            {
                l_ActivePlotter = _HeightTrackingPlotter;
            }
            else if (p_LastController is CParallelController)
            {
                l_ActivePlotter = _ParallelPlotter;
            }
            return l_ActivePlotter;
        }

        private void OnClick(object p_Sender, System.EventArgs p_Args)
        {
            MouseEventArgs l_Args = (MouseEventArgs)p_Args;
            CToolController l_Controller = GetController().LastController;
            CToolPlotter l_Plotter = GetPlotter(l_Controller);
            // A positive zoom factor is required because the snap radius is scaled by it; a zero
            // factor would give a zero radius.
            if (l_Controller != null && l_Plotter != null && l_Plotter.ZoomFactor > 0)
            {
                CPoint2D l_Point = l_Plotter.Point2D(l_Args.Location);
                // The screen snap radius becomes plot units. For example, a radius of 10 with zoom
                // factor 0.5 gives 5.
                double l_SnapRadius = CConfiguration.Instance.SystemSettings.ScreenSnapRadius * l_Plotter.ZoomFactor;

                CSensorPoint l_Point1 = l_Controller.FindPoint(l_Point, l_SnapRadius);
                // A click that lands outside the snap radius of every point leaves the active
                // point unchanged.
                if (l_Point1 != null)
                {
                    l_Controller.ActivePoint = l_Point1;
                }
            }
        }

        private void OnResize(object p_Sender, System.EventArgs p_EventArgs)
        {
            if (_BackBuffer != null)
            {
                _BackBuffer.Dispose();
                _BackBuffer = null;
            }
            // Bitmap rejects a zero width or height, so a collapsed control still gets a 1x1
            // buffer.
            _BackBuffer = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1), PixelFormat.Format24bppRgb);
            Invalidate();
        }

        public void OnModelChanged(CToolController p_Controller)
        {
            // Model changes can be raised off the UI thread, and controls may only be touched on
            // the thread that created them, so the call is re-dispatched synchronously through
            // Invoke.
            if (InvokeRequired)
            {
                Invoke(new ModelChangedHandler(OnModelChanged), p_Controller);
                return;
            }

            // Changes from tools that are not currently plotted are ignored, which avoids needless
            // repaints.
            if (p_Controller == GetController().LastController)
            {
                Invalidate();
            }
        }

        private CToolkitController GetController()
        {
            // Returns null when the box is not yet hosted in an IView, and the cast assumes the
            // parent's controller is a CToolkitController.
            if (Parent != null && Parent is IView)
            {
                return (CToolkitController)((IView)Parent).GetController();
            }
            return null;
        }
        /// <summary>
        /// Each plotter is created once and reused on every paint and click.
        /// </summary>
        private void CreatePlotters()
        {
            _ComfortPlumbPlotter = new CComfortPlumbPlotter();
            _ComfortTargetPlotter = new CComfortTargetPlotter();
            _RotatorPlotter = new CComforLevellingPlotter();
            _MeterMarkPlotter = new CMeterMarkPlotter();
            _HeightTrackingPlotter = new CHeightTrackingPlotter();
            _ParallelPlotter = new CParallelPlotter();
        }

    }
}
