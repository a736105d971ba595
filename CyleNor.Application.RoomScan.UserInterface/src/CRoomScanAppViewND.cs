/*
 * Shows either the plan plot or a live viewfinder in the same area and switches between them when
 * a change-autoscan-view message arrives. OnMessage lets the base view handle each message first
 * and only looks at messages it left unhandled. A projection change from this view's own
 * controller goes to the plot. A view change sets the sensor's image mode, hands the live image to
 * the viewfinder and swaps which control is visible. The viewfinder is kept the same size as the
 * view, and OnLoad subscribes the base model-changed handler to the measurement file.
 */
namespace CyleNor.Application.RoomScan.UserInterface
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.Drawing;
   using System.Drawing.Imaging;
   using System.Windows.Forms;
   using CyleNor.Application.Common;
   using CyleNor.Application.Disto.UserInterface;
   using CyleNor.Application.MainController;
   using CyleNor.Core.AsyncSubsystem;
   using CyleNor.Core.Configuration;
   using CyleNor.Core.GeoMath;
   using CyleNor.Core.Imaging;
   using CyleNor.Core.Messaging;
   using CyleNor.GeoModel.Common;
   using CyleNor.Sensor.HardwareInterface;
   using CyleNor.UserInterface.Common;

   public class CRoomScanAppViewND : CDistoAppViewND
   {
      /// <summary>
      /// Added in the constructor and hidden until a view-change message selects the viewfinder;
      /// OnResize keeps it covering the whole view.
      /// </summary>
      private readonly CViewfinderViewer    _ViewfinderViewer;

      /// <summary>
      /// required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components;

      #region Constructor

      public CRoomScanAppViewND()
      {
         // The size here is only a starting value, because OnResize replaces it with the view's
         // size.
         _ViewfinderViewer = new CViewfinderViewer
         {
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            Location = new Point(0, 0),
            Name = "_ViewfinderViewer",
            Size = new Size(502, 284),
            TabIndex = 4,
            Visible = false
         };
         Controls.Add(_ViewfinderViewer);

         Resize += this.OnResize;
      }

      #endregion

      public override List<System.Windows.Forms.UserControl> GetAppStatusControls()
      {
         return _StatusControls;
      }


      /// <summary>
      /// The viewfinder reaches this controller through its parent's GetController and casts it to
      /// CRoomScanController, so the type created here has to match that cast.
      /// </summary>
      public override void CreateController()
      {
         _Controller = new CRoomScanController();
      }

      public override IViewController GetController()
      {
         return _Controller;
      }


      public override CMessageResult OnMessage(CDispatcherMessage p_Message)
      {
         // Only messages the base view did not handle are examined; the method returns null in
         // every case, including after it handles one.
         if (base.OnMessage(p_Message) == null) {
            if (p_Message is CMessageProjectionChanged) {
               if (p_Message.Sender == _Controller) {
                  var l_Message = (CMessageProjectionChanged)p_Message;
                  _PlotBox.Projection = l_Message.Projection;
               }
            }
            else if (p_Message is CMessageChangeAutoscanView) {
               EAutoscanView l_View = ((CMessageChangeAutoscanView)p_Message).View;
               bool l_IsLiveView = (l_View == EAutoscanView.Viewfinder);
               // The viewfinder gets its new image source, or loses it, before it is made visible
               // or hidden.
               this.SetLiveImage(l_IsLiveView);
               _ViewfinderViewer.Visible = l_IsLiveView;
               _PlotBox.Visible = !l_IsLiveView;
            }
         }
         return null;
      }
      
      /// <summary>
      /// Switches the sensor's live image on for the viewfinder and off otherwise, and waits
      /// for the switch through Synchronize. While the sensor is measuring, the mode is left alone
      /// and the viewfinder gets null. A failed switch also gives null.
      /// </summary>
      private void SetLiveImage(bool p_Enabled)
      {
         var l_Sensor = _Controller.Sensor;
         ILiveImage l_LiveImage = null;
         if (l_Sensor.SensorData.State != ESensorState.Busy) {
            EImageMode l_Mode = (p_Enabled) ? EImageMode.LiveImageEnabled : EImageMode.LiveImageDisabled;
            try {
               l_Sensor.SetImageMode(l_Mode).Synchronize();
               l_LiveImage = (p_Enabled)? l_Sensor.LiveImage : null;               
            }
            catch (Exception) {
               l_LiveImage = null;
            }
         }
         // A null value makes the viewer drop its subscription to the previous image's
         // LiveImageChanged event, so no more frames reach it.
         _ViewfinderViewer.ObservedImage = l_LiveImage;
      }


      protected override void OnLoad(object p_Sender, EventArgs p_EventArgs)
      {
         InitStatusControls();

         // Registriere Handler für das ModelChanged Event. 
         // !!!Das Model-Changed-Event wird visualisiert. Beim Löschen des Controls, unbedingt die Registrierung rückgängig machen!!!
         if (base.GetMainController().MeasurementFile != null) {
            base.GetMainController().MeasurementFile.ModelChanged += new CMeasurementFile.ModelChangedHandler(base.OnModelChanged);
         }
      }

      private void OnResize(object p_Sender, EventArgs p_EventArgs)
      {
         // The size equals the view's size, so both centring offsets work out to zero; for a width
         // of 600 the left edge is (600 - 600) / 2 = 0.
         _ViewfinderViewer.Size = Size;
         _ViewfinderViewer.Left = (Width - _ViewfinderViewer.Width) / 2;
         _ViewfinderViewer.Top = (Height - _ViewfinderViewer.Height) / 2;
      }
      

      #region Windows Form Designer generated code

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose( bool disposing )
      {
         if( disposing && (components != null) )
         {
            components.Dispose();
         }
         base.Dispose( disposing );
      }

      private void InitializeComponent()
      {
         this.SuspendLayout();
         this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.Name = "RooScanAppView";
         this.Load += new System.EventHandler(this.OnLoad);
         this.ResumeLayout( false );
      }


      #endregion
   }
}
