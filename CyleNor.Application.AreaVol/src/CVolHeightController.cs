/*
 * Runs a two-point height measurement for the volume calculation of its parent controller. Start
 * sets the state to wait for point 1, optionally shows an assistant, updates the measurement-state
 * images and opens the viewfinder. Each distance or hidden-point result is routed by state to
 * ProcessHeightPoint1 or ProcessHeightPoint2. The second point yields a height, either GetVertDist
 * between the points in horizontal mode or the difference of their distances to the active
 * measurement's slope plane, which is handed to the parent before the state resets and the
 * viewfinder closes. Every state change is broadcast through NotifyStateChanged.
 */
namespace CyleNor.Application.AreaVol
{
  using System;
  using System.Drawing;
  using CyleNor.Application.Common;
  using CyleNor.Core.GeoMath;
  using CyleNor.Core.Imaging;
  using CyleNor.Core.Messaging;
  using CyleNor.GeoModel.Common;
  using CyleNor.Sensor.HardwareInterface;
  using CyleNor.Sensor.SystemInterface;
  using CyleNor.Core.Configuration;

  internal class CVolHeightController : ISpecialController
  {
    private const string _StateImagePath = @"./images/app/areavol/state";

    /// <summary>
    /// Receives the computed height and, in slope mode, supplies the active measurement and the
    /// current sensor location.
    /// </summary>
    private readonly CAreaVolController _Parent;

    private bool _IsHorizontalMode;
    /// <summary>
    /// None means idle; IsReady and every status property below derive from this single value.
    /// </summary>
    private EHeightMeasurementState _State = EHeightMeasurementState.None;

    /// <summary>
    /// Held between the two measurements and read only when the second point arrives.
    /// </summary>
    private CSensorPoint _HeightPoint1;

    private readonly Image _StateHorHeightImageOn;
    private readonly Image _StateHorHeightImageOff;
    private readonly Image _StateSlopeHeightImageOn;
    private readonly Image _StateSlopeHeightImageOff;

    internal CVolHeightController(CAreaVolController p_Parent)
    {
      _Parent = p_Parent;

      _StateHorHeightImageOn = CImageLoader.Load(_StateImagePath, "meas_height_on.png");
      _StateHorHeightImageOff = CImageLoader.Load(_StateImagePath, "meas_height_off.png");
      _StateSlopeHeightImageOn = CImageLoader.Load(_StateImagePath, "meas_slope_height_on.png");
      _StateSlopeHeightImageOff = CImageLoader.Load(_StateImagePath, "meas_slope_height_off.png");
    }

    public string Name { get { return "VolumeHeight"; } }

    public bool IsReady { get { return _State == EHeightMeasurementState.None; } }
    public bool IsStarted { get { return !IsReady; } }
    public bool IsWaitingForMeasurement { get { return IsStarted; } }
    public bool IsWaitingForDelayedCommand { get { return false; } }
    public bool IsAbortable { get { return IsStarted; } }
    public bool IsMeasurementEditingAllowed { get { return !IsStarted; } }

    /// <summary>
    /// Selects both the height formula and the state images; NotifyStateChanged reads it, so a
    /// change after Start only affects later image updates.
    /// </summary>
    public bool IsHorizontalMode
    {
      get
      {
        return _IsHorizontalMode;
      }
      set
      {
        _IsHorizontalMode = value;
      }
    }

    public void Start()
    {
      _State = EHeightMeasurementState.MeasurePoint1;

      // The assistant is shown only when the user setting is On; Synchronize waits for the popup
      // message to complete.
      if (CConfiguration.Instance.UserSettings.Assistant ==
            EAssistant.On)
      {
        var showAssistant = new CPopupAssistant(this, CPopupId.Assistant_VolumeHeight);
        CDispatcher.Instance.SendMessageAsync(showAssistant).Synchronize();
      }

      // The state is set before notifying so the set-state branch runs and the images for point 1
      // appear.
      NotifyStateChanged();

      var openVF = new CMessageOpenViewfinder(this, true);
      CDispatcher.Instance.SendMessageAsync(openVF).Synchronize();
    }

