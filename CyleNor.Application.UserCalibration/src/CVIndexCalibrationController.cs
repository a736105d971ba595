#region

using System;
using System.Diagnostics;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
#endregion

namespace CyleNor.Application.UserCalibration {
  /// <summary>
  /// Controller class implementing the vertical index calibration process
  /// </summary>
  public class CVIndexCalibrationController : CCalibrationControllerBase, ISpecialController {

    public const string NAME = "VINDEXCALIBRATION";
    
    private EVIndexCalibrationControllerState _State;
    private CSensorInterface _Sensor;
    private double _VRawp1;
    private double _VRawp2;
    private double _VInd;
    private double _VIndFactorySetting;
    private bool _ChangeFacePerformed;
    private Image _StatusWaitingForHATOn;
    private Image _StatusWaitingForHATOff;

    /// <summary>
    /// Constructor for CVIndexCalibrationController
    /// </summary>
    /// <param name="p_Parent">Parent calibration controller</param>
    /// <param name="p_Logger">Logging instance (inherited)</param>
    /// <param name="p_WorkItemQueue">WorkItemQueue to use</param>
    /// <remarks>Only called from CUserCalibrationController.InitToolstate()</remarks>
    public CVIndexCalibrationController(CUserCalibrationController p_Parent, log4net.ILog p_Logger, IWorkItemQueue p_WorkItemQueue)
      : base(p_Parent, p_Logger, p_WorkItemQueue) {
      _StatusWaitingForHATOn = CImageLoader.Load(_StateIconPath, "vindex_on.png");
      _StatusWaitingForHATOff = CImageLoader.Load(_StateIconPath, "vindex_off.png");

      _State = EVIndexCalibrationControllerState.Ready;

      NotifyStateChanged();
    }


    #region ISpecialController Members

    public string Name {
      get { return NAME; }
    }

    /// <summary>
    /// Test for the controller state
    /// </summary>
    /// <returns>true if in ready mode</returns>
    public bool IsReady {
      get { return _State == EVIndexCalibrationControllerState.Ready; }
    }

    /// <summary>
    /// Test for the controller state
    /// </summary>
    /// <returns>true if not in ready mode</returns>
    public bool IsStarted {
      get { return IsReady == false; }
    }

    /// <summary>
    /// Test for the controller state
    /// </summary>
    /// <returns>true if a state change is to occur</returns>
    public bool IsWaitingForMeasurement {
      get { return (_State == EVIndexCalibrationControllerState.WaitingForFace1) || (_State == EVIndexCalibrationControllerState.WaitingForFace2); }
    }

    /// <summary>
    /// Test for the controller state
    /// </summary>
    /// <returns>Always false, as this controller do not need a delayed command</returns>
    public bool IsWaitingForDelayedCommand {
      get {
        return false;
      }
    }

    /// <summary>
    /// Test if this controller can be aborted (forcefully halted)
    /// </summary>
    public bool IsAbortable {
      get { return true; }
    }

    public bool IsMeasurementEditingAllowed {
      get { return IsReady; }
    }

    /// <summary>
    /// Start the measurement for the vertical index calibration
    /// </summary>
    public void Start() {
      // Confirmation.
      CPopupConfirm l_MsgConfirm = new CPopupConfirm(this, CPopupId.Confirm_AdviceTiltCalibProcede);
      SyncObject<CMessageResult> l_SyncConfirm = CDispatcher.Instance.SendMessageAsync(l_MsgConfirm);
      l_SyncConfirm.Synchronize();

      CMessageResultConfirm l_Sel = (CMessageResultConfirm) l_SyncConfirm.Result;
      if (l_Sel.Result == EResultConfirm.eOk) {

        // Open viewfinder.
        OpenViewfinder(false, EViewfinderControlConfiguration.CalibrationVindex, null);

        _Parent.ViewfinderControlConfiguration = EViewfinderControlConfiguration.Normal;
        
        // Init measurment.
        CMessageSetDistMeasurementState l_MsgState = new CMessageSetDistMeasurementState(this, _StatusWaitingForHATOn, _StatusWaitingForHATOff);

        CDispatcher.Instance.SendMessageAsync(l_MsgState).Synchronize();

        // Advice Measurement.
        CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_CalibrateSensorHATFace1);

        _State = EVIndexCalibrationControllerState.WaitingForFace1;
      } else {
        _State = EVIndexCalibrationControllerState.Ready;
      }
      NotifyStateChanged();
      NotifyModelChanged(this);
    }

