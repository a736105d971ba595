// Stand-in for the Windows 7 multitouch library (Windows7.Multitouch and Windows7.Multitouch.WinForms):
// there is no touch device here, so no digitizer reports multitouch and a handler never raises events.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Windows7.Multitouch
{
    public abstract class Handler
    {
        private readonly Control _Control;

        protected Handler(Control p_Control)
        {
            _Control = p_Control;
        }

        public float DpiX
        {
            get { using (Graphics graphics = _Control.CreateGraphics()) { return graphics.DpiX; } }
        }

        public float DpiY
        {
            get { using (Graphics graphics = _Control.CreateGraphics()) { return graphics.DpiY; } }
        }

        public static class DigitizerCapabilities
        {
            public static bool IsMultiTouchReady
            {
                // Always false, whereas the library asks Windows about the digitizer.
                get { return false; }
            }
        }
    }

    public class TouchEventArgs : EventArgs
    {
        public Point Location { get; set; }
    }

    public class PenEventArgs : EventArgs
    {
        public Point Location { get; set; }
    }

    public class TouchHandler : Handler
    {
        public TouchHandler(Control p_Control) : base(p_Control)
        {
        }

        /// <summary>
        /// Never raised here; the library raises them from the control's touch messages.
        /// </summary>
        public event EventHandler<TouchEventArgs> TouchDown;
        public event EventHandler<TouchEventArgs> TouchMove;
        public event EventHandler<TouchEventArgs> TouchUp;
        public event EventHandler<PenEventArgs> PenDown;
        public event EventHandler<PenEventArgs> PenUp;
    }
}

namespace Windows7.Multitouch.WinForms
{
    public static class Factory
    {
        public static T CreateHandler<T>(Control p_Control) where T : Handler
        {
            return (T)Activator.CreateInstance(typeof(T), p_Control);
        }
    }
}
