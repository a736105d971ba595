#region

using System.Collections.Generic;
using System.Drawing;
using log4net;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.SystemInterface;

#endregion

namespace CyleNor.Application.UserCalibration {
  /// <summary>
  /// Abstract base class fpr all Calibration controllers
  /// </summary>
  public abstract class CCalibrationControllerBase {
    protected const string _StateIconPath = "./images/app/calibration/state";

    protected CUserCalibrationController _Parent;
    protected SyncObject _PointFinderSyncObj;
    protected readonly ILog _Logger;
    protected IWorkItemQueue _WorkItemQueue;
    protected List<CSensorPointLine> _TargetedPoints;
    protected CPoint2D _SensorLocation2D;
    protected double _SensorOrientation;

    private CObservedProgress _Progress;
    private SyncObject<CMessageResult> _ProgressSyncObj;

    private Dictionary<string, Image> _ImagesOn;
    private Dictionary<string, Image> _ImagesOff;


    public abstract void Abort();


    private EViewfinderControlConfiguration _ViewfinderControlConfiguration;

    /// <summary>
    /// Get and set the configuration of the control panel of the viewfinder
    /// </summary>
    public EViewfinderControlConfiguration ViewfinderControlConfiguration {
      get { return _ViewfinderControlConfiguration; }
      set { _ViewfinderControlConfiguration = value; }
    }

    /// <summary>
    /// Get a list of the targeted points
    /// </summary>
    public List<CSensorPointLine> TargetedPoints {
      get { return _TargetedPoints; }
    }

    /// <summary>
    /// Get the location of the sensor in the 2D space
    /// </summary>
    public CPoint2D SensorLocation {
      get { return _SensorLocation2D; }
    }

    /// <summary>
    /// Called when the viewfinder has been closed
    /// </summary>
    /// <param name="p_CrosshairOffset">offset of the crosshair</param>
    internal virtual void ViewfinderClosed(Point p_CrosshairOffset) {
    }

    protected object _Guard = new object();

    /// <summary>
    /// protected constructor called by subclasses only
    /// </summary>
    /// <param name="p_Parent">parent (non optical plummet) controller</param>
    /// <param name="p_Logger">Logger instance (inherited)</param>
    /// <param name="p_WorkItemQueue">inherted WorkItemQueue</param>
    protected CCalibrationControllerBase(CUserCalibrationController p_Parent, ILog p_Logger, IWorkItemQueue p_WorkItemQueue) {
      _Parent = p_Parent;
      _Logger = p_Logger;
      _WorkItemQueue = p_WorkItemQueue;
      _TargetedPoints = new List<CSensorPointLine>();
      _ImagesOn = new Dictionary<string, Image>();
      _ImagesOff = new Dictionary<string, Image>();
    }


    #region Helper methods

    protected void OpenViewfinder(bool p_Locked, EViewfinderControlConfiguration p_Config, CSensorPoint p_ReferencePoint) {
      _ViewfinderControlConfiguration = p_Config;

      CMessageOpenViewfinder l_Msg = new CMessageOpenViewfinder(this, p_Locked, _ViewfinderControlConfiguration,
        p_ReferencePoint, "USERCALIBRATION");
      SyncObject l_Sync = CDispatcher.Instance.SendMessageAsync(l_Msg);
      l_Sync.Synchronize();
    }

    protected void OpenViewfinder(bool p_Locked) {
      OpenViewfinder(p_Locked, EViewfinderControlConfiguration.Normal, null);
    }

    protected void CloseViewfinder() {
      CMessageCloseApplication l_Msg = new CMessageCloseApplication(this, "VIEWFINDER", true);
      SyncObject l_Sync = CDispatcher.Instance.SendMessageAsync(l_Msg);
      l_Sync.Synchronize();
    }

