/*
 * Displays the sensor's live image with a guide overlay and turns pointer, pen and touch input
 * into motor commands on the viewfinder controller. Each frame arrives through the observed
 * image's change event. It is decoded, stamped with check or reference marks and stored under a
 * lock on the control. The frame then goes one of two ways: either the platform's live window
 * shows it with a separately painted transparent overlay, or it is composed with the overlay into
 * a back buffer that OnPaint copies to the screen. Touch and pen events are converted into
 * left-button mouse events, so one set of handlers serves every input device. Two one-second
 * timers separate a tap from a hold: a hold starts joystick steering or repeated acceleration, and
 * a release sends a step move or stop and may schedule the main controller's delayed command.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Platform;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.UserInterface.Common;
using Windows7.Multitouch;
using Windows7.Multitouch.WinForms;

namespace CyleNor.Application.Viewfinder.UserInterface
{

    /// <summary>
    /// This is a user control that shows the live images of the sensor.
    /// </summary>
    public class CViewfinderBox : UserControl
    {
        // Control positions and dimensions
        private const int _ButtonMarginStandard = 5;
        /// <summary>
        /// Unscaled sizes; InitDimensions passes them through the platform's GetScaledDimension,
        /// and all drawing and hit testing uses the scaled copies.
        /// </summary>
        private const int _ButtonWidthStandard = 60;

        /// <summary>
        /// Format of the back buffer; its alpha channel lets UpdateOverlay clear it to transparent
        /// so only the overlay shows over a platform live window.
        /// </summary>
        private const PixelFormat _SensorImagePixelFormat = PixelFormat.Format32bppArgb;

        // Background color
        private readonly Color _SightColorBright = Color.White;
        /// <summary>
        /// The bright crosshair color is used on dark images and the dark one on bright images,
        /// chosen in DrawOverlay from _CurrentBrightness.
        /// </summary>
        private readonly Color _SightColorDark = Color.Black;
        /// <summary>
        /// Crosshair color for motor simulation; without a configuration instance it falls back to
        /// plain red.
        /// </summary>
        private readonly Color _SightColorRed = CConfiguration.Instance == null ? Color.Red : CConfiguration.Instance.GetColor(CColorID.SightRed);         // default

        // Image analysis constants
        private const float _BrightnessThreshold = 0.03f;
        /// <summary>
        /// Hysteresis band around the mid value: with these numbers the lower bound is 0.47 and the
        /// upper 0.53, and GetBrightness keeps the previous range for anything in between, so the
        /// crosshair color does not flip on small changes.
        /// </summary>
        private const float _BrightnessMidValue = 0.5f;
        private const float _BrightnessLThreshold = _BrightnessMidValue - _BrightnessThreshold;
        private const float _BrightnessUThreshold = _BrightnessMidValue + _BrightnessThreshold;
        /// <summary>
        /// Passed to CImageAnalyzer.GetImageBrightness as the size of the measured region.
        /// </summary>
        private const int _BrightnessArea = 20;     // center area with 20*20px

        /// <summary>
        /// A release before this many milliseconds counts as a tap: a step move on a button, a fast
        /// target on the image. A release at or after it sends Stop for the pressed direction.
        /// </summary>
        private const int _MaxTipTime = 500;          // maximum time in ms from mousedown to mouseup for a step move
        //maximum time in ms to accelerate for a period
        private const int _AccelerationInterval = 1000;          

        // Controller of viewfinder
        private CViewfinderController _Controller;
        /// <summary>
        /// Set only in the constructor, and only when a configuration instance exists; its
        /// HasLiveWindow flag selects between the live-window path and the back-buffer path in
        /// nearly every drawing method.
        /// </summary>
        private readonly IPlatform _Platform;

        // Guide geometry and joystick plotter
        private CLiveImageGeometry _LiveImageGeometry;

        // Multitouch handler
        private TouchHandler _TouchHandler;

        // Scaled dimensions
        private int _ButtonMargin;
        /// <summary>
        /// _InnerArea is margin plus button width, the inner edge of the button band; OnClick
        /// ignores taps within this distance of any control edge.
        /// </summary>
        private int _ButtonWidth;
        private int _InnerArea;
        /// <summary>
        /// Scaled crosshair circle diameter, given once to the crosshair plotter at construction.
        /// </summary>
        private int _SightCircleDia;
        
        // Provides points.
        private Point[] _PointsButtonUp;
        /// <summary>
        /// Button trapezoids and arrow triangles, rebuilt by InitArrowPolygons whenever the back
        /// buffer size changes; the same arrays serve drawing and PointInPolygon hit tests, so
        /// drawn and clickable areas match.
        /// </summary>
        private Point[] _PointsButtonDown;
        private Point[] _PointsButtonLeft;
        private Point[] _PointsButtonRight;
        private Point[] _PointsArrowUp;
        private Point[] _PointsArrowDown;
        private Point[] _PointsArrowLeft;
        private Point[] _PointsArrowRight;

        // Guide elements
        private readonly CCrossHairPlotter _CrossHairPlotter;
        /// <summary>
        /// Replaced with a new instance on every InitCrosshairPlotter call, so it follows the
        /// current geometry, speed count, inner radius and brush.
        /// </summary>
        private CJoystickPlotter _JoystickPlotter;

        // Colors and brushes for guide elements
        private readonly Brush _ButtonBrightBrush;
        private readonly Brush _ArrowBrightBrush;
        private readonly Pen _ArrowPen;

        // Used color
        private Brush _CurrentButtonBrush;
        /// <summary>
        /// DrawOverlay resets these to the bright brushes on every call.
        /// </summary>
        private Brush _CurrentArrowBrush;

        // Back buffer
        private Graphics _BackBufferGraphics;
        /// <summary>
        /// Control-sized bitmap holding the composed frame; UpdateOverlay and OnPaint use it under
        /// lock(this), and InitControl recreates it only when the size changes.
        /// </summary>
        private Bitmap _BackBuffer;

        /// <summary>
        /// This enumeration et is used to determine which colors should be used to show the
        /// overlay drawings. This has to be done to improve human-machine performance, because 
        /// visability of the symbols depends heavily on the live image content.
        /// </summary>
        private enum EBrightnessRange
        {
            Bright = 0,
            Dark = 1
        } 

        /// <summary>
        /// Used with Invoke so UpdateLiveImage can run UpdateOverlay on the control's thread.
        /// </summary>
        private delegate void UpdateOverlayHandler();

        // Brightness range of current live image
        private EBrightnessRange _CurrentBrightness;

        // Current control configuration
        private EViewfinderControlConfiguration _CurrentControlConfiguration;

        // Mouse Down/Up-Events
        private readonly Timer _MouseDownTimer;
        /// <summary>
        /// Both timers use the one-second acceleration interval. The down timer turns a held press
        /// into joystick activation or repeated acceleration. The up timer runs the main
        /// controller's delayed command once, one second after a release that scheduled it, unless
        /// a new press disables it first.
        /// </summary>
        private readonly Timer _MouseUpTimer;

        // StartPressTime, pressed buton, waitForJoystickTargeting
        private DateTime _StartPressTime;
        /// <summary>
        /// Button hit at mouse down, or None for presses outside the buttons; it stays set until
        /// release, reset or sensor error and selects the drawing branch in DrawOverlay.
        /// </summary>
        private EGuiSightButtonPressed _ButtonPressed;
        /// <summary>
        /// Set when a press starts inside the joystick's inner circle; the first down-timer tick
        /// while it is still set activates the joystick, and release clears it.
        /// </summary>
        private bool _WaitForJoystickTargeting;

        /// <summary>
        /// Text and symbols for check points, created in OnLoad from configuration; they stay null
        /// if no configuration instance exists.
        /// </summary>
        private Font _Font;
        private Brush _TextBrush;
        private Point _TextOffset;
        private Image _TargetCheckPoint;
        private Image _TargetCheckActivePoint;
        private Image _TargetCheckRefHeight;

        // Member live image stuff
        private ILiveImage _ObservedImage;
        /// <summary>
        /// Latest decoded frame, owned by this control: each new frame disposes the previous one
        /// under lock(this), and check marks are painted into its pixels.
        /// </summary>
        private Bitmap _SensorImage;
        /// <summary>
        /// Orientation reported with the frame; the value 1 selects the rotated first face in
        /// OnMouseDown, and the value is passed to the controller for coordinate conversions.
        /// </summary>
        private int _LiveImageOrientation;
        private CSensorDirection _LiveImageSensorDirection;

        // stored mouse down face since only available at mouse down
        private EPositionFace _MouseDownFace;
        
        // Brushes
        private Brush _JoystickBrush;
        /// <summary>
        /// True between an accepted left press and the next left release; a second press in between
        /// is ignored.
        /// </summary>
        private bool _IsLeftMouseDown;
        // Joystick
        private int _JoystickSpeedCount = 5;      
        private int _JoystickInnerRadius = 15;

        // Components container for timers
        private IContainer components;

        /// <summary>
        /// Init Constructor.
        /// </summary>
        public CViewfinderBox()
        {
            // InitDimensions comes first because the crosshair plotter and InitControl use the
            // scaled sizes; it reads CConfiguration.Instance directly.
            InitDimensions();
            // Sets the initial 331×281 size and wires Load and Resize; the back buffer made below
            // gets that size.
            InitializeComponent();

            // Create the geometry object.
            _LiveImageGeometry = new CLiveImageGeometry(new Size(1, 1), true);

            // Create the crosshair plotter and update initial configuration.
            _CrossHairPlotter = new CCrossHairPlotter(_SightCircleDia, false);

            // Needs the geometry and crosshair plotter created above: it allocates the back buffer
            // and polygons and adjusts the plotters. The 1×1 placeholder geometry is replaced when
            // the first frame of another size arrives.
            InitControl();

            // Init timers
            components = new Container();
            // Initialize timer to recognize step moves and accelerations
            _MouseDownTimer = new Timer(components) { Interval = _AccelerationInterval };
            // Both timers belong to components, so Dispose releases them with the control.
            _MouseDownTimer.Tick += OnMouseDownTimerTick;
            _MouseUpTimer = new Timer(components) { Interval = _AccelerationInterval };
            _MouseUpTimer.Tick += OnMouseUpTimerTick;

            // Create and setup multitouch handler when configuration is ready.
            if (CConfiguration.Instance != null)
            {
                _Platform = CConfiguration.Instance.Platform;
                // Mouse handlers are wired in every case; touch and pen handlers only on
                // multitouch hardware.
                SetupEventHandlers(_Platform.IsMultiTouchReady);
            }

            // Init brushes.
            var brusheColor = _Platform.HasLiveWindow ? Color.FromArgb(180, 255, 255, 255) : Color.FromArgb(50, 255, 255, 255);
            // With a live window the button fill is more opaque (alpha 180) than on the
            // back-buffer path (alpha 50).
            _ButtonBrightBrush = new SolidBrush(brusheColor);
            _ArrowBrightBrush = new SolidBrush(Color.FromArgb(120, 255, 255, 255));
            _ArrowPen = new Pen(Color.Gray, 1.0f);
            // Starts in the bright range; GetBrightness keeps it until a frame leaves the
            // hysteresis band.
            _CurrentArrowBrush = _ArrowBrightBrush;
            _CurrentButtonBrush = _ButtonBrightBrush;
            _CurrentBrightness = EBrightnessRange.Bright;
        }

        #region Multitouch handling

        /// <summary>
        /// Setups the touch event handlers.
        /// </summary>
        /// <param name="p_HasMultitouch"><c>True</c> if we have a multitouch hardware.</param>
        private void SetupEventHandlers(bool p_HasMultitouch)
        {
            // Touch and pen handlers all forward to the mouse handlers, so the press, hold and
            // release logic exists only once.
            if (p_HasMultitouch)
            {
                _TouchHandler = Factory.CreateHandler<TouchHandler>(this);
                _TouchHandler.TouchDown += OnTouchDownHandler;
                _TouchHandler.TouchMove += OnTouchMoveHandler;
                _TouchHandler.TouchUp += OnTouchUpHandler;

                // Support "single-touch" devices also
                _TouchHandler.PenDown += OnPenDown;
                _TouchHandler.PenUp += OnPenUp;
            }

            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
        }

        /// <summary>
        /// Handle "multitouch pen down" events sent from the pen handler.
        /// </summary>
        /// <remarks>Needed to handle also "single-touch" displays.</remarks>
        private void OnPenDown(object p_Sender, PenEventArgs p_EventArgs)
        {
            // Pen events may arrive off the control's thread; Invoke re-enters this method on the
            // control's thread before the mouse handler runs.
            if (InvokeRequired) 
                Invoke(new EventHandler<PenEventArgs>(OnPenDown), p_Sender, p_EventArgs);
            else
                OnMouseDown(p_Sender, GetMouseEventArgs(p_EventArgs));
        }
        
        /// <summary>
        /// Handle "multitouch pen up" events sent from the pen handler.
        /// </summary>
        /// <remarks>Needed to handle also "single-touch" displays.</remarks>
        private void OnPenUp(object p_Sender, PenEventArgs p_EventArgs)
        {
            if (InvokeRequired)
                Invoke(new EventHandler<PenEventArgs>(OnPenUp), p_Sender, p_EventArgs);
            else
                OnMouseUp(p_Sender, GetMouseEventArgs(p_EventArgs));
        }
        
        /// <summary>
        /// Handle "multitouch down" events sent from the touch handler.
        /// </summary>
        private void OnTouchDownHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseDown(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        /// <summary>
        /// Handle "multitouch up" events sent from the touch handler.
        /// </summary>
        private void OnTouchUpHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseUp(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        /// <summary>
        /// Handle "multitouch move" events sent from the touch handler.
        /// </summary>
        private void OnTouchMoveHandler(object p_Sender, TouchEventArgs p_TouchEventArgs)
        {
            OnMouseMove(p_Sender, GetMouseEventArgs(p_TouchEventArgs));
        }

        /// <summary>
        /// Transforms the multitouch event args to standard mouse event args used by this application.
        /// </summary>
        private MouseEventArgs GetMouseEventArgs(PenEventArgs p_PenEventArgs)
        {
            // The pen arguments' location is not read; the current cursor position relative to the
            // control stands in, always reported as a left button.
            Point currentLocation = GetCurrentMouseLocation();
            return new MouseEventArgs(MouseButtons.Left, 0, currentLocation.X, currentLocation.Y, 0);
        }
        
        /// <summary>
        /// Gets the current mouse location relative to the control.
        /// </summary>
        private Point GetCurrentMouseLocation()
        {
            // Converts the screen cursor position to client coordinates: with the client origin at
            // screen (100, 50) and the cursor at (180, 90), the result is (80, 40).
            Point origin = PointToScreen(Point.Empty);
            var mouseX = MousePosition.X - origin.X;
            var mousey = MousePosition.Y - origin.Y;

            return new Point(mouseX, mousey);
        }



        /// <summary>
        /// Transforms the multitouch event args to standard mouse event args used by this application.
        /// </summary>
        private MouseEventArgs GetMouseEventArgs(TouchEventArgs p_TouchEventArgs)
        {
            // Each axis is multiplied by its DPI step factor: at 144 dpi a touch at x = 200
            // becomes x = 300 in mouse coordinates.
            var x = (int)(p_TouchEventArgs.Location.X * GetScalingFactor(_TouchHandler.DpiX));
            var y = (int)(p_TouchEventArgs.Location.Y * GetScalingFactor(_TouchHandler.DpiY));
            return new MouseEventArgs(MouseButtons.Left, 0, x, y, 0);
        }


        /// <summary>
        /// Maps DPI to a fixed step: 144 and above gives 1.5, 120 to 143 gives 1.25, and anything
        /// lower gives 1.0. Values between steps use the lower step, so 130 dpi gives 1.25.
        /// </summary>
        private float GetScalingFactor(float p_Dpi)
        {
            var scalingFactor = 1.0f;
            if (p_Dpi >= 144)
                scalingFactor = 1.5f;
            else
                if (p_Dpi >= 120)
                    scalingFactor = 1.25f;
            return scalingFactor;
        }        

        #endregion

        /// <summary>
        /// Aborts any gesture in progress: clears the press, joystick-wait and button state, stops
        /// both timers so neither acceleration nor a pending delayed command fires, and redraws the
        /// overlay without a pressed button.
        /// </summary>
        internal void HandleSensorError(int p_SensorErrorCode, Exception p_Exception)
        {
            _IsLeftMouseDown = false;
            _WaitForJoystickTargeting = false;
            _ButtonPressed = EGuiSightButtonPressed.None;
            _MouseDownTimer.Stop();
            _MouseUpTimer.Stop( );
            UpdateOverlay();
        }

        /// <summary>
        /// Gets the brightness.
        /// </summary>
        private EBrightnessRange GetBrightness(Bitmap p_LiveImage)
        {
            // A null image counts as brightness 0 and so always yields Dark.
            var brightness = p_LiveImage != null ? CImageAnalyzer.GetImageBrightness(p_LiveImage, _BrightnessArea) : 0;

            // Example: 0.40 gives Dark, 0.60 gives Bright, and 0.50 returns the current range
            // unchanged.
            if (brightness < _BrightnessLThreshold)
            {
                return EBrightnessRange.Dark;
            }

            if (brightness > _BrightnessUThreshold)
            {
                return EBrightnessRange.Bright;
            }

            return _CurrentBrightness;
        }

        /// <summary>
        /// Draw an overlay containing gui elements and additional info.
        /// </summary>
        private void DrawOverlay(Graphics p_Graphics)
        {
            // Buttons are always drawn with the bright brushes, whatever the brightness range.
            _CurrentArrowBrush = _ArrowBrightBrush;
            _CurrentButtonBrush = _ButtonBrightBrush;

            // In the idle state (no button pressed, joystick inactive) the buttons allowed by the
            // configuration are drawn; otherwise only the pressed button, the crosshair and the
            // joystick are drawn.
            var joystickActive = _Controller != null && _Controller.JoystickController.IsActive;

            // Draw buttons.
            if (_ButtonPressed == EGuiSightButtonPressed.None && !joystickActive)
            {
                // Single direction sensors.
                if (_Controller.IsEnabled(EViewfinderControlConfiguration.VerticalOnly))
                {
                    // Vertical-only configuration: up and down buttons plus the crosshair, white
                    // on dark images and black on bright ones.
                    p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonUp);
                    p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowUp);
                    p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowUp);
                    p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonDown);
                    p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowDown);
                    p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowDown);
                    _CrossHairPlotter.Draw(p_Graphics, _CurrentBrightness == EBrightnessRange.Dark ? _SightColorBright : _SightColorDark);
                }
                else
                {
                    // Horizontal-only configuration: left and right buttons plus the crosshair.
                    if (_Controller.IsEnabled(EViewfinderControlConfiguration.HorizontalOnly))
                    {
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonLeft);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowLeft);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowLeft);
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonRight);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowRight);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowRight);
                        _CrossHairPlotter.Draw(p_Graphics, _CurrentBrightness == EBrightnessRange.Dark ? _SightColorBright : _SightColorDark);
                    }
                    // full sensors
                    else
                    {
                        // Full sensors draw all four buttons. With button motor control and no
                        // simulation the crosshair is left out; in simulation it is drawn red.
                        if (_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser) &&
                            !_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                        {
                            DrawAllArrows(p_Graphics, _ButtonBrightBrush, _ArrowBrightBrush, _ArrowPen);
                        }
                        else
                        {
                            if (_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                            {
                                DrawAllArrows(p_Graphics, _ButtonBrightBrush, _ArrowBrightBrush, _ArrowPen);
                                _CrossHairPlotter.Draw(p_Graphics, _SightColorRed);
                            }
                            else
                            {
                                DrawAllArrows(p_Graphics, _ButtonBrightBrush, _ArrowBrightBrush, _ArrowPen);
                                _CrossHairPlotter.Draw(p_Graphics, _CurrentBrightness == EBrightnessRange.Dark ? _SightColorBright : _SightColorDark);
                            }
                        }
                    }
                }
            }
            else
            {
                // Draw pressed button.
                switch (_ButtonPressed)
                {
                    // Only the pressed button is shown while it is held; with None (joystick
                    // running) no button is drawn.
                    case EGuiSightButtonPressed.Up:
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonUp);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowUp);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowUp);
                        break;

                    case EGuiSightButtonPressed.Down:
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonDown);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowDown);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowDown);
                        break;

                    case EGuiSightButtonPressed.Left:
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonLeft);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowLeft);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowLeft);
                        break;

                    case EGuiSightButtonPressed.Right:
                        p_Graphics.FillPolygon(_CurrentButtonBrush, _PointsButtonRight);
                        p_Graphics.FillPolygon(_CurrentArrowBrush, _PointsArrowRight);
                        p_Graphics.DrawPolygon(_ArrowPen, _PointsArrowRight);
                        break;
                }

                // Draw crosshair.
                if (!_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairLaser))
                {
                    // Crosshair during a press or joystick run: omitted under button motor
                    // control, red in simulation, brightness-dependent otherwise.
                    if (_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                    {
                        _CrossHairPlotter.Draw(p_Graphics, _SightColorRed);
                    }
                    else
                    {
                        _CrossHairPlotter.Draw(p_Graphics, _CurrentBrightness == EBrightnessRange.Dark ? _SightColorBright : _SightColorDark);
                    }
                }

                // Draw joystick.
                if (_Controller.JoystickController.IsActive && !_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                {
                    // Draws the current speed index and direction taken from the joystick
                    // controller.
                    _JoystickPlotter.Draw(p_Graphics, _Controller.JoystickController.SpeedIndex, _Controller.JoystickController.Direction);
                }
            }
        }

        /// <summary>
        /// Updates the live image.
        /// </summary>
        private void UpdateLiveImage()
        {
            // With a live window the platform shows the raw frame itself and the overlay is
            // painted separately. Otherwise the frame reaches the screen only through
            // UpdateOverlay, which Invoke runs synchronously on the control's thread, so the
            // caller waits until the back buffer is composed.
            if (_Platform.HasLiveWindow)
            {
                lock (this)
                {
                    _Platform.PaintLiveImage(_SensorImage);
                }
            }
            else
            {
                // Post paint command.
                Invoke(new UpdateOverlayHandler(UpdateOverlay));
            }
        }

        /// <summary>
        /// Draws an image to a buffer/window, therefore user interface updates are possible.
        /// </summary>
        private void UpdateOverlay()
        {
            // The lock keeps the back buffer and the sensor image from being replaced while they
            // are drawn.
            lock (this) // avoid inconsistent state warnings
            {
                if (_Platform.HasLiveWindow)
                {
                    if (_Platform.HasLiveWindow)
                    {
                        _BackBufferGraphics.Clear(Color.Transparent);
                    }
                }
                else if (_SensorImage != null)
                {
                    // Back-buffer path: the frame is scaled to the geometry's view size at its
                    // offset. With no frame yet, the previous buffer content stays and only the
                    // overlay is drawn over it.
                    _BackBufferGraphics.DrawImage(_SensorImage, _LiveImageGeometry.Offset.X, _LiveImageGeometry.Offset.Y, _LiveImageGeometry.ViewImageSize.Width,
                                                  _LiveImageGeometry.ViewImageSize.Height);
                }
                // The overlay is drawn last so buttons and crosshair stay above the image.
                DrawOverlay(_BackBufferGraphics);
            }

            if (_Platform.HasLiveWindow)
            {
                // The platform composes the transparent overlay bitmap over its live window; on
                // the other path, Invalidate leads to OnPaint copying the buffer.
                _Platform.PaintOverlay(_BackBuffer);
            }
            else
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Invoked when the viewfinder box needs to redraw the control
        /// </summary>
        protected override void OnPaint(PaintEventArgs p_EventArgs)
        {
            // With a live window the control paints only transparency, so the video underneath is
            // not covered.
            if (_Platform.HasLiveWindow)
            {
                // No paint, do not influence video.
                p_EventArgs.Graphics.Clear(Color.Transparent);
                return;
            }
            lock (this)
            {
                // An unscaled copy is enough because InitControl keeps the back buffer at the
                // control's size.
                p_EventArgs.Graphics.DrawImageUnscaled(_BackBuffer, 0, 0);
            }
        }

        /// <summary>
        /// Do nothing, to avoid control background flickering.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs p_EventArgs)
        {
            // Do nothing
        }

        /// <summary>
        /// Adjust crosshair plotter to new live image geometry.
        /// </summary>
        private void InitCrosshairPlotter()
        {
            // new crosshair plotter geometry
            _CrossHairPlotter.Adjust(Size, _LiveImageGeometry.ViewCrosshairPosition);

            // new joystick plotter with new dimensions
            _JoystickPlotter = new CJoystickPlotter(_LiveImageGeometry, _JoystickSpeedCount, _JoystickInnerRadius,  _JoystickBrush);
        }

        /// <summary>
        /// Adjust UI elements to fit with live image again.
        /// </summary>
        private void InitControl()
        {
            if (_BackBuffer == null || _BackBuffer.Width != Width || _BackBuffer.Height != Height)
            {
                // Only a size change rebuilds the buffer: the bitmap and its Graphics are both
                // disposed before new ones of the current size are made, and the button polygons
                // follow the new size.
                if (_BackBuffer != null)
                {
                    _BackBuffer.Dispose();
                    _BackBuffer = null;
                    _BackBufferGraphics.Dispose();
                    _BackBufferGraphics = null;
                }
                // Create back buffer.
                _BackBuffer = new Bitmap(Width, Height, _SensorImagePixelFormat);
                _BackBufferGraphics = Graphics.FromImage(_BackBuffer);
                InitArrowPolygons(Width, Height);
            }
            // The plotters are adjusted on every call, even without a size change, so the call
            // from OnLoad picks up the configured joystick settings.
            InitCrosshairPlotter();
        }

        /// <summary>
        /// Builds each button as a trapezoid along one edge and each arrow as a triangle at the
        /// middle of that edge. At scale 1 (margin 5, width 60) and width 331, the up button is
        /// (10,5), (321,5), (261,65), (70,65) and its arrow is (165,10), (105,55), (225,55).
        /// </summary>
        private void InitArrowPolygons(int p_Width, int p_Height)
        {
            // Button polygon points.
            _PointsButtonUp = new[]{ new Point(2*_ButtonMargin, _ButtonMargin),
                new Point(p_Width - 2*_ButtonMargin, _ButtonMargin),
                new Point(p_Width - 2*_ButtonMargin - _ButtonWidth, _ButtonMargin + _ButtonWidth),
                new Point(2*_ButtonMargin + _ButtonWidth, _ButtonMargin + _ButtonWidth) };
            // Down, left and right mirror the up shapes onto the other edges; the side buttons are
            // inset by twice the margin, which leaves a diagonal gap at each corner between
            // neighbouring buttons.
            _PointsButtonDown = new[] { new Point(2*_ButtonMargin, p_Height - _ButtonMargin),
                new Point(p_Width - 2*_ButtonMargin, p_Height - _ButtonMargin),
                new Point(p_Width - 2*_ButtonMargin - _ButtonWidth, p_Height - _ButtonMargin - _ButtonWidth),
                new Point(2*_ButtonMargin + _ButtonWidth, p_Height - _ButtonMargin - _ButtonWidth) };
            _PointsButtonLeft = new[] { new Point(_ButtonMargin, 2*_ButtonMargin),
                new Point(_ButtonMargin, p_Height - 2*_ButtonMargin),
                new Point(_ButtonMargin + _ButtonWidth, p_Height - 2*_ButtonMargin - _ButtonWidth),
                new Point(_ButtonMargin + _ButtonWidth, _ButtonWidth + 2*_ButtonMargin) };
            _PointsButtonRight = new[] { new Point(p_Width-_ButtonMargin, 2*_ButtonMargin),
                new Point(p_Width-_ButtonMargin, p_Height - 2*_ButtonMargin),
                new Point(p_Width-_ButtonMargin - _ButtonWidth, p_Height - 2*_ButtonMargin - _ButtonWidth),
                new Point(p_Width-_ButtonMargin - _ButtonWidth, _ButtonWidth + 2*_ButtonMargin) };

            // Arrow points.
            _PointsArrowUp = new[] { new Point(p_Width/2, 2*_ButtonMargin), 
                new Point(p_Width/2 - _ButtonWidth, _ButtonWidth - _ButtonMargin),
                new Point(p_Width/2 + _ButtonWidth, _ButtonWidth - _ButtonMargin) };
            _PointsArrowDown = new[] { new Point(p_Width/2, p_Height - 2*_ButtonMargin), 
                new Point(p_Width/2 - _ButtonWidth, p_Height - _ButtonWidth + _ButtonMargin),
                new Point(p_Width/2 + _ButtonWidth, p_Height - _ButtonWidth + _ButtonMargin) };
            _PointsArrowLeft = new[] { new Point(2*_ButtonMargin, p_Height/2),
                new Point(_ButtonWidth - _ButtonMargin, p_Height/2 + _ButtonWidth),
                new Point(_ButtonWidth - _ButtonMargin, p_Height/2 - _ButtonWidth) };
            _PointsArrowRight = new[] { new Point(p_Width - 2*_ButtonMargin, p_Height/2),
                new Point(p_Width - _ButtonWidth + _ButtonMargin, p_Height/2 + _ButtonWidth),
                new Point(p_Width - _ButtonWidth + _ButtonMargin, p_Height/2 - _ButtonWidth) };
        }

        /// <summary>
        /// Draws all four buttons with the given brushes, each as fill trapezoid, fill arrow,
        /// outline arrow.
        /// </summary>
        private void DrawAllArrows(Graphics p_Graphics, Brush p_ButtonBrush, Brush p_ArrowBrush, Pen p_ArrowPen)
        {
            p_Graphics.FillPolygon(p_ButtonBrush, _PointsButtonUp);
            p_Graphics.FillPolygon(p_ArrowBrush, _PointsArrowUp);
            p_Graphics.DrawPolygon(p_ArrowPen, _PointsArrowUp);

            p_Graphics.FillPolygon(p_ButtonBrush, _PointsButtonDown);
            p_Graphics.FillPolygon(p_ArrowBrush, _PointsArrowDown);
            p_Graphics.DrawPolygon(p_ArrowPen, _PointsArrowDown);

            p_Graphics.FillPolygon(p_ButtonBrush, _PointsButtonLeft);
            p_Graphics.FillPolygon(p_ArrowBrush, _PointsArrowLeft);
            p_Graphics.DrawPolygon(p_ArrowPen, _PointsArrowLeft);

            p_Graphics.FillPolygon(p_ButtonBrush, _PointsButtonRight);
            p_Graphics.FillPolygon(p_ArrowBrush, _PointsArrowRight);
            p_Graphics.DrawPolygon(p_ArrowPen, _PointsArrowRight);
        }

        /// <summary>
        /// Resize saves buffer and guide elements.
        /// </summary>
        private void VideoBoxResize(object p_Sender, EventArgs p_EventArgs)
        {
            // Rebuilds the buffer and plotters for the new size, then repaints.
            InitControl();
            Invalidate();
        }

        /// <summary>
        /// This method checks if a point is within a polygon or not. It can handle concave polygons.
        /// </summary>
        /// <remarks>We wanted to implement a function like GraphicsPath.IsPointVisible(); this is not working as
        /// expected, however there seems to be work-arround, see url at:
        /// http://www.codeproject.com/KB/GDI-plus/FastGraphicsPath_Hit_Testing.aspx?display=Print</remarks>
        /// <param name="p_Point">Point to test</param>
        /// <param name="p_Poly">Polygon</param>
        /// <returns>Is the point inside polygon?</returns>
        private static bool PointInPolygon(Point p_Point, Point[] p_Poly)
        {
            // Even-odd crossing test; fewer than three points cannot enclose anything and return
            // false.
            if (p_Poly.Length < 3)
            {
                return false;
            }
            var inside = false;
            // The edge from the last vertex back to the first is checked first, so the polygon is
            // treated as closed.
            var p1 = new Point(p_Poly[p_Poly.Length - 1].X, p_Poly[p_Poly.Length - 1].Y);
            for (var pi = 0; pi < p_Poly.Length; pi++)
            {
                var p2 = new Point(p_Poly[pi].X, p_Poly[pi].Y);
                // ReSharper disable TooWideLocalVariableScope
                Point p1n, p2n;
                // ReSharper restore TooWideLocalVariableScope
                if (p2.X > p1.X)
                {
                    p1n = p1;
                    p2n = p2;
                }
                else
                {
                    p1n = p2;
                    p2n = p1;
                }

                // True when the test X lies in the edge's half-open X range; vertical edges never
                // qualify, so the comparison below always has a positive X span.
                if ((p2.X < p_Point.X) == (p_Point.X <= p1.X))
                {
                    // Cross-multiplied comparison of the test Y with the edge's Y at the test X,
                    // done in long so large coordinates cannot overflow. It is true when the edge
                    // lies below the point on screen, so the toggles count crossings of a downward
                    // ray. Example: point (5,5) in the square (0,0),(10,0),(10,10),(0,10) crosses
                    // only the edge at y = 10, once, so it is inside.
                    if ((p_Point.Y - (long)p1n.Y) * (p2n.X - p1n.X) < (p2n.Y - (long)p1n.Y) * (p_Point.X - p1n.X))
                    {
                        inside = !inside;
                    }
                }
                p1 = p2;
            }
            return inside;
        }

        /// <summary>
        /// Called when the mouse is pressed over the control. It checks if the mouse was pressed on a button.
        /// </summary>
        /// <param name="p_Sender">Object sending message</param>
        /// <param name="p_Args">Event arguments</param>
        private void OnMouseDown(object p_Sender, MouseEventArgs p_Args)
        {
            // Accepts only a left press while none is held and the sensor is online; other presses
            // leave all gesture state unchanged.
            if (p_Args.Button == MouseButtons.Left && _IsLeftMouseDown == false && _Controller.Sensor.SensorData.State == ESensorState.Ready)
            {
                _IsLeftMouseDown = true;
                // A new press cancels a delayed command still pending from the previous release.
                _MouseUpTimer.Enabled = false;
                // The face is fixed at press time and reused by step, acceleration and joystick
                // commands, so a later orientation change does not alter the ongoing gesture.
                _MouseDownFace = (_LiveImageOrientation == 1 ? EPositionFace.One : EPositionFace.Two);

                // Check if gui button was hit.
                // Due to weird up/down direction configuration in dependency of image orientation, we have to check
                // for left, right and switch these directions when necessary.
                if (!_Controller.IsEnabled(EViewfinderControlConfiguration.VerticalOnly) && PointInPolygon(p_Args.Location, _PointsButtonUp))
                {
                    // Buttons are tested in the order up, down, left, right, and the first hit
                    // wins; a press that hits none leaves _ButtonPressed as it was, None after a
                    // normal release.
                    _ButtonPressed = EGuiSightButtonPressed.Up;
                }
                else
                {
                    if (!_Controller.IsEnabled(EViewfinderControlConfiguration.VerticalOnly) && PointInPolygon(p_Args.Location, _PointsButtonDown))
                    {
                        _ButtonPressed = EGuiSightButtonPressed.Down;
                    }
                    else
                    {
                        if (!_Controller.IsEnabled(EViewfinderControlConfiguration.HorizontalOnly) && PointInPolygon(p_Args.Location, _PointsButtonLeft))
                        {
                            _ButtonPressed = EGuiSightButtonPressed.Left;
                        }
                        else
                        {
                            if (!_Controller.IsEnabled(EViewfinderControlConfiguration.HorizontalOnly) && PointInPolygon(p_Args.Location, _PointsButtonRight))
                            {
                                _ButtonPressed = EGuiSightButtonPressed.Right;
                            }
                        }
                    }
                }

                // Store current time to check if step move or acceleration is requested.
                _StartPressTime = DateTime.UtcNow;
                // Started for every accepted press; the first tick after one second decides
                // between joystick activation and acceleration.
                _MouseDownTimer.Enabled = true;

                // Check if joystick targeting was requested.
                if (!_Controller.IsEnabled(EViewfinderControlConfiguration.HorizontalOnly) && !_Controller.IsEnabled(EViewfinderControlConfiguration.VerticalOnly)
                     && !_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder) && _JoystickPlotter.IsInInnerCircle(p_Args.Location))
                {
                    // Only full-sensor configurations without simulation start joystick targeting,
                    // and only from the plotter's inner circle.
                    _WaitForJoystickTargeting = true;
                }
                // Redrawn at once so a pressed button appears alone.
                UpdateOverlay();
            }
        }

        /// <summary>
        /// Resets the viewfinder box
        /// </summary>
        public void Reset()
        {
            // Skipped while the controller runs its long-time test; otherwise the controller is
            // reset, both timers stop and the button state is cleared.
            if (_Controller != null && !_Controller.LongTimeTestRunning)
            {
                _Controller.Logger.Warn("Reset Viewfinder");
                _Controller.Reset();
                _MouseDownTimer.Enabled = false;
                _MouseUpTimer.Enabled = false;
                _ButtonPressed = EGuiSightButtonPressed.None;
                UpdateOverlay();
            }        
        }

        /// <summary>
        /// Called when the left mouse button is released again. If mouse was previously pressed down over a
        /// navigation button then move command is send.
        /// </summary>
        /// <param name="p_Sender">Object sending message</param>
        /// <param name="p_Args">Event arguments</param>
        private void OnMouseUp(object p_Sender, MouseEventArgs p_Args)
        {
            // Any left release ends the press, even one whose press was rejected; other buttons
            // are ignored.
            if (p_Args.Button == MouseButtons.Left)
            {
                _IsLeftMouseDown = false;
                // Measured from the last accepted press.
                var duration = DateTime.UtcNow - _StartPressTime;

                // Switch off waiting flags.
                _WaitForJoystickTargeting = false;

                // Check if a navigation button has been used.
                if (_ButtonPressed == EGuiSightButtonPressed.None)
                {
                    // Switch off joystick.
                    if (_Controller.JoystickController.IsActive)
                    {
                        // Releasing ends joystick steering, and the overlay is redrawn without it.
                        _Controller.JoystickController.Stop();
                        UpdateOverlay();
                    }
                    else
                    {
                        // Check for tip
                        if (duration.TotalMilliseconds < _MaxTipTime)
                        {
                            // A tap shorter than 500 ms outside the buttons aims at the tapped
                            // point; a longer press there does nothing.
                            OnClick(this, p_Args);
                        }
                    }

                    // The down timer is not disabled on this path; its ticks have no effect while
                    // no button is set and the wait flag is cleared.
                    return;
                }
                // The cast keeps the numeric value, so Up, Down, Left and Right must have the same
                // values in both enumerations.
                var buttonPressed = (ESensorMovementDirection)_ButtonPressed;

                var data = _Controller.Sensor.SensorData;
                // If Crosshair active move only 1mm
                if (_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                {
                    // In simulation the buttons shift the crosshair offset by one instead of
                    // moving motors, and only if the new offset stays within ±tolerance. With
                    // tolerance 4, an offset of −4 ignores Up (|−5| > 4) but accepts Down.
                    var tolerance = CConfiguration.Instance.SystemSettings.CrosshairOffsetTolerance * 2; // because we simulate a pixel
                    switch (buttonPressed)
                    {
                        case ESensorMovementDirection.Up:
                            if (Math.Abs(_Controller.CrosshairoffsetY - 1) <= tolerance)
                            {
                                _Controller.CrosshairoffsetY -= 1;
                            }
                            break;
                        case ESensorMovementDirection.Down:
                            if (Math.Abs(_Controller.CrosshairoffsetY + 1) <= tolerance)
                            {
                                _Controller.CrosshairoffsetY += 1;
                            }
                            break;
                        case ESensorMovementDirection.Left:
                            if (Math.Abs(_Controller.CrosshairoffsetX - 1) <= tolerance)
                            {
                                _Controller.CrosshairoffsetX -= 1;
                            }
                            break;
                        case ESensorMovementDirection.Right:
                            if (Math.Abs(_Controller.CrosshairoffsetX + 1) <= tolerance)
                            {
                                _Controller.CrosshairoffsetX += 1;
                            }
                            break;
                    }
                }
                else
                {
                    // Motor path: a tap first stops any acceleration and then steps once if the
                    // sensor is online; a longer hold ends the continuous move with Stop for that
                    // direction.
                    if (duration.TotalMilliseconds < _MaxTipTime)
                    {
                        // Look if we should stop accelerated movements.
                        if (_Controller.Accellerated || data.State == ESensorState.Moving)
                        {
                            _Controller.Stop(ESensorMovementDirection.All);
                        }
                        // Time difference is less than given gap, therefore do a step move.
                        if (data.State == ESensorState.Ready)
                        {
                            _Controller.StepMove(buttonPressed, _MouseDownFace);
                            // If the main controller holds a delayed command, the up timer runs it
                            // one second later unless another press comes first.
                            if (GetMainController().DelayedCommandActive)
                            {
                                _MouseUpTimer.Enabled = true;
                            }
                        }
                    }
                    else
                    {
                        // Time difference is greater than maximum gap, therefore stop movement.
                        _Controller.Stop(buttonPressed);
                        if (GetMainController().DelayedCommandActive)
                        {
                            _MouseUpTimer.Enabled = true;
                        }
                    }
                }

                // Ends the gesture: no more acceleration ticks, and no pressed button in the
                // overlay.
                _MouseDownTimer.Enabled = false;
                _ButtonPressed = EGuiSightButtonPressed.None;
                UpdateOverlay();
            }
        }

        /// <summary>
        /// Handles a tap passed on from OnMouseUp, for fast targeting.
        /// </summary>
        /// <remarks>Used also to implement fast targeting for multitouch devieces.</remarks>
        private void OnClick(object p_Sender, EventArgs p_EventArgs)
        {
            // OnMouseUp passes its own MouseEventArgs here.
            var mouseEventArgs = (MouseEventArgs)p_EventArgs;

            // Check for fast targeting (tipping on viewfinder).
            if (!_Controller.IsEnabled(EViewfinderControlConfiguration.HorizontalOnly) && !_Controller.IsEnabled(EViewfinderControlConfiguration.VerticalOnly)
                 && !_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
            {
                // Runs under the frame lock so the geometry, orientation and sensor direction all
                // belong to the same frame.
                lock (this)
                {
                    // Create new direction.
                    if (_SensorImage != null && mouseEventArgs.Button == MouseButtons.Left)
                    {
                        Point location = mouseEventArgs.Location;
                        // Taps in the button band are ignored: at scale 1 the inner area is 65, so
                        // on a 331-wide control only X from 66 to 265 is accepted.
                        if (location.X > _InnerArea && location.X < Width - _InnerArea && location.Y > _InnerArea && location.Y < Height - _InnerArea)
                        {
                            // The image point is converted to an absolute direction using the
                            // sensor direction at which this frame was taken, then sent as a
                            // fast-target command.
                            CSensorDirection sensorDirection = _Controller.GetAbsoluteDirection(location, _LiveImageGeometry, _LiveImageOrientation,
                                                                                                _LiveImageSensorDirection);
                            _Controller.FastTarget(sensorDirection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executs the acceleration if the step button is pressed for a given time, longer than a step
        /// move.
        /// </summary>
        private void OnMouseDownTimerTick(object p_Sender, EventArgs p_EventArgs)
        {
            // Timer is running already and needs to be stopped.
            if (_MouseDownTimer.Enabled)
            {
                // Start joystick if waiting.
                if (_ButtonPressed == EGuiSightButtonPressed.None)
                {
                    // Held press outside the buttons: after one second the joystick is activated
                    // once and the timer stops.
                    if (_WaitForJoystickTargeting)
                    {
                        _WaitForJoystickTargeting = false;
                        _Controller.JoystickController.Activate();
                        _MouseDownTimer.Enabled = false;

                        UpdateOverlay();
                    }
                }
                else if (!_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                {
                    // Check if button is pressed since minimum tip time.
                    // Request acceleration.
                    _Controller.Accellerate((ESensorMovementDirection)_ButtonPressed, _MouseDownFace);
                    // Held button: acceleration is requested on every tick, once per second, until
                    // release; in simulation nothing happens.
                    _MouseDownTimer.Enabled = true;
                }
            }
        }


        /// <summary>
        /// One-shot: disables itself, then runs the main controller's delayed command.
        /// </summary>
        private void OnMouseUpTimerTick(object p_Sender, EventArgs p_Args)
        {
            if (_MouseUpTimer.Enabled)
            {
                _MouseUpTimer.Enabled = false;
                GetMainController().ExecuteDelayedCommand();
            }
        }


        /// <summary>
        /// Updates the sensor live image.
        /// </summary>
        private void OnNewLiveImage(ILiveImage p_Sender, CSensorDirection p_Direction)
        {
            CSensorDirection sensorDirection;
            Point imageCenter;
            int imageOrientation;
            byte[] imageData;
            int imageDataSize;
            EBrightnessRange brightnessRange;
            // Reads the frame data and decodes it before taking the lock, so the lock is not held
            // while decoding.
            p_Sender.Get(out sensorDirection, out imageCenter, out imageOrientation, out imageData, out imageDataSize);
            var newSensorImage = CConfiguration.Instance.Platform.JpgDecode(imageData, imageDataSize);

            lock (this)
            {
                _LiveImageSensorDirection = sensorDirection;

                if (_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                {
                    // In simulation the image center, and with it the drawn crosshair, is shifted
                    // by the simulated offsets.
                    imageCenter.X += _Controller.CrosshairoffsetX;
                    imageCenter.Y += _Controller.CrosshairoffsetY;
                }
                _LiveImageOrientation = imageOrientation;

                // The previous frame is disposed under the lock, so no painter can be drawing it
                // at that moment.
                if (_SensorImage != null)
                {
                    _SensorImage.Dispose();
                    _SensorImage = null;
                }
                _SensorImage = newSensorImage;

                // Update geometry, if needed.
                if (_LiveImageGeometry.SensorImageSize != _SensorImage.Size)
                {
                    // Geometry is rebuilt only when the frame size changes; the constructor's 1×1
                    // placeholder forces this for the first frame of any other size.
                    _LiveImageGeometry = new CLiveImageGeometry(_SensorImage.Size, _Platform.HasLiveWindow);
                }

                // Brightness is measured before the edge filter and the marks change the pixels.
                brightnessRange = GetBrightness(_SensorImage);

                // Edge Filter
                if (_Controller.IsEdgeFilterActive)
                {
                    // The filter rewrites the frame in place, so every later drawing of this frame
                    // shows the filtered image.
                    CFilter.EdgeDetectConvolution(_SensorImage, EFilterType.EDGE_DETECT_SOBEL, 5);
                }

                _Controller.SensorDirection = _LiveImageSensorDirection;

                // Point check, measure etc. is only active when not in point diff arrows condition
                // Motor Test has priority to TargetCheck
                // TargetCheck tests
                if (!_Controller.IsEnabled(EViewfinderControlConfiguration.HeightTracking) &&
                  !_Controller.IsEnabled(EViewfinderControlConfiguration.CalibrationCrosshairViewfinder))
                {
                    // Paint Target Point and Reference Height
                    PaintTargetCheck();
                }
                else
                {
                    // Paint the reference height if exists
                    PaintReferencePoint();
                }
            }

            // Update geometry, when live image or screen size changes or when displayed
            // crosshair or brightness changes.
            if (_LiveImageGeometry.Update(Size, imageCenter) || brightnessRange != _CurrentBrightness || _Controller.ControlConfiguration != _CurrentControlConfiguration)
            {
                // After a geometry, brightness or configuration change, both plotters are rebuilt;
                // the stored values become the baseline for the next comparison.
                _CurrentBrightness = brightnessRange;
                _CurrentControlConfiguration = _Controller.ControlConfiguration;
                // Crosshair plotter needs new geometry.
                InitCrosshairPlotter();
                // Only the live-window path needs an explicit overlay update here; on the other
                // path UpdateLiveImage redraws the overlay with every frame.
                if (_Platform.HasLiveWindow)
                {
                    UpdateOverlay();
                }
            }
            // The frame is pushed every time, whether or not anything above changed.
            UpdateLiveImage();
        }

        /// <summary>
        /// Lets callers refresh the overlay on the live-window path, where frames alone do not
        /// redraw it; the back-buffer path already redraws with each frame.
        /// </summary>
        internal void UpdateOverlayIfLiveWindow()
        {
            if (_Platform.HasLiveWindow)
            {
                UpdateOverlay();
            }
        }

        /// <summary>
        /// Paints the check points and the point near the crosshair
        /// </summary>
        private void PaintTargetCheck()
        {
            // Marks are drawn into the frame's pixels, so they are scaled and positioned together
            // with the image.
            string message;
            Point pointNearCrossHair;

            // loop through all check points and paint them into sensor image and overlay with symbol
            using (var graphics = Graphics.FromImage(_SensorImage))
            {
                // The controller supplies the check point positions, the point nearest the
                // crosshair and its label for the current geometry and orientation; the points are
                // fetched even when only the near point is drawn.
                List<Point> symbolCheckPoints;
                // get check points
                _Controller.GetTargetCheckPoints(_LiveImageGeometry, _LiveImageOrientation , out symbolCheckPoints,
                                                 out pointNearCrossHair, out message);

                // only draw check points in measure mode
                if (_Controller.IsTargetCheckActive)
                {
                    // Each symbol is centered on its point by subtracting half the symbol width on
                    // both axes.
                    var dW = _TargetCheckPoint.Width/2;
                    foreach (var point in symbolCheckPoints)
                    {
                        graphics.DrawImage(_TargetCheckPoint,  point.X - dW, point.Y - dW);
                    }
                }

                // only draw near point option in measure mode and in not measure mode if a point has been
                // chosen to be changed
                // Test Point near Cross Hair Handling
                if (pointNearCrossHair != Point.Empty)
                {
                    // Point.Empty means there is no near point, so a point exactly at (0, 0) is
                    // not drawn; the label sits at the configured text offset from the point.
                    var d = _TargetCheckActivePoint.Width/2;
                    graphics.DrawImage(_TargetCheckActivePoint, pointNearCrossHair.X - d, pointNearCrossHair.Y - d);
                    graphics.DrawString(message, _Font, _TextBrush, pointNearCrossHair.X + _TextOffset.X,
                        pointNearCrossHair.Y + _TextOffset.Y);
                }
            }
        }

        /// <summary>
        /// Paints the reference height with the high point in a presetted point
        /// </summary>
        private void PaintReferencePoint()
        {
            // Draws the reference-height symbol centered on its point using half its width and
            // height; Point.Empty means there is none.
            Point referencePoint;

            // paint the reference point into sensor image
            using (var graphics = Graphics.FromImage(_SensorImage))
            {
                _Controller.GetReferenceCheckPoint(_LiveImageGeometry, _LiveImageOrientation, out referencePoint);

                if (referencePoint != Point.Empty)
                {
                    var dX = _TargetCheckRefHeight.Width / 2;
                    var dY = _TargetCheckRefHeight.Height / 2;
                    graphics.DrawImage(_TargetCheckRefHeight, referencePoint.X - dX, referencePoint.Y - dY);
                }
            }
        }

        /// <summary>
        /// Loads the form and initialize the live picture
        /// </summary>
        private void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            // Null if the parent is not an IView.
            _Controller = GetController();
           
            if (CConfiguration.Instance != null)
            {
                // The remaining setup needs a configuration instance; without one the font,
                // symbols and joystick brush stay null.
                _TextOffset = CConfiguration.Instance.SystemSettings.ViewfinderTextOffset;
                var sightCheckColor = CConfiguration.Instance.GetColor(CColorID.Mark);

                // Create font.
                _Font = CConfiguration.Instance.SystemSettings.ViewfinderFont;
                _TextBrush = new SolidBrush(sightCheckColor);

                var activePointDia = CConfiguration.Instance.SystemSettings.ViewfinderActivePointDia;
                var pointDia = CConfiguration.Instance.SystemSettings.ViewfinderPointDia;
                // Plain and active check-point symbols differ only in diameter.
                _TargetCheckPoint = CSymbolGenerator.CreatePoint(pointDia, sightCheckColor, 1, Color.White);
                _TargetCheckActivePoint = CSymbolGenerator.CreatePoint(activePointDia, sightCheckColor, 1, Color.White);
                _TargetCheckRefHeight = CSymbolGenerator.CreateReferenceHeightSide(
                        CConfiguration.Instance.SystemSettings.PlotReferenceHeightSymbolDia, sightCheckColor, 2, Color.White);
                
                // Create joystick brush and colors.
                _JoystickBrush = new SolidBrush(CConfiguration.Instance.GetColor(CColorID.JoystickCircle));

                _JoystickSpeedCount = CConfiguration.Instance.SystemSettings.JoystickSpeedCount;
                // Replaces the constructor's defaults; the radius is scaled like the button sizes.
                _JoystickInnerRadius = CConfiguration.Instance.Platform.GetScaledDimension(CConfiguration.Instance.SystemSettings.JoystickInnerRadius);

                // Rebuilds the joystick plotter now that its brush and settings are known.
                InitControl();
            }
        }

        /// <summary>
        /// Looks for parent controller.
        /// </summary>
        private CViewfinderController GetController()
        {
            // Returns null unless the parent implements IView.
            var view = Parent as IView;
            if (view != null)
            {
                return (CViewfinderController)view.GetController();
            }
            return null;
        }

        /// <summary>
        /// Sets the speed and direction of the joystick when the mouse is moved over the
        /// control. The behaviour of the joystick is switched off.
        /// </summary>
        private void OnMouseMove(object p_Sender, MouseEventArgs p_Args)
        {
            // Moves matter only while the joystick is active; the plotter turns the location into
            // a speed index and a direction.
            CJoystickController joystickController = _Controller.JoystickController;
            
            if (joystickController.IsActive)
            {
                int index;
                double direction;
                _JoystickPlotter.GetSpeedAndDirection(p_Args.Location, out index, out direction);

                // Inform joystick controller.
                if (_Controller.JoystickController.AdjustSpeed(direction, index, _MouseDownFace))
                {
                    UpdateOverlay();
                }
            }
        }

        private CMainController GetMainController()
        {
            // Requires the parent to be a CViewfinderAppView; the cast throws otherwise.
            return ((CViewfinderAppView)Parent).GetMainController();
        }

        #region Component Designer generated code


        /// <summary>
        /// Calculates the scaled dimensions elements.
        /// </summary>
        private void InitDimensions()
        {
            // Scales the standard sizes for the platform display; at scale 1 the margin is 5, the
            // width 60 and the inner area 65.
            _ButtonMargin = CConfiguration.Instance.Platform.GetScaledDimension(_ButtonMarginStandard);
            _ButtonWidth = CConfiguration.Instance.Platform.GetScaledDimension(_ButtonWidthStandard);
            _InnerArea = _ButtonMargin + _ButtonWidth;
            var sightCircleDiaStandard = CConfiguration.Instance.SystemSettings.CrossHairCircleDia;
            _SightCircleDia = CConfiguration.Instance.Platform.GetScaledDimension(sightCircleDiaStandard);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components releases both timers.
            if (disposing)
            {
                ObservedImage = null;
                if (components != null)
                {
                    components.Dispose();
                }
                lock (this)
                {
                    DisposeObject(_BackBufferGraphics);
                    _BackBufferGraphics = null;
                    DisposeObject(_BackBuffer);
                    _BackBuffer = null;
                    DisposeObject(_SensorImage);
                    _SensorImage = null;
                }
                DisposeObject(_ButtonBrightBrush);
                DisposeObject(_ArrowBrightBrush);
                DisposeObject(_ArrowPen);
                DisposeObject(_TextBrush);
                DisposeObject(_JoystickBrush);
                DisposeObject(_TargetCheckPoint);
                DisposeObject(_TargetCheckActivePoint);
                DisposeObject(_TargetCheckRefHeight);
                DisposeObject((object)_TouchHandler as IDisposable);
            }
            base.Dispose(disposing);
        }

        private static void DisposeObject(IDisposable p_Object)
        {
            if (p_Object != null)
            {
                p_Object.Dispose();
            }
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // CViewfinderBox
            // 
            AutoScaleMode = AutoScaleMode.None;
            Name = "CViewfinderBox";
            Size = new Size(331, 281);
            Load += OnLoad;
            Resize += VideoBoxResize;
            ResumeLayout(false);
        }
        #endregion

        #region Public ILiveImage Properties

        /// <summary>
        /// Gets or sets the observed live image interface.
        /// </summary>
        public ILiveImage ObservedImage 
        {
            get { return _ObservedImage; }
            set 
            {
                // Assigning the same source again does nothing, so the handler is never attached
                // twice; the old source is unsubscribed before the new one is subscribed.
                if (_ObservedImage != value)
                {
                    if (_ObservedImage != null)
                    {
                        _ObservedImage.LiveImageChanged -= OnNewLiveImage;
                    }

                    _ObservedImage = value;

                    if (_ObservedImage != null)
                    {
                        // From now on each new frame of this source calls OnNewLiveImage.
                        _ObservedImage.LiveImageChanged += OnNewLiveImage;
                    }
                }
            }
        }
        #endregion
    }
}
