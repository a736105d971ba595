using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor;


namespace CyleNor.Sensor.HardwareInterface
{
  public interface ISensor
  {
    //$$<Attributes> ********************************************************************

    #region Attributes

    /// <summary>
    /// Data object of the sensor.
    /// </summary>
    ISensorData SensorData { get; }

    /// <summary>
    /// Live image of the sensor.
    /// </summary>
    ILiveImage LiveImage { get; }

    #endregion Attributes

    //$$</Attributes> *******************************************************************


    //$$<Methods> ***********************************************************************

    #region Methods

    /// <summary>
    /// get the measured pixel position of the crosshair and perform abe center algorithm.
    /// </summary>
    /// <param name="p_Mode"> defines output shape,table and image type</param>
    /// <returns>Tilt center/Tilt Height index of the gauged tilt sensor,contaminated</returns>
    SyncObject<IResponse> AnalyseCameraImage(Int32 p_Mode);

    /// <summary>
    /// Calc new zero collimation value.
    /// </summary>
    /// <param name="p_RawHz">Horizontal angle 1. face [gon]</param>
    /// <param name="p_RawV">Vertical angle 1. face [gon]</param>
    /// <param name="p_RawHz2">Horizontal angle 2. face [gon]</param>
    /// <param name="p_CollTk">Collimation temperature correction model</param>
    SyncObject CalcCollimation(Double p_RawHz, Double p_RawV, Double p_RawHz2, Double p_CollTk);

    /// <summary>
    /// Calc new height index value.
    /// </summary>
    /// <param name="p_RawV">Vertical angle 1. face [gon]</param>
    /// <param name="p_RawV2">Vertical angle 2. face [gon]</param>
    /// <param name="p_VIndTk">Height Index temperature correction model</param>
    SyncObject<IResponse> CalcHeightIndex(Double p_RawV, Double p_RawV2, Double p_VIndTk);

    /// <summary>
    /// Calc new tilt axis and tilt collimation value.
    /// </summary>
    /// <param name="p_RawHz">Horizontal angle 1. face [gon]</param>
    /// <param name="p_V">Vertical angle 1. face [gon]</param>
    /// <param name="p_RawHz2">Horizontal angle 2. face [gon]</param>
    /// <param name="p_V2">Vertical angle 2. face [gon]</param>
    /// <param name="p_Coll20">Collimation at 20 gon [rad]</param>
    /// <param name="p_CollTk">Collimation temperature correction model</param>
    SyncObject<IResponse> CalcTiltAxis(Double p_RawHz, Double p_V, Double p_RawHz2, Double p_V2, Double p_Coll20, Double p_CollTk);

    /// <summary>
    /// Telescope position change.
    /// </summary>
    SyncObject<IResponse> ChangeFace();

    /// <summary>
    /// Connect to Sensor.
    /// </summary>
    /// <param name="p_NetworkAccess">Connection mode</param>
    SyncObject Connect(ENetworkAccess p_NetworkAccess);

    /// <summary>
    /// Disconnect from Sensor.
    /// </summary>
    SyncObject Disconnect();

    /// <summary>
    /// Get battery state.
    /// </summary>
    SyncObject<IResponse> GetBatteryState();

    /// <summary>
    /// Get telescope position.
    /// </summary>
    SyncObject<IResponse> GetFace();

    /// <summary>
    /// Get axis motor status.
    /// </summary>
    /// <param name="p_Axis">Motor axis to query.</param>
    SyncObject<IResponse> GetMotorStatus(EPositionAxis p_Axis);

    /// <summary>
    /// Get sensor temperatures.
    /// </summary>
    SyncObject<IResponse> GetTemperatures();

    /// <summary>
    /// Get a sensor value.
    /// </summary>
    /// <param name="p_Id">Data identifier of the queried value.</param>
    SyncObject<IResponse> GetValue(EDataIdentifier p_Id);

    /// <summary>
    /// Measure a live image and determine the sensor direction.
    /// </summary>
    SyncObject<IResponse> ImageCenter();