    protected void ShowWaitingForMeasurement(string p_ImageOn, string p_ImageOff) {
      // Get images.
      Image l_ImageOn;
      if (_ImagesOn.TryGetValue(p_ImageOn, out l_ImageOn) == false) {
        l_ImageOn = CImageLoader.Load(_StateIconPath, p_ImageOn);
        _ImagesOn.Add(p_ImageOn, l_ImageOn);
      }
      Image l_ImageOff;
      if (_ImagesOff.TryGetValue(p_ImageOff, out l_ImageOff) == false) {
        l_ImageOff = CImageLoader.Load(_StateIconPath, p_ImageOff);
        _ImagesOff.Add(p_ImageOff, l_ImageOff);
      }

      // Show messge.
      CMessageSetDistMeasurementState l_Msg = new CMessageSetDistMeasurementState(this, l_ImageOn, l_ImageOff);

      SyncObject l_Sync = CDispatcher.Instance.SendMessageAsync(l_Msg);
      l_Sync.Synchronize();
    }

    protected void ShowAssistant(uint p_Id) {
      CPopupHelper.ShowAssistantIfEnabledSync(this, p_Id);
    }

    protected void ShowProgress() {
      _Progress = new CObservedProgress(EProgressType.Busy);

      CPopupProgress l_Msg = new CPopupProgress(this, string.Empty, string.Empty, _Progress);
      _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(l_Msg);
    }

    protected void ClearProgress() {
      if (_ProgressSyncObj != null && _ProgressSyncObj.IsSignalled == false) {
        _Progress.NotifyCompleted();
        _Progress = null;
        _ProgressSyncObj.Synchronize();
        _ProgressSyncObj = null;
      }
    }

    protected void ClearWaitingForMeasurement() {
      CMessageResetDistMeasurementState l_Msg = new CMessageResetDistMeasurementState(this);
      SyncObject l_Sync = CDispatcher.Instance.SendMessageAsync(l_Msg);
      l_Sync.Synchronize();
    }

    protected void NotifyStateChanged() {
      _Parent.UpdateToolState();
    }

    protected void NotifyModelChanged(CCalibrationControllerBase p_Controller) {
      _Parent.NotifyModelChanged(p_Controller);
    }

    #endregion


    /// <summary>
    /// Reset the controller to it's initial state
    /// <para/>Clear list of recorded measurements, close windows and cancel procedures
    /// </summary>
    public virtual void Reset() {
      _ViewfinderControlConfiguration = EViewfinderControlConfiguration.Normal;

      // No measurement in progress
      CMessageResetDistMeasurementState l_Msg = new CMessageResetDistMeasurementState(this);
      CDispatcher.Instance.SendMessageAsync(l_Msg).Synchronize();

      NotifyStateChanged();
      NotifyModelChanged(this);
    }

    /// <summary>
    /// Handle a lost connection to the sensor
    /// </summary>
    public void HandleConnectionLost() {
      Abort();
    }

    /// <summary>
    /// Finds a point from an already measured points list
    /// </summary>
    /// <param name="p_Point">The 2d representation of the point to a find</param>
    /// <param name="p_SnapRadius">The snap radius that should be used for the point finding process</param>
    /// <returns>CSensorPoint when the point exists, null when no point was found</returns>
    public CSensorPoint FindPoint(CPoint2D p_Point, double p_SnapRadius) {
      CSensorPoint l_FoundPoint = null;

      for (int l_Index = 0; l_Index < _TargetedPoints.Count && l_FoundPoint == null; l_Index++) {
        CSensorPointLine l_Line = _TargetedPoints[l_Index];
        if (l_Line.StartPt2D.IsInCircle(p_Point, p_SnapRadius)) {
          l_FoundPoint = l_Line.StartPt;
        }
        if (l_Line.EndPt2D.IsInCircle(p_Point, p_SnapRadius)) {
          l_FoundPoint = l_Line.EndPt;
        }
      }

      for (int l_Index = 0; l_Index < _TargetedPoints.Count && l_FoundPoint == null; l_Index++) {
        CSensorPointLine l_Line = _TargetedPoints[l_Index];

        if (l_Line.IsInSnapPolygon(p_Point, p_SnapRadius)) {
          l_FoundPoint = l_Line.EndPt;
        }
      }
      return l_FoundPoint;
    }
  }
}