    public void Abort()
    {
      _State = EHeightMeasurementState.None;
      NotifyStateChanged();
    }

    public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
    {
      var sensorPoint = (CSensorPoint)p_Response.Result;
      // Any state other than MeasurePoint1 routes the result to the second point.
      if (_State == EHeightMeasurementState.MeasurePoint1)
      {
        ProcessHeightPoint1(sensorPoint);
      }
      else
      {
        ProcessHeightPoint2(sensorPoint);
      }
      return true;
    }

    public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
    {
      // A hidden point is converted to a sensor point and then follows the same routing as a
      // direct measurement.
      var sensorPoint = p_HiddenPointBuilder.ToSensorPoint();
      if (_State == EHeightMeasurementState.MeasurePoint1)
      {
        ProcessHeightPoint1(sensorPoint);
      }
      else
      {
        ProcessHeightPoint2(sensorPoint);
      }
      return true;
    }

    public bool ProcessDelayedCommand(object p_Parameter)
    {
      return false;
    }

    public void HandleConnectionLost()
    {
    }

    private void ProcessHeightPoint1(CSensorPoint p_SensorPoint)
    {
      _HeightPoint1 = p_SensorPoint;
      _State = EHeightMeasurementState.MeasurePoint2;

      NotifyStateChanged();
    }

    private void ProcessHeightPoint2(CSensorPoint p_SensorPoint)
    {
      // Stays 0 in slope mode when the active measurement is not a CAreaVol, and that zero is
      // still passed to the parent.
      var volHeight = 0.0;

      if (_IsHorizontalMode)
      {
        volHeight = _HeightPoint1.GetVertDist(p_SensorPoint);
      }
      else
      {
        var areaVol = _Parent.ActiveMeasurement as CAreaVol;
        if (areaVol != null)
        {
          var plane = areaVol.GetSlopePlane();
          var point1 = new CModelPoint(_HeightPoint1, _Parent.MeasurementFile.CurrentSensorLocation);
          var point2 = new CModelPoint(p_SensorPoint, _Parent.MeasurementFile.CurrentSensorLocation);
          var distance1 = plane.GetDistance(point1);
          var distance2 = plane.GetDistance(point2);
          // Height is the gap between the two plane distances; for example distances 2.5 and 1.0
          // give 1.5.
          volHeight = (Math.Abs(distance1 - distance2));
        }
      }

      // Math.Abs also makes the horizontal result non-negative; the mode flag tells the parent
      // which height this is.
      _Parent.SetVolumeHeight(Math.Abs(volHeight), _IsHorizontalMode);
      // Resetting before notifying makes NotifyStateChanged clear the measurement state display.
      _State = EHeightMeasurementState.None;
      NotifyStateChanged();

      CPopupHelper.ShowFlashSync(this, CPopupId.Flash_AreaVolSuccess);

      var closeVF = new CMessageCloseApplication(this, "VIEWFINDER", true);
      CDispatcher.Instance.SendMessageAsync(closeVF).Synchronize();
    }

    private void NotifyStateChanged()
    {
      // None sends a reset; otherwise the on and off images for the current mode are sent, each
      // send awaited via Synchronize.
      if (_State == EHeightMeasurementState.None)
      {
        var msg = new CMessageResetDistMeasurementState(this);
        CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
      }
      else
      {
        var stateImageOn = _IsHorizontalMode ? _StateHorHeightImageOn : _StateSlopeHeightImageOn;
        var stateImageOff = _IsHorizontalMode ? _StateHorHeightImageOff : _StateSlopeHeightImageOff;
        var msg = new CMessageSetDistMeasurementState(this, stateImageOn, stateImageOff);
        CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
      }
    }
  }

}
