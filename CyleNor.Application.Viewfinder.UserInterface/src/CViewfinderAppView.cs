/*
 * Hosts the viewfinder box that shows the sensor's live image and links it to a
 * CViewfinderController created in the constructor. Sensor errors reported by the controller are
 * run on the UI thread and handed to the box. Dispatcher messages reset either the box or the
 * hidden-point controller. ActivateView and DeactivateView attach and detach the live image.
 * GetAppStatusControls wires the three status panels to the main controller's sensor and to the
 * hidden-point controller each time it is called, and resizing fills the view with the box and
 * centres it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using CyleNor.UserInterface.Common;
using CyleNor.Application.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Application.MainController;
using CyleNor.Core.Configuration;

namespace CyleNor.Application.Viewfinder.UserInterface {

  public enum EGuiSightButtonPressed {
    None, Up, Down, Left, Right
  }

  /// <summary>
  /// Represents the userinterface of the viewfinder application. 
  /// </summary>
  public class CViewfinderAppView : UserControl, IApplicationView, IView {
    /// <summary>
    /// The controller of the viewfinder component
    /// </summary>
    private CViewfinderController _Controller;

    /// <summary>
    /// A list with status controls for the application
    /// </summary>
    private List<UserControl> _StatusControls;

    #region Constructors and destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CViewfinderAppView"/> class.
    /// </summary>
    public CViewfinderAppView() {
      // The controller receives SensorErrorCallback, which forwards to _ViewfinderBox; that box
      // exists only after InitializeComponent has run.
      CreateController();
      InitializeComponent();
      InitStatusControls();
    }

    #endregion

    /// <summary>
    /// Create the logical controller for viewfinder.
    /// </summary>
    public void CreateController() {
      _Controller = new CViewfinderController(new CCommonSensorCommands.SensorErrorCallback(SensorErrorCallback));
    }

    private void SensorErrorCallback(Int32 p_SensorErrorCode, Exception p_Exception) {
      if (this.InvokeRequired) {
        // Invoke is synchronous, so the reporting thread blocks until the box has handled the
        // error.
        Invoke(new CCommonSensorCommands.SensorErrorCallback(SensorErrorCallback), new Object[] { p_SensorErrorCode, p_Exception });
      } else {
        _ViewfinderBox.HandleSensorError(p_SensorErrorCode, p_Exception);
      }
    }

    #region IView Members
    /// <summary>
    /// Gets the logical controller associated with this view.
    /// </summary>
    /// <returns>The controller associated with this view.</returns>
    public IViewController GetController() {
      return _Controller;
    }

    /// <summary>
    /// Handles a broadcasted message in the context of viewfinder.
    /// </summary>
    /// <param name="p_Message">The message to handle</param>
    /// <returns>Result of the message processing</returns>
    public CMessageResult OnMessage(CDispatcherMessage p_Message) {
      // Only these two message types are acted on, and every message, handled or not, gets a null
      // result.
      if (p_Message is CMessageResetSensorMotors) {
        _ViewfinderBox.Reset();
      } else if(p_Message is CMessageResetHiddenPointController) {
        _Controller.ResetHiddenPointConroller();
      }
      return null;
    }
    #endregion

    #region IApplicationView members

    /// <summary>
    /// Gets or sets the type of control configuration for the viewfinder.
    /// </summary>
    /// <value>The control configuration for the viewfinder.</value>
    public EViewfinderControlConfiguration ControlConfiguration {
      // The getter reads ViewfinderControlConfiguration, while the setter writes
      // ControlConfiguration on the controller.
      get {
        return _Controller.ViewfinderControlConfiguration;
      }
      set {
        _Controller.ControlConfiguration = value;
      }
    }

    public CSensorPoint ReferencePoint {
      set {
        _Controller.ReferencePoint = value;
      }
      get {
        return _Controller.ReferencePoint;
      }
    }


    public void ActivateView(Boolean p_MeasurementApplicationChanged) {
      // The live image is attached before the controller is activated and the live window opened,
      // and the overlay is updated last.
      Visible = true;
      _ViewfinderBox.ObservedImage = _Controller.Sensor.LiveImage;
      _Controller.Activate(p_MeasurementApplicationChanged);
      CConfiguration.Instance.Platform.OpenLiveWindow();
      _ViewfinderBox.UpdateOverlayIfLiveWindow();
    }

    public void DeactivateView() {
      // The image is detached before the view is hidden, the reverse of ActivateView.
      _ViewfinderBox.ObservedImage = null;
      this.Visible = false;
    }

    /// <summary>
    /// Relies on the order set by InitStatusControls: index 0 is the direction panel, 1 the
    /// sensor-data panel and 2 the hidden-point panel. The observers are re-assigned on every call.
    /// The sensor-data and hidden-point setters ignore an unchanged value, so repeat calls do not
    /// subscribe twice.
    /// </summary>
    public List<UserControl> GetAppStatusControls() {
      ((CPnlStatusDirection)    _StatusControls[0]).ObservedLiveImage = GetMainController().Sensor.LiveImage;
      ((CPnlStatusSensorData)   _StatusControls[1]).ObservedSensorData = GetMainController().Sensor.SensorData;
      ((CPnlStatusHiddenPoint)  _StatusControls[2]).ObservedHiddenPointController = ((CViewfinderController)GetController()).HiddenPointController;
      return _StatusControls;
    }

    /// <summary>
    /// Initializes the status controls.
    /// </summary>
    private void InitStatusControls() {
      _StatusControls = new List<UserControl>();
      UserControl control = new CPnlStatusDirection();
      _StatusControls.Add(control);
      control = new CPnlStatusSensorData();
      _StatusControls.Add(control);
      control = new CPnlStatusHiddenPoint();
      _StatusControls.Add(control);
    }

    /// <summary>
    /// Gets the main controller.
    /// </summary>
    internal CMainController GetMainController() {
      // Requires Parent to implement IView and to return a CMainController; otherwise a cast
      // throws InvalidCastException, and a null Parent throws NullReferenceException.
      return (CMainController)((IView)this.Parent).GetController();
    }

    #endregion

    private void OnResize(Object p_Sender, EventArgs p_EventArgs) {
      // Example: for a 570 x 402 view the box is set to 570 x 402 and both offsets come out as 0.
      // If the box ends up smaller, say 495 wide, Left = (570 - 495) / 2 = 37.
      _ViewfinderBox.Size = this.Size;
      _ViewfinderBox.Left = (this.Width - _ViewfinderBox.Width) / 2;
      _ViewfinderBox.Top = (this.Height - _ViewfinderBox.Height) / 2;
    }

    #region Component Designer generated code
    private IContainer components;
    private CViewfinderBox _ViewfinderBox;

    protected override void Dispose(Boolean disposing) {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      this._ViewfinderBox = new CyleNor.Application.Viewfinder.UserInterface.CViewfinderBox();
      this.SuspendLayout();
      // 
      // _ViewfinderBox
      // 
      this._ViewfinderBox.Anchor = System.Windows.Forms.AnchorStyles.None;
      this._ViewfinderBox.Location = new System.Drawing.Point(38, 5);
      this._ViewfinderBox.Margin = new System.Windows.Forms.Padding(0);
      this._ViewfinderBox.Name = "_ViewfinderBox";
      this._ViewfinderBox.ObservedImage = null;
      this._ViewfinderBox.Size = new System.Drawing.Size(495, 392);
      this._ViewfinderBox.TabIndex = 0;
      // 
      // CViewfinderAppView
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.Controls.Add(this._ViewfinderBox);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.Name = "CViewfinderAppView";
      this.Size = new System.Drawing.Size(570, 402);
      this.Resize += new System.EventHandler(this.OnResize);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
