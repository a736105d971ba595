/*
 * Shows a blinking icon for the hidden-point measuring step of an observed controller. Setting
 * ObservedHiddenPointController subscribes to its StateChanged event and syncs the icon at once.
 * Each state change is run on the UI thread, stores state and mode, shows the on image and starts
 * the 500 ms timer unless the state is None. Every tick then swaps between the on and off image,
 * chosen from the tables by mode and state. A tick in FinishCalculating stops the blinking and
 * falls back to state None.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core.Imaging;

namespace CyleNor.Application.Viewfinder.UserInterface {

  public class CPnlStatusHiddenPoint : UserControl {

    private const string _IconPath = "./images/app/viewfinder/state";
    private CHiddenPointController _ObservedHiddenPointController;
    private readonly Image[] _OnImages;
    private readonly Image[] _OffImages;
    private readonly Image[] _OnCustomImages;
    private readonly Image[] _OffCustomImages;
    private readonly Image[] _OnVerticalImages;
    private readonly Image[] _OffVerticalImages;
    private Boolean _IconIsOn;
    private EHiddenPointControllerState _State;
    private EHiddenPointMode _Mode;

    public CHiddenPointController ObservedHiddenPointController {
      get {
        return _ObservedHiddenPointController;
      }
      set {
        // Assigning the same instance does nothing, so re-assigning never subscribes twice. The
        // old controller is unhooked before the new one is hooked, and the icon is synced at once
        // instead of waiting for the next event. Null shows state None, which also stops the
        // timer.
        if (_ObservedHiddenPointController != value) {
          if (_ObservedHiddenPointController != null) {
            _ObservedHiddenPointController.StateChanged -= OnObservedControllerChanged;
          }
          _ObservedHiddenPointController = value;
          if (_ObservedHiddenPointController != null) {
            _ObservedHiddenPointController.StateChanged += OnObservedControllerChanged;
            OnObservedControllerChanged(null, _ObservedHiddenPointController.State, _ObservedHiddenPointController.Mode);
          } else {
            OnObservedControllerChanged(null, EHiddenPointControllerState.eNotStarted, EHiddenPointMode.CustomRuler);
          }
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CPnlStatusHiddenPoint"/> class.
    /// </summary>
    public CPnlStatusHiddenPoint() {
      InitializeComponent();
      _Icon.Image = null;

      // Each table has three slots indexed by the state value modulo 3. Slot 0 is null in every
      // table, so those states show an empty icon, and the vertical tables also leave slot 2
      // empty.
      _OnImages = new Image[3];
      _OnImages[0] = null;
      _OnImages[1] = CImageLoader.Load(_IconPath, "ruler1on.png");
      _OnImages[2] = CImageLoader.Load(_IconPath, "ruler2on.png");

      _OffImages = new Image[3];

      _OffImages[0] = null;
      _OffImages[1] = CImageLoader.Load(_IconPath, "ruler1off.png");
      _OffImages[2] = CImageLoader.Load(_IconPath, "ruler2off.png");

      _OnCustomImages = new Image[3];
      _OnCustomImages[0] = null;
      _OnCustomImages[1] = CImageLoader.Load(_IconPath, "pole2_1on.png");
      _OnCustomImages[2] = CImageLoader.Load(_IconPath, "pole2_2on.png");

      _OffCustomImages = new Image[3];
      _OffCustomImages[0] = null;
      _OffCustomImages[1] = CImageLoader.Load(_IconPath, "pole2_1off.png");
      _OffCustomImages[2] = CImageLoader.Load(_IconPath, "pole2_2off.png");

      _OnVerticalImages = new Image[3];
      _OnVerticalImages[0] = null;
      _OnVerticalImages[1] = CImageLoader.Load(_IconPath, "pole1_on.png");
      _OnVerticalImages[2] = null;

      _OffVerticalImages = new Image[3];
      _OffVerticalImages[0] = null;
      _OffVerticalImages[1] = CImageLoader.Load(_IconPath, "pole1_off.png");
      _OffVerticalImages[2] = null;
    }

    private void OnTimerTick(Object p_Sender, EventArgs p_EventArgs) {
      // A state change sets _IconIsOn to true and shows the on image, so the sequence after a
      // change is on, on (first tick), off, on, off.
      _Icon.Image = _IconIsOn ? GetOnImage() : GetOffImage();
      _IconIsOn = !_IconIsOn;
      // After the finishing frame has been shown, the icon is reset through the same handler to
      // None, which leaves the timer disabled.
      if (_State == EHiddenPointControllerState.eCompleted) {
        _Timer.Enabled = false;
        OnObservedControllerChanged(this, EHiddenPointControllerState.eNotStarted, EHiddenPointMode.Ruler);
      } else {
        _Timer.Enabled = true;
      }
    }

    private void OnObservedControllerChanged(Object p_Sender, EHiddenPointControllerState p_State, EHiddenPointMode p_Mode) {
      // StateChanged may be raised off the UI thread. Invoke runs this handler synchronously on
      // the UI thread, so the raiser waits until the icon is updated.
      if (this.InvokeRequired) {
        CHiddenPointController.StateChangedHandler method = new CHiddenPointController.StateChangedHandler(OnObservedControllerChanged);
        Invoke(method, p_Sender, p_State, p_Mode);
      } else {
        _State = p_State;
        _Mode = p_Mode;
        _Icon.Image = GetOnImage();
        _IconIsOn = true;
        _Timer.Enabled = (p_State != EHiddenPointControllerState.eNotStarted);
      }
    }

    private Image GetOnImage() {
      // Example: a state whose numeric value is 4 uses index 1. Modes other than the three handled
      // give no image.
      Int32 index = (Int32)_State % 3;
      switch (_Mode) {
        case EHiddenPointMode.Ruler: return _OnImages[index];
        case EHiddenPointMode.CustomRuler: return _OnCustomImages[index];
        case EHiddenPointMode.Vertical: return _OnVerticalImages[index];
        default: return null;
      }
    }

    private Image GetOffImage() {
      Int32 index = (Int32)_State % 3;
      switch (_Mode) {
        case EHiddenPointMode.Ruler: return _OffImages[index];
        case EHiddenPointMode.CustomRuler: return _OffCustomImages[index];
        case EHiddenPointMode.Vertical: return _OffVerticalImages[index];
        default: return null;
      }
    }

    protected override void Dispose(Boolean disposing) {
      if (disposing && (_ObservedHiddenPointController != null)) {
        _ObservedHiddenPointController.StateChanged -= OnObservedControllerChanged;
        _ObservedHiddenPointController = null;
      }
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code
    private IContainer components;
    private PictureBox _Icon;
    private Timer _Timer;

    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this._Icon = new System.Windows.Forms.PictureBox();
      this._Timer = new System.Windows.Forms.Timer(this.components);
      ((System.ComponentModel.ISupportInitialize)(this._Icon)).BeginInit();
      this.SuspendLayout();
      // 
      // _Icon
      // 
      this._Icon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
      this._Icon.Location = new System.Drawing.Point(0, 1);
      this._Icon.Margin = new System.Windows.Forms.Padding(0, 1, 0, 1);
      this._Icon.Name = "_Icon";
      this._Icon.Size = new System.Drawing.Size(64, 32);
      this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this._Icon.TabIndex = 0;
      this._Icon.TabStop = false;
      // 
      // _Timer
      // 
      this._Timer.Interval = 500;
      this._Timer.Tick += new System.EventHandler(this.OnTimerTick);
      // 
      // CPnlStatusHiddenPoint
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.AutoSize = true;
      this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
      this.Controls.Add(this._Icon);
      this.Margin = new System.Windows.Forms.Padding(0);
      this.MinimumSize = new System.Drawing.Size(60, 32);
      this.Name = "CPnlStatusHiddenPoint";
      this.Size = new System.Drawing.Size(64, 34);
      ((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion
  }
}