    /// <summary>
    /// Terminates the process by force. Forgets all targeted points and tells the sensor that we're done
    /// </summary>
    public override void Abort() {
      _State = EVIndexCalibrationControllerState.Ready;
      Reset();
    }

    /// <summary>
    /// Process a completed measurement
    /// </summary>
    /// <param name="p_MeasurementFile">a complete measured measurementfile</param>
    /// <param name="p_Response">the measurementfile has been measured by this response</param>
    /// <returns>false if the process is not done</returns>
    public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor) {
      _Sensor = p_Sensor;

      bool l_ReturnBool = false;

      switch (_State) {
        case EVIndexCalibrationControllerState.WaitingForFace1:
          ProcessFace1(p_Sensor);
          l_ReturnBool = false;
          break;
        case EVIndexCalibrationControllerState.WaitingForFace2:
          ProcessFace2(p_Sensor);
          l_ReturnBool = true;
          break;
        default:
          l_ReturnBool = false;
          break;
      }

      NotifyStateChanged();
      NotifyModelChanged(this);

      return l_ReturnBool;
    }

    public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor) {
      return false;
    }

    public bool ProcessDelayedCommand(object p_Parameter) {
      return false;
    }


    /// <summary>
    /// Reset the controller to it's initial state with corresponding sensor actions.
    /// </summary>
    public override void Reset() {
      if (_ChangeFacePerformed) {
        if (_Sensor != null && _Sensor.SensorData.State != ESensorState.Disconnected) {
          CCommonSensorCommands.ChangeFace(_Logger, _Sensor, true);    
        }
        _ChangeFacePerformed = false;
      }
      
      NotifyStateChanged();
      NotifyModelChanged(this);
      base.Reset();
    }

    #endregion


    /// <summary>
    /// Helper method to show a list and get the selected answer
    /// </summary>
    /// <param name="p_Id">The list popup id</param>
    private string ShowList(uint p_Id, double p_Diff) {
      CCalibrationVindexConfirmOptionsPopup l_MsgList = new CCalibrationVindexConfirmOptionsPopup(this, string.Empty, p_Diff);

      SyncObject<CMessageResult> l_SyncList = CDispatcher.Instance.SendMessageAsync(l_MsgList);
      l_SyncList.Synchronize();

      CMessageResultList l_Sel = (CMessageResultList) l_SyncList.Result;

      return l_Sel.Result.Text;
    }

    /// <summary>
    /// Handle a measurement at the first face
    /// </summary>
    /// <param name="p_Sensor">current sensor instance</param>
    private void ProcessFace1(CSensorInterface p_Sensor) {
      try {
        // Set measurement.
        SyncObject l_SyncObj = p_Sensor.MeasureRawAngle();
        l_SyncObj.Synchronize();

        CResponse l_Response = l_SyncObj.GetResult() as CResponse;
        CSensorRawDirection l_Meas = (CSensorRawDirection) l_Response.Result;

        _VRawp1 = l_Meas.RawV;

        // Reset icon.
        CMessageSetDistMeasurementState l_Msg = new CMessageSetDistMeasurementState(this, _StatusWaitingForHATOn, _StatusWaitingForHATOff);
        CDispatcher.Instance.SendMessageAsync(l_Msg).Synchronize();

        l_SyncObj = p_Sensor.ChangeFace();
        l_SyncObj.Synchronize();
        _ChangeFacePerformed = true;

        // Open viewfinder.
        OpenViewfinder(false, EViewfinderControlConfiguration.CalibrationVindex, null);

        _Parent.ViewfinderControlConfiguration = EViewfinderControlConfiguration.Normal;

        // Advice Measurement.
        CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_CalibrateSensorHATFace2);

        _State = EVIndexCalibrationControllerState.WaitingForFace2;
      } catch (Exception l_Ex) {
        _Logger.Error("Exception in V Index Calibration Face 1", l_Ex);
      }
    }

    /// <summary>
    /// Handle a measurement to the second face
    /// </summary>
    /// <param name="p_Sensor">current sensor instance</param>
    private void ProcessFace2(CSensorInterface p_Sensor) {
      try {
        // Set measurement.
        SyncObject l_SyncObj = p_Sensor.MeasureRawAngle();
        l_SyncObj.Synchronize();

        CResponse l_Response = l_SyncObj.GetResult() as CResponse;
        CSensorRawDirection l_Meas = (CSensorRawDirection) l_Response.Result;

        _VRawp2 = l_Meas.RawV;

        // Close viewfinder.
        CloseViewfinder();

        // Show results.
        CheckAndConfirmCalibration(p_Sensor, _VRawp1, _VRawp2);

        // Reset icon.
        CMessageResetDistMeasurementState l_Msg = new CMessageResetDistMeasurementState(this);
        CDispatcher.Instance.SendMessageAsync(l_Msg).Synchronize();

        if (_ChangeFacePerformed) {
          CCommonSensorCommands.ChangeFace(_Logger, p_Sensor, true);
          _ChangeFacePerformed = false;
        }

        _State = EVIndexCalibrationControllerState.Ready;
      } catch (Exception l_Ex) {
        _Logger.Error("Exception in V Index Calibration Face 2", l_Ex);
        Abort();
      }
    }

    /// <summary>
    /// Compare new calibration to factory setting and opt. reject or apply
    /// </summary>
    /// <param name="p_Sensor">Sensor Interface instance</param>
    /// <param name="p_RawAngle1">the "raw" v angle face 1</param>
    /// <param name="p_RawAngle2">the "raw" v angle face 2</param>
    private void CheckAndConfirmCalibration(CSensorInterface p_Sensor, double p_RawAngle1, double p_RawAngle2) {
      SyncObject<IResponse> l_SyncObj;
      IResponse l_Response;

      double l_VIndOld;

      try {
        l_SyncObj = _Sensor.GetValue(EDataIdentifier.VInd);
        l_SyncObj.Synchronize();
        l_Response = l_SyncObj.Result;
        _VIndFactorySetting = (double)l_Response.Result;

        l_SyncObj = _Sensor.GetValue(EDataIdentifier.VIndTk);
        l_SyncObj.Synchronize();
        l_Response = l_SyncObj.Result;
        l_VIndOld = (double)l_Response.Result;

        l_SyncObj = _Sensor.CalcHeightIndex(p_RawAngle1, p_RawAngle2, l_VIndOld);
        l_SyncObj.Synchronize();
        l_Response = l_SyncObj.Result;
        _VInd = (double)l_Response.Result;

      } catch (Exception l_Ex) {
        _Logger.Error("Exception Check V index", l_Ex);
        Abort();
        return;
      }
      double l_DiffClean = CAngle.NormalRelative(_VInd - _VIndFactorySetting);
      double l_Tolerance = CUnitConverter.GonToRad(CConfiguration.Instance.SystemSettings.VindDiffToFactorySettingTolerance);

      if (Math.Abs(l_DiffClean) > l_Tolerance) {
        CDispatcher.Instance.SendErrorMessage(CPopupId.Error_ToleranceExceeded).Synchronize();
        _State = EVIndexCalibrationControllerState.Ready;
        return;
      }

      string l_Sel = ShowList(CPopupId.List_CalibrationVindexOptions, l_DiffClean);

      if (l_Sel == "popups.4240.list_calibration_new") {
        if (CPopupHelper.AskUserConfirm(this) == EResultConfirm.eOk) {
          try {            
            SyncObject<IResponse> l_SetSyncObj;
            l_SetSyncObj = _Sensor.SetValue(EDataIdentifier.UsrVInd, l_DiffClean);
            l_SetSyncObj.Synchronize();
            l_SetSyncObj = _Sensor.SaveUserCalibration(ESensorSubsystem.Vax);
            IResponse l_SetResponse = l_SetSyncObj.Synchronize();
            if (l_SetResponse.IsError) {
              CCommonSensorCommands.HandleSensorError("Set user calibration", l_SetResponse, _Logger);
            } else {
              CPopupHelper.ShowFlashSync(this, CPopupId.Flash_Success);
            }
          } catch (Exception l_Ex) {
            _Logger.Error("Exception setting user calibration", l_Ex);
          }
        } else {
          Reset();
          return;
        }
      } else {
        if (l_Sel == "popups.4240.list_calibration_reset") {
          if (CPopupHelper.AskUserConfirm(this) == EResultConfirm.eOk) {
            _Parent.ResetUserCalibration(ESensorSubsystem.Vax);
            return;
          }
          Reset();
          return;
        }
        if (l_Sel == "popups.4240.list_calibration_cancel") {
          Reset();
          return;
        }
      }
    }

  }
}
