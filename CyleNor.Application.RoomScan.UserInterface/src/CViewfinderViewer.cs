/*
 * Shows the sensor's live camera image with a crosshair and the target-check marks. Each
 * LiveImageChanged event reads a frame and decodes its JPEG data into a bitmap, then draws the
 * target-check symbols onto that bitmap under the lock. The same event also rates the frame's
 * brightness and updates the image geometry, and it re-places the crosshair when the geometry or
 * the brightness changes. If the platform has its own live window, the platform paints the frame
 * and only the crosshair overlay is passed on through PaintOverlay. Otherwise the frame and
 * crosshair are combined in a back-buffer bitmap that OnPaint copies to the screen. lock(this)
 * protects the sensor image and back buffer shared by the image callback and painting.
 */
namespace CyleNor.Application.RoomScan.UserInterface
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using CyleNor.UserInterface.Common;
   using System.Windows.Forms;
   using CyleNor.Sensor.HardwareInterface;
   using CyleNor.Core.GeoMath;
   using CyleNor.Core.Imaging;
   using System.Drawing.Imaging;
   using CyleNor.Core.Configuration;
   using CyleNor.Core.Platform;

   public class CViewfinderViewer : UserControl
   {
      /// <summary>
      /// The alpha channel lets Clear(Color.Transparent) leave see-through pixels in the overlay
      /// handed to the platform.
      /// </summary>
      private const PixelFormat _PixelFormat = PixelFormat.Format32bppArgb;

      private readonly IPlatform _Platform;
      /// <summary>
      /// Replaced whenever the incoming image size changes; until the first frame arrives it is a
      /// 1x1 placeholder.
      /// </summary>
      private CLiveImageGeometry _LiveImageGeometry;
      private readonly CCrossHairPlotter _CrossHairPlotter;

      private Graphics _BackBufferGraphics;
      private Bitmap   _BackBuffer;
      
      private Image    _TargetCheckPoint;
      private Image    _TargetCheckActivePoint;

      /// <summary>
      /// The crosshair uses the opposite colour: a dark image gets a white crosshair and a bright
      /// image a black one.
      /// </summary>
      private EBrightnessRange _CurrentBrightness;
      private const float      _BrightnessThreshold  = 0.03f;
      private const float      _BrightnessMidValue   = 0.5f;
      /// <summary>
      /// The band between the lower and upper thresholds keeps the previous rating, so an image
      /// near the middle does not make the crosshair colour flip back and forth.
      /// </summary>
      private const float      _BrightnessLThreshold = 0.47f;
      private const float      _BrightnessUThreshold = 0.53f;
      private const int        _BrightnessArea       = 20;

      private int _SightCircleDia = 20;
      readonly private Color _SightColorBright = Color.White;
      readonly private Color _SightColorDark = Color.Black;

      private ILiveImage _ObservedImage;
      
      /// <summary>
      /// Moves the LiveImageChanged subscription from the old image to the new one. Assigning the
      /// same instance does nothing, and null only detaches.
      /// </summary>
      public ILiveImage ObservedImage
      {
         get
         {
            return _ObservedImage;
         }
         set
         {
            if (_ObservedImage != value) {
               if (_ObservedImage != null) {
                  _ObservedImage.LiveImageChanged -= this.OnNewLiveImage;
               }
               _ObservedImage = value;
               if (_ObservedImage != null) {
                  _ObservedImage.LiveImageChanged += this.OnNewLiveImage;
               }
            }
         }
      }

      private Bitmap _SensorImage;

      private Brush      _TextBrush;
      private int        _LiveImageOrientation;

      private CRoomScanController _Controller;

      #region Constructor

      public CViewfinderViewer()
      {
         // This call is required by the Windows.Forms Designer.
         this.InitializeComponent();

         // The placeholder geometry lets InitControl place the crosshair before any frame has
         // arrived.
         _LiveImageGeometry = new CLiveImageGeometry(new Size(1, 1), true);

         if (CConfiguration.Instance != null) {
            _SightCircleDia = CConfiguration.Instance.SystemSettings.CrossHairCircleDia;
         }
         _CrossHairPlotter = new CCrossHairPlotter(_SightCircleDia, false);
         
         // InitControl uses the geometry and the crosshair plotter, so it must run after both are
         // created.
         this.InitControl();

         components = new Container();
         if (CConfiguration.Instance != null) {
            _Platform = CConfiguration.Instance.Platform;
         }
         _CurrentBrightness = EBrightnessRange.Bright;
      }

      #endregion

      /// <summary>
      /// Only redraws the overlay; the error code and exception are not used.
      /// </summary>
      internal void HandleSensorError(int p_SensorErrorCode, Exception p_Exception)
      {
         this.UpdateOverlay();
      }


      /// <summary>
      /// Rates the frame with hysteresis: 0.40 gives Dark, 0.60 gives Bright, and 0.50 keeps the
      /// current rating. A null bitmap counts as 0 and so as Dark.
      /// </summary>
      private EBrightnessRange GetBrightness(Bitmap p_LiveImage)
      {
         float l_Brightness = (p_LiveImage != null) ? CImageAnalyzer.GetImageBrightness(p_LiveImage, _BrightnessArea) : 0;
         if (l_Brightness < _BrightnessLThreshold) {
            return EBrightnessRange.Dark;
         }
         else if (l_Brightness > _BrightnessUThreshold) {
            return EBrightnessRange.Bright;
         }

         return _CurrentBrightness;

      }

      private void DrawOverlay(Graphics p_Graphics)
      {
         _CrossHairPlotter.Draw(p_Graphics, (_CurrentBrightness == EBrightnessRange.Dark)? _SightColorBright : _SightColorDark);
      }


      /// <summary>
      /// With a live window the platform paints the raw frame; otherwise the whole picture is
      /// rebuilt in the back buffer by UpdateOverlay.
      /// </summary>
      private void UpdateLiveImage()
      {
         if (_Platform.HasLiveWindow) {
            lock(this) {
               _Platform.PaintLiveImage(_SensorImage);
            }
         }
         else {
            this.UpdateOverlay();
         }
      }

      /// <summary>
      /// With a live window the back buffer is cleared to transparent so only the crosshair goes
      /// out. Otherwise the scaled frame is drawn at the geometry offset over the buffer's previous
      /// content and the crosshair on top. The hand-off happens while the lock is held.
      /// </summary>
      private void UpdateOverlay()
      {
         lock (this) {
            if (_Platform.HasLiveWindow) {
               if (_Platform.HasLiveWindow) {
                  _BackBufferGraphics.Clear(Color.Transparent);
               }
            }
            else if (_SensorImage != null) {
               _BackBufferGraphics.DrawImage(_SensorImage, _LiveImageGeometry.Offset.X, _LiveImageGeometry.Offset.Y, _LiveImageGeometry.ViewImageSize.Width, _LiveImageGeometry.ViewImageSize.Height);
            }

            this.DrawOverlay(_BackBufferGraphics);

            if (_Platform.HasLiveWindow) {
               _Platform.PaintOverlay(_BackBuffer);
            }
         }

         if (!_Platform.HasLiveWindow) {
            this.Invalidate();
         }
      }

      /// <summary>
      /// In live-window mode the control only clears itself to transparent; otherwise it copies the
      /// back buffer unscaled.
      /// </summary>
      protected override void OnPaint(PaintEventArgs p_EventArgs)
      {
         if (_Platform.HasLiveWindow) {
            p_EventArgs.Graphics.Clear(Color.Transparent);
         }
         else {
            lock (this) {
               //  Control wird von der "Rückseite" gezeichnet
               p_EventArgs.Graphics.DrawImageUnscaled(_BackBuffer, 0, 0);
            }
         }
      }

      /// <summary>
      /// Background erasing is left out; OnPaint covers the control with the back buffer.
      /// </summary>
      protected override void OnPaintBackground(PaintEventArgs p_EventArgs)
      {
      }

      private void InitCrosshairPlotter()
      {
         _CrossHairPlotter.Adjust(this.Size, _LiveImageGeometry.ViewCrosshairPosition);
      }

      /// <summary>
      /// Reallocates the back buffer only when its size no longer matches the control, disposing
      /// the old bitmap and its Graphics first.
      /// </summary>
      private void InitControl()
      {
         lock (this) {
            if (_BackBuffer == null || _BackBuffer.Width != this.Width || _BackBuffer.Height != this.Height) {
               if (_BackBuffer != null) {
                  _BackBuffer.Dispose();
                  _BackBuffer = null;
                  _BackBufferGraphics.Dispose();
                  _BackBufferGraphics = null;
               }
               _BackBuffer = new Bitmap(this.Width, this.Height, _PixelFormat);
               _BackBufferGraphics = Graphics.FromImage(_BackBuffer);
            }

            this.InitCrosshairPlotter();
         }
      }

      private void VideoBoxResize(object p_Sender, EventArgs p_EventArgs)
      {
         // A zero width or height is skipped because a Bitmap cannot be created with a zero
         // dimension.
         if (this.Width > 0 && this.Height > 0) {
            InitControl();
            this.Invalidate();
         }
      }
      
      /// <summary>
      /// Has no effect.
      /// </summary>
      public void Reset()
      {
         
      }

      private void OnNewLiveImage(ILiveImage p_Sender, CSensorDirection p_Direction)
      {
         CSensorDirection            l_Direction;
         Point                       l_DevicePoint;
         int                         l_Orientation;
         byte[]                      l_Data;
         int                         l_Length;

         p_Sender.Get(out l_Direction, out l_DevicePoint, out l_Orientation, out l_Data, out l_Length);
        
         // Decoding happens outside the lock, so painting is held up only while the bitmap is
         // swapped.
         var l_SensorImage = CConfiguration.Instance.Platform.JpgDecode(l_Data, l_Length);

         EBrightnessRange l_Brightness;

         lock(this) {
            if (_SensorImage != null) {
               _SensorImage.Dispose();
               _SensorImage = null;
            }
            _SensorImage = l_SensorImage;
            _LiveImageOrientation = l_Orientation;
            
            // The geometry is rebuilt only when the frame size changes; for frames of the same
            // size it is kept and updated below.
            if(_LiveImageGeometry.SensorImageSize != _SensorImage.Size) {
               _LiveImageGeometry = new CLiveImageGeometry(_SensorImage.Size, _Platform.HasLiveWindow);
            }
            l_Brightness = this.GetBrightness(_SensorImage);
            // The symbols are drawn into the frame bitmap itself, so both output paths show them.
            this.PaintTargetCheck(l_Direction);

            // Update is the first operand, so it runs for every frame; placed after the brightness
            // test, it would be skipped whenever the brightness changed.
            if (_LiveImageGeometry.Update(this.Size, l_DevicePoint) || l_Brightness != _CurrentBrightness) {
               _CurrentBrightness = l_Brightness;
               this.InitCrosshairPlotter();

               // In live-window mode the overlay is refreshed only here, when the crosshair moved or
               // changed colour.
               if (_Platform.HasLiveWindow) {
                  this.UpdateOverlay();
               }
            }
         }

         this.UpdateLiveImage();
      }

      /// <summary>
      /// Gets the points, active point and label from the controller and centres each symbol on its
      /// point. With a symbol 10 pixels wide, a point at (100, 50) is drawn from (95, 45). An
      /// active point equal to Point.Empty, (0, 0), means there is none. In that case neither the
      /// active symbol nor the label is drawn.
      /// </summary>
      private void PaintTargetCheck(CSensorDirection p_SensorDirection)
      {
         List<Point> l_CheckTargetData;
         Point l_ActivePoint;
         string l_Text;
         using (var l_Graphics = Graphics.FromImage(_SensorImage)) {            
            _Controller.GetTargetCheckPoints(_LiveImageGeometry, p_SensorDirection, _LiveImageOrientation, out l_CheckTargetData, out l_ActivePoint, out l_Text);            

            int l_TargetPointRadius = _TargetCheckPoint.Width / 2;
            foreach (Point l_Position in l_CheckTargetData) {
               l_Graphics.DrawImage(_TargetCheckPoint, l_Position.X - l_TargetPointRadius, l_Position.Y - l_TargetPointRadius);
            }

            if (l_ActivePoint != Point.Empty) {
               int l_ActiveTargetPointRadius = _TargetCheckActivePoint.Width / 2;
               l_Graphics.DrawImage(_TargetCheckActivePoint, l_ActivePoint.X - l_ActiveTargetPointRadius, l_ActivePoint.Y - l_ActiveTargetPointRadius);


               l_Graphics.DrawString(l_Text, CConfiguration.Instance.SystemSettings.ViewfinderFont, _TextBrush, l_ActivePoint.X + CConfiguration.Instance.SystemSettings.ViewfinderTextOffset.X, l_ActivePoint.Y + CConfiguration.Instance.SystemSettings.ViewfinderTextOffset.Y);
            }
         }
      }
      
      /// <summary>
      /// Builds the target-check symbols and text brush from configuration. It also resolves the
      /// controller through the parent. That controller is needed later when frames arrive.
      /// </summary>
      private void OnLoad(object p_Sender, EventArgs p_EventArgs)
      {
         if (CConfiguration.Instance != null) {         
            _SightCircleDia = CConfiguration.Instance.SystemSettings.CrossHairCircleDia;
            this.InitControl();

            int l_ActivePointDiameter    = CConfiguration.Instance.SystemSettings.ViewfinderActivePointDia;
            int l_PointDiameter          = CConfiguration.Instance.SystemSettings.ViewfinderPointDia;
         
            Color l_Color = CConfiguration.Instance.GetColor(CColorID.Mark);

            _TargetCheckPoint       = CSymbolGenerator.CreatePoint(l_PointDiameter, l_Color, 1, Color.White);
            _TargetCheckActivePoint = CSymbolGenerator.CreatePoint(l_ActivePointDiameter, l_Color, 1, Color.White);

            _TextBrush = new SolidBrush(l_Color);
         }


         _Controller = GetController();         
      }

      /// <summary>
      /// Returns null when the parent is not an IView; a parent whose controller is not a
      /// CRoomScanController makes the cast throw InvalidCastException.
      /// </summary>
      private CRoomScanController GetController()
      {
         var l_View = Parent as IView;
         if (l_View != null) {
            return (CRoomScanController)l_View.GetController();
         }
         return null;         
      }


      #region Windows Form Designer generated code

      private void InitializeComponent()
      {
         this.SuspendLayout();
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
         this.Name = "CViewfinderViewer";
         this.Size = new System.Drawing.Size(331, 281);
         this.Load += new EventHandler(this.OnLoad);
         this.Resize += new System.EventHandler(this.VideoBoxResize);
         this.ResumeLayout(false);

      }
      #endregion

      private enum EBrightnessRange
      {
         Bright,
         Dark
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
         {
            components.Dispose();
         }
         if (disposing)
         {
            this.ObservedImage = null;
            lock (this) {
               if (_BackBufferGraphics != null) { _BackBufferGraphics.Dispose(); }
               if (_BackBuffer != null) { _BackBuffer.Dispose(); }
               if (_SensorImage != null) { _SensorImage.Dispose(); }
               if (_TargetCheckPoint != null) { _TargetCheckPoint.Dispose(); }
               if (_TargetCheckActivePoint != null) { _TargetCheckActivePoint.Dispose(); }
               if (_TextBrush != null) { _TextBrush.Dispose(); }
            }
         }
         base.Dispose( disposing );
      }

      private System.ComponentModel.IContainer components;

   }
#pragma warning restore 1591

}
