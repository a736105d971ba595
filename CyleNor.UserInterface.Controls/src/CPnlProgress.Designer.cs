using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Control used to represent progress dialog,
    /// a non-cancelable progress dialog.
    /// </summary>       
    public sealed class CPnlProgress : UserControl
    {
        /// <summary>
        /// margin in pixels that defines the distance between the panel ans its tiles.
        /// </summary>
        private const int _InnerMargin = 10;
        #region Fields
        /// <summary>
        /// handler to the observed progress data to use when the progress is known.
        /// </summary>
        private CObservedProgress _ObservedProgress;        
        /// <summary>
        /// completed progress brush.
        /// </summary>
        private Brush _CompletedBrush;
        /// <summary>
        /// remaining progress  brush.
        /// </summary>
        private Brush _RemainingBrush;
        /// <summary>
        /// background brush.
        /// </summary>
        private Brush _BackBrush;
        /// <summary>
        /// background image.
        /// </summary>
        private Image _Backbuffer;
        /// <summary>
        /// pie rectangle.
        /// </summary>
        private Rectangle _PieRectangle;
        /// <summary>
        /// inner ellipse inside pie rectangle.
        /// </summary>
        private Rectangle _InnerCircle;
        /// <summary>
        /// pie progress bar ring width.
        /// </summary>
        private int _RingWidth = 25;
        /// <summary>
        /// angle for busy case
        /// </summary>
        private float _BusyAngle;
        /// <summary>
        /// true once busy notifications have been stopped.
        /// </summary>
        private bool _Stopped;
        #endregion
        /// <summary>
        /// Getter|setter for ObservedProgress.
        /// </summary>
        public CObservedProgress ObservedProgress
        {
            get { return _ObservedProgress; }
            set { _ObservedProgress = value; }
        }
        /// <summary>
        /// set completed progress color.
        /// </summary>
        public Color CompletedColor 
        {
            set 
            { 
                if(_CompletedBrush!=null)
                {
                    _CompletedBrush.Dispose();
                    _CompletedBrush = null;
                }
                _CompletedBrush = new SolidBrush(value); 
            }
        }
        /// <summary>
        /// set remaining progress color.
        /// </summary>
        public Color  RemainingColor 
        {
            set 
            {
                if (_RemainingBrush != null)
                {
                    _RemainingBrush.Dispose();
                    _RemainingBrush = null;
                }
                _RemainingBrush = new SolidBrush(value); 
            }
        }
        /// <summary>
        /// set background color.
        /// </summary>
        public override Color BackColor
        {
            get { return base.BackColor; }
            set 
            { 
                base.BackColor = value;                
                if(_BackBrush != null)
                {
                    _BackBrush.Dispose();
                    _BackBrush = null;
                }
                _BackBrush = new SolidBrush(BackColor); 
            }
        }
        #region Constructor
        /// <summary>
        /// ctor
        /// </summary>        
        public CPnlProgress() 
        {
            InitializeComponent();
            _CompletedBrush = new SolidBrush(Color.Green);
            _RemainingBrush = new SolidBrush(Color.LightGray);
            _BackBrush = new SolidBrush(this.BackColor);
            _BusyAngle = 0;
            if (CConfiguration.Instance != null)
            {
                _RingWidth = CConfiguration.Instance.Platform.GetScaledDimension(_RingWidth);
                this.Size = CConfiguration.Instance.Platform.GetScaledSize(this.Size);
            }
        }
        #endregion
        /// <summary>
        /// stop busy notifications.
        /// </summary>
        public void Stop()
        {
            _Stopped = true;
            _BusyTimer.Enabled = false;
        }
        #region Protected methods area
        /// <summary>
        /// avoid Windows Forms framework from clearing clear the client area.
        /// We repaint the entire client area in OnPaint.
        /// </summary>
        /// <param name="p_Args"></param>
        protected override void OnPaintBackground(PaintEventArgs p_Args)
        {           
        }

        /// <summary>
        /// paint progress pie.
        /// </summary>
        /// <param name="p_Args"></param>
        protected override void OnPaint(PaintEventArgs p_Args)
        {            
            if (_Backbuffer!= null)
            {
                if (_Backbuffer.Width != this.Width || _Backbuffer.Height != this.Height)
                {
                    _Backbuffer.Dispose();
                    _Backbuffer = null;
                }
            }

            if (_Backbuffer == null)
            {
                //initialize members
                int width = 2 * _RingWidth;
                _PieRectangle = new Rectangle(_InnerMargin, _InnerMargin, this.Width-(2*_InnerMargin), this.Height-(2*_InnerMargin));
                _InnerCircle = new Rectangle(_InnerMargin + _RingWidth, _InnerMargin + _RingWidth, this.Width - (2 * _InnerMargin) - width, this.Height - (2 * _InnerMargin) - width);
                _Backbuffer = new Bitmap(Width, Height);
            }
           
            if(_ObservedProgress != null && _ObservedProgress.ProgressType == EProgressType.CompletedPercentage)
            {
                //known progress
                PaintProgressPie();                
            }
            else
            {
                //unknown progress                
                _BusyTimer.Enabled = !_Stopped;
                PaintBusyPie();
            }
            p_Args.Graphics.DrawImage(_Backbuffer, 0, 0);
        }

        /// <summary>
        /// paint a standard progress pie.
        /// </summary>
        private void PaintProgressPie()
        {
            using (Graphics g = Graphics.FromImage(_Backbuffer))
            {
                float sweep = _ObservedProgress.PercentCompleted * 360f / 100f;

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(BackColor);
                g.FillEllipse(_RemainingBrush, _PieRectangle);
                g.FillPie(_CompletedBrush, _PieRectangle, -90f, sweep);
                g.FillEllipse(_BackBrush, _InnerCircle);
            }
        }

        /// <summary>
        /// Paint busy progress pie.
        /// </summary>
        private void PaintBusyPie()
        {
            using (Graphics g = Graphics.FromImage(_Backbuffer))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.Clear(BackColor);
                g.FillEllipse(_RemainingBrush, _PieRectangle);
                g.FillPie(_CompletedBrush, _PieRectangle, _BusyAngle, (90));  //1/4  of the circle.
               
                g.FillPie(_CompletedBrush, _PieRectangle, (_BusyAngle + 180f), 90);//opposite 1/4 of the circle.
               
                g.FillEllipse(_BackBrush, _InnerCircle);
            }
        }
        #endregion
        #region event handlers
        /// <summary>
        /// update the indicator in busy progress.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_Args"></param>
        private void OnBusyTimerTick(object p_Sender, EventArgs p_Args)
        {
            _BusyAngle += 10;
            Invalidate();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// designer container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// timer driving the busy indicator.
        /// </summary>
        private System.Windows.Forms.Timer _BusyTimer;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                if (_CompletedBrush != null) { _CompletedBrush.Dispose(); _CompletedBrush = null; }
                if (_RemainingBrush != null) { _RemainingBrush.Dispose(); _RemainingBrush = null; }
                if (_BackBrush != null) { _BackBrush.Dispose(); _BackBrush = null; }
                if (_Backbuffer != null) { _Backbuffer.Dispose(); _Backbuffer = null; }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._BusyTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // _BusyTimer
            // 
            this._BusyTimer.Tick += new EventHandler(this.OnBusyTimerTick);
            // 
            // CPnlProgress
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.Name = "CPnlProgress";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