    /// <summary>
    /// Measure a live image and determine the sensor direction.
    /// </summary>
    /// <param name="p_Resolution">Image resolution</param>
    SyncObject<IResponse> ImageLevel(EImageResolution p_Resolution);

    /// <summary>
    /// Capture an image in the specified format.
    /// </summary>
    /// <param name="p_Resolution">Image resolution</param>
    SyncObject<IResponse> ImageSnap(EImageResolution p_Resolution);

    /// <summary>
    /// Measure angle.
    /// </summary>
    SyncObject<IResponse> MeasureAngle();

    /// <summary>
    /// Measure angle (hardware-corrected values).
    /// </summary>
    SyncObject<IResponse> MeasureRawAngle();

    /// <summary>
    /// Measure inclination.
    /// </summary>
    SyncObject<IResponse> MeasureIncline();

    /// <summary>
    /// Measure inclination (raw/uncorrected values).
    /// </summary>
    /// <param name="p_Mode">A code defining the incline formular.</param>
    SyncObject<IResponse> MeasureRawIncline(EMeasureRawInclineMode p_Mode);

    /// <summary>
    /// Measure angle and distance.
    /// </summary>
    SyncObject<IResponse> MeasurePolar();

    /// <summary>
    /// Measure angle and distance (raw).
    /// </summary>
    SyncObject<IResponse> MeasureRawDistance();

    /// <summary>
    /// Test connection by echoing.
    /// </summary>
    SyncObject Ping();

    /// <param name="p_Pin">(optional) 3-digit PIN (0 to 999), required for Set</param>
    SyncObject<IResponse> Pin(EPinAction p_Action, Int32 p_Pin);

    /// <param name="p_Puk">(optional) 8-digit PUK (00000001 to 99999999), required for Set</param>
    SyncObject<IResponse> Puk(EPukAction p_Action, Int32 p_Puk);

    /// <summary>
    /// Move axis to absolute position.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_Angle">Axis angle.</param>
    SyncObject<IResponse> PositionAbsolute(EPositionAxis p_Axis, Double p_Angle);
    
    /// <summary>
    /// Move axis to absolute non-incline corrected position.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_NiAngle">Non-incline corrected axis angle.</param>
    SyncObject<IResponse> PositionAbsoluteNi(EPositionAxis p_Axis, Double p_NiAngle);

    /// <summary>
    /// Move both axes to absolute position.
    /// </summary>
    /// <param name="p_Hz">Horizontal angle.</param>
    /// <param name="p_V">Vertical angle.</param>
    SyncObject<IResponse> PositionAbsolute(Double p_Hz, Double p_V);

    /// <summary>
    /// Move both axes to absolute non-incline corrected position.
    /// </summary>
    /// <param name="p_NiHz">Non-incline corrected horizontal angle.</param>
    /// <param name="p_NiV">Non-incline corrected vertical angle.</param>
    SyncObject<IResponse> PositionAbsoluteNi(Double p_NiHz, Double p_NiV);

    /// <summary>
    /// Accelerate to specified Velocity and Direction.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_Velocity">Velocity in percent.</param>
    /// <param name="p_Direction">Positive or negative direction.</param>
    SyncObject<IResponse> PositionAccelerate(EPositionAxis p_Axis, Int32 p_Velocity, EPositionDirection p_Direction);

    /// <summary>
    /// Resume movement of both axes from their current position.
    /// </summary>
    SyncObject<IResponse> PositionGo(EPositionAxis p_Axis);

    /// <summary>
    /// Move axis relative from the current position.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_Angle">Axis angle.</param>
    SyncObject<IResponse> PositionRelative(EPositionAxis p_Axis, Double p_Angle);

    /// <summary>
    /// Move axis relative from the current position to a non-incline corrected position.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_NiAngle">Non-incline corrected axis angle.</param>
    SyncObject<IResponse> PositionRelativeNi(EPositionAxis p_Axis, Double p_NiAngle);

