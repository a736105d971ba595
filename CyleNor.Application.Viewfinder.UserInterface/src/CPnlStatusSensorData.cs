/*
 * Shows the observed sensor's current image zoom as one of four icons. Setting ObservedSensorData
 * moves the SensorDataChanged subscription to the new sensor and refreshes the icon at once. Each
 * later event is posted to the UI thread, where the icon is chosen from the sensor's ImageZoom
 * property rather than from the reported state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core.Imaging;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Application.Viewfinder.UserInterface {
  public class CPnlStatusSensorData : UserControl {
    private const string _IconPath       = "./images/app/viewfinder/state";
    private ISensorData  _ObservedSensorData;
    private Image[]      _ZoomFactorIcons;
    private List<EImageZoom> _ZoomList;

    /// <summary>
    /// Gets or sets the observed sensordata.
    /// </summary>
    /// <value>The observed sensor data.</value>
    public ISensorData ObservedSensorData {
      get {
        return _ObservedSensorData;
      }
      set {
        // Assigning the same instance does nothing. Assigning null only unsubscribes, so the last
        // zoom icon stays visible. The Ready value passed in the refresh is not read by the
        // handler.
        if (_ObservedSensorData != value) {
          if (_ObservedSensorData != null) {
            _ObservedSensorData.SensorDataChanged -= OnSensorDataChanged;
          }
          _ObservedSensorData = value;
          if (_ObservedSensorData != null) {
            _ObservedSensorData.SensorDataChanged += OnSensorDataChanged;
            OnSensorDataChanged(null, ESensorState.Ready);
          }
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CPnlStatusSensorData"/> class.
    /// </summary>
    public CPnlStatusSensorData()
      : this(null) {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CPnlStatusSensorData"/> class.
    /// </summary>
    /// <param name="p_ObservedSensorData">The observed sensor data.</param>
    public CPnlStatusSensorData(ISensorData p_ObservedSensorData) {
      InitializeComponent();
      _ZoomFactorIcons = new Image[] { CImageLoader.Load(_IconPath, "1x.png"),
                                       CImageLoader.Load(_IconPath, "2x.png"),
                                       CImageLoader.Load(_IconPath, "4x.png"),
                                       CImageLoader.Load(_IconPath, "8x.png") };

      // This list runs parallel to _ZoomFactorIcons: a zoom's position here selects the icon at
      // the same position, e.g. Tele is at 2 and shows 4x.png.
      _ZoomList = new List<EImageZoom>();
      _ZoomList.Add(EImageZoom.Wide);
      _ZoomList.Add(EImageZoom.Normal);
      _ZoomList.Add(EImageZoom.Tele);
      _ZoomList.Add(EImageZoom.Super);
    
      ObservedSensorData = p_ObservedSensorData;
    }

    private void OnSensorDataChanged(Object p_Sender, ESensorState p_NewState) {
      if (this.InvokeRequired) {
        SensorDataChangedHandler method = new SensorDataChangedHandler(OnSensorDataChanged);
        // BeginInvoke queues the update and returns at once, so the raising thread does not wait
        // for the UI.
        this.BeginInvoke(method, p_Sender, p_NewState );
      } else if (_ObservedSensorData != null) {
        _IconZoomFactor.Image = _ZoomFactorIcons[_ZoomList.IndexOf(_ObservedSensorData.ImageZoom)];
      }
    }

    private void OnResize(object sender, EventArgs e) {
      // Keeps the icon as tall as the control and centres the image inside it whenever the
      // control's size changes.
      _IconZoomFactor.SizeMode = PictureBoxSizeMode.CenterImage;
      _IconZoomFactor.Height = this.Height;
    }

    protected override void Dispose(Boolean disposing) {
      if (disposing) {
        ObservedSensorData = null;
      }
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    private IContainer components;
    private PictureBox _IconZoomFactor;

    private void InitializeComponent() {
      this._IconZoomFactor = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this._IconZoomFactor)).BeginInit();
      this.SuspendLayout();
      // 
      // _IconZoomFactor
      // 
      this._IconZoomFactor.Location = new System.Drawing.Point(0, 0);
      this._IconZoomFactor.Margin = new System.Windows.Forms.Padding(0);
      this._IconZoomFactor.Name = "_IconZoomFactor";
      this._IconZoomFactor.Size = new System.Drawing.Size(32, 32);
      this._IconZoomFactor.TabIndex = 4;
      this._IconZoomFactor.TabStop = false;
      // 
      // CPnlStatusSensorData
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this._IconZoomFactor);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "CPnlStatusSensorData";
      this.Size = new System.Drawing.Size(32, 32);
      this.Resize += new System.EventHandler(this.OnResize);
      ((System.ComponentModel.ISupportInitialize)(this._IconZoomFactor)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