    /// <summary>
    /// Move both axes relative from the current position.
    /// </summary>
    /// <param name="p_Hz">Horizontal angle.</param>
    /// <param name="p_V">Vertical angle.</param>
    SyncObject<IResponse> PositionRelative(Double p_Hz, Double p_V);

    /// <summary>
    /// Move both axes relative from the current position to a non-incline corrected position.
    /// </summary>
    /// <param name="p_NiHz">Non-incline corrected horizontal angle.</param>
    /// <param name="p_NiV">Non-incline corrected vertical angle.</param>
    SyncObject<IResponse> PositionRelativeNi(Double p_NiHz, Double p_NiV);

    /// <summary>
    /// Decelerate axis.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    SyncObject<IResponse> PositionStop(EPositionAxis p_Axis);

    /// <summary>
    /// Power off device.
    /// </summary>
    SyncObject PowerOff();

    /// <summary>
    /// Save value on flash chip for the given subsystem.
    /// </summary>
    /// <param name="p_Subsystem">Subsystem identifier.</param>
    SyncObject<IResponse> SaveValues(ESensorSubsystem p_Subsystem);

    /// <summary>
    /// Save also user value on flash chip.
    /// </summary>
    /// <param name="p_Subsystem">Subsystem identifier.</param>
    SyncObject<IResponse> SaveUserCalibration(ESensorSubsystem p_Subsystem);

    /// <summary>
    /// Reset user value on  flash chip.
    /// </summary>
    /// <param name="p_Subsystem">Subsystem identifier.</param>
    SyncObject<IResponse> ResetUserCalibration(ESensorSubsystem p_Subsystem);

    /// <summary>
    /// Report camera state, command not available anymore (can easily be implemented in ISensorData)
    /// </summary>
    SyncObject<IResponse> SetImageBrightness(EImageBrightness p_ImageBrightness);

    /// <summary>
    /// Set image mode.
    /// </summary>
    /// <param name="p_ImageMode">Live Image mode (enabled/disabled)</param>
    SyncObject<IResponse> SetImageMode(EImageMode p_ImageMode);

    /// <summary>
    /// Set image mode (period).
    /// </summary>
    /// <param name="p_ImageMode">Live Image mode (enabled/disabled)</param>
    /// <param name="p_ImagePeriodMs">usage period in ms</param>
    SyncObject<IResponse> SetImageMode(EImageMode p_ImageMode, Int32 p_ImagePeriodMs);

    /// <summary>
    /// Report camera state, command not available anymore (can easily be implemented in ISensorData)
    /// </summary>
    SyncObject<IResponse> SetImageZoom(EImageZoom p_ImageZoom);

    /// <summary>
    /// Set laser mode.
    /// </summary>
    /// <param name="p_LaserMode">The laser mode.</param>
    SyncObject<IResponse> SetLaserMode(ELaserMode p_LaserMode);

    /// <summary>
    /// Set level mode.
    /// </summary>
    /// <param name="p_LevelMode">The level mode.</param>
    SyncObject<IResponse> SetLevelMode(ELevelMode p_LevelMode);

    /// <summary>
    /// Configure axis moving direction using absolute hardware coordinates.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_Direction">Negative is counter-clockwise in the hardware-coordinate system.</param>
    SyncObject<IResponse> SetPositionDirection(EPositionAxis p_Axis, EPositionDirection p_Direction);

    /// <summary>
    /// Configure axis moving velocity.
    /// </summary>
    /// <param name="p_Axis">Axis, must not be Both.</param>
    /// <param name="p_Velocity">Velocity in percent.</param>
    SyncObject<IResponse> SetPositionVelocity(EPositionAxis p_Axis, Int32 p_Velocity);

    /// <summary>
    /// Set a sensor value.
    /// </summary>
    /// <param name="p_Id">Data identifier.</param>
    /// <param name="p_Value">Value to set.</param>
    SyncObject<IResponse> SetValue<T>(EDataIdentifier p_Id, T p_Value);

    /// <summary>
    /// Customer specific, sensor internal commands.
    /// </summary>
    /// <param name="p_Command">Data name followed by optional value tokens separated by ';'</param>
    SyncObject<IResponse> SrvExec(String p_Command);

    #endregion Methods
    
    //$$</Methods> **********************************************************************
  }

  public interface ISensorData
  {
    //$$<Events> ************************************************************************

    /// <summary>
    /// Event signalling the sensor status has changed
    /// </summary>
    event SensorDataChangedHandler SensorDataChanged;

    //$$</Events> ***********************************************************************


    //$$<Attributes> ********************************************************************

    #region Attributes

    /// <summary>
    /// Sensor connectivity state.
    /// </summary>
    ESensorState State { get; }

    /// <summary>
    /// True if security checks for moving the sensor are enabled.
    /// </summary>
    Boolean SecurityEnabled { get; }

    EImageZoom ImageZoom { get; }

    EImageBrightness ImageBrightness { get; }

    EImageMode ImageMode { get; }

    ELaserMode LaserMode { get; }

    ELevelMode LevelMode { get; }

    ETiltSensorMode LevelSensitivity { get; }

    /// <summary>
    /// State
    /// </summary>
    EInclinationPlaneState InclinationPlaneState { get; }

    /// <summary>
    /// Instrument face.
    /// </summary>
    EPositionFace Face { get; }

    /// <summary>
    /// Type of connection in use.
    /// </summary>
    ENetworkAccess NetworkAccess { get; }

    /// <summary>
    /// Sensor battery state.
    /// </summary>
    CSensorBatteryState BatteryState { get; }

    /// <summary>
    /// Sensor direction.
    /// </summary>
    CSensorDirection SensorDirection { get; }

    /// <summary>
    /// Serial number of the device.
    /// </summary>
    Int32 SerialNumber { get; }

    /// <summary>
    /// Equipment Number (returned as SNumber)
    /// </summary>
    Int32 EquipmentNumber { get; }

    /// <summary>
    /// Working hours. unit: h
    /// </summary>
    Double OperatingHours { get; }
    
    #endregion Attributes

    //$$</Attributes> *******************************************************************


    //$$<Methods> ***********************************************************************

    #region Methods

    /// <summary>
    /// Get data for a specified axis
    /// </summary>
    /// <param name="p_Axis">Axis to get data for</param>
    IAxisData AxisData(EPositionAxis p_Axis);

    /// <summary>
    /// Clears sensor data values that are no longer valid after a sensor reset.
    /// </summary>
    void Reset();

    /// <summary>
    /// Sets the internal error value.
    /// </summary>
    /// <param name="p_ErrorBits">Contains multiple error bits that shall be set</param>
    void SetErrors(UInt16 p_ErrorBits);

    /// <summary>
    /// Gets the internal error value.
    /// </summary>
    UInt16 GetErrors();

    /// <summary>
    /// Sets (adds) a warning of the warning bit field.
    /// </summary>
    void Set(ESystemError p_Error);

    /// <summary>
    /// Clears (removes) a warning of the warning bit field.
    /// </summary>
    void Clear(ESystemError p_Error);

    /// <summary>
    /// Determines if a warning of the warning bit field is set.
    /// </summary>
    Boolean IsSet(ESystemError p_Error);


    /// <summary>
    /// Sets the internal warning value.
    /// </summary>
    /// <param name="p_WarningBits">Contains multiple warning bits that shall be set</param>
    void SetWarnings(UInt16 p_WarningBits);

    /// <summary>
    /// Gets the internal warning value.
    /// </summary>
    UInt16 GetWarnings();

    /// <summary>
    /// Sets (adds) a warning of the warning bit field.
    /// </summary>
    void Set(ESystemWarning p_Warning);

    /// <summary>
    /// Clears (removes) a warning of the warning bit field.
    /// </summary>
    void Clear(ESystemWarning p_Warning);

    /// <summary>
    /// Determines if a warning of the warning bit field is set.
    /// </summary>
    Boolean IsSet(ESystemWarning p_Warning);

    #endregion Methods

    //$$</Methods> **********************************************************************
  }
}
