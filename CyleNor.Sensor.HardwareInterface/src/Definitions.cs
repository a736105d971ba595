/*
 * Shared constants, value holders and enums for the sensor hardware interface. The static helpers
 * in Definitions first normalise an angle with CAngle.NormalAbsolute. GetFace then maps it to an
 * instrument face, IsValidAngle returns 0 or an ESensorError code, and GetTimeoutFactor scales
 * socket waits by image resolution. CSensorTemperatures and CSensorBatteryState use NaN and
 * Int32.MinValue to mean "no value". CRemoteControlKey loads its key codes lazily from
 * CConfiguration on first use and matches received codes against them. Every Byte-backed enum
 * stores ASCII letter codes, and the two delegates define handlers for state changes and received
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;


namespace CyleNor.Sensor.HardwareInterface
{
#region definitions

  #region octets and sizes definitions

  // image resolutions
  public class Resolution5Mpix
  {
    /// <summary>
    /// Total is 2752 × 2004 = 5,515,008 pixels; these are compile-time constants copied into
    /// calling assemblies, so changing them requires recompiling those callers.
    /// </summary>
    public const Int32 Width = 2752;
    public const Int32 Height = 2004;
  }

  /// <summary>
  /// Twice the VGA size on each side: 1280 × 960 = 1,228,800 pixels.
  /// </summary>
  public class ResolutionDVGA
  {
    public const Int32 Width = 1280;
    public const Int32 Height = 960;
  }

  public class ResolutionVGA
  {
    public const Int32 Width = 640;
    public const Int32 Height = 480;
  }

  /// <summary>
  /// Half of VGA on each side, so a quarter of its pixel count: 320 × 240 = 76,800.
  /// </summary>
  public class ResolutionQVGA
  {
    public const Int32 Width = 320;
    public const Int32 Height = 240;
  }
  #endregion

  #region determination of face and valid angles

  // Normalisieren auf 0 <= Phi < 360 deg       
  public class Definitions
  {
    public const Int32 UDP_HEADER_SIZE = 64;

    /// <summary>
    /// Inclusive bounds of the velocity percentage, matching the 0..100% range documented for
    /// IAxisData.Velocity; nothing in this file clamps values to it.
    /// </summary>
    public const Int32 MIN_VELOCITY = 0;
    public const Int32 MAX_VELOCITY = 100;

    /// <summary>
    /// 20000 ms is 20 s of motion and the stopping limit below, 2000 ms, is 2 s.
    /// </summary>
    public const Int32 MAX_TIME_MOVING = 20000;    // Zeit in ms, maximale bewegungszeit
    public const Int32 MAX_TIME_STOPPING = 2000;   // Zeit in ms, maximaler Stopvorgang

    /// <summary>
    /// Normalises first, then the half-open ranges split the circle: 1.0 rad gives One, exactly
    /// Math.PI gives Two, 4.0 rad gives Two. A value outside both ranges, such as NaN where every
    /// comparison is false, falls through to One.
    /// </summary>
    public static EPositionFace GetFace(Double p_Phi)
    {
      p_Phi = CAngle.NormalAbsolute(p_Phi);

      if (p_Phi >= 0.0 && p_Phi < Math.PI)
        return EPositionFace.One;
      else if (p_Phi >= Math.PI && p_Phi < 2.0 * Math.PI)
        return EPositionFace.Two;

      return EPositionFace.One;
    }

    // prueft ob Winkel gueltig ist, rueckgabe gibt error code des sensors zurueck wenn nicht gueltig ist
    public static Int32 IsValidAngle(EPositionAxis axis, Double angle)
    {
      // Returns 0 when the angle is acceptable, otherwise an ESensorError code; an axis other than
      // Horizontal or Vertical, such as Both, leaves ret at 0.
      Int32 ret = 0;
      angle = CAngle.NormalAbsolute(angle);

      switch (axis)
      {
        case EPositionAxis.Horizontal:
          // Horizontal accepts the closed range from 0 to CMathConstants.Pi2 after normalisation;
          // anything outside yields HzOutOfRange (0x869).
          ret = ((angle >= 0.0) && (angle <= CMathConstants.Pi2)) ? (ret = 0) : (ret = (Int32)ESensorError.HzOutOfRange);
          break;

        case EPositionAxis.Vertical:
          // Vertical rejects only the open band between 2.356194490192345 and 3.9269908169872414
          // rad, so the endpoints themselves pass. Example: 3.0 returns VOutOfRange (0xC51 =
          // 3153), while 1.0 and 2.356194490192345 return 0.
          ret = ((angle > 2.356194490192345) && (angle < 3.9269908169872414)) ? (ret = (Int32)ESensorError.VOutOfRange) : (ret = 0);
          break;
      }

      return ret;
    }

    #endregion

    #region functions

    // liefert faktor wieviele socket timeouts hintereinander warten muss für verschiedene vorgänge
    public static int GetTimeoutFactor(EImageResolution p_Resolution)
    {
      // The factor is the count of consecutive socket timeouts to tolerate; Low and any unlisted
      // value keep the default of 1. Example: Mega tolerates 50 timeouts, fifty times as many as
      // Low.
      int factor = 1;
      switch (p_Resolution)
      {
        case EImageResolution.Mega:
          factor = 50;
          break;

        case EImageResolution.High:
          factor = 12;
          break;

        case EImageResolution.Normal:
        // Normal and ViewFinder share one case body, so both get 3.
        case EImageResolution.ViewFinder:
          factor = 3;
          break;
      }
      return factor;
    }
    #endregion
  }

  /// <summary>
  /// Plain Int32 constants rather than enum members, so they compare directly with Int32 codes such
  /// as the result of IsValidAngle or IResponse.ErrorCode.
  /// </summary>
  public class ESensorError
  {
    #region Error Numbers

    public const Int32 EdmWorkingRange = 214;           // 0xD6
    /// <summary>
    /// In decimal these are 700, 701, 771 and 773, which helps when codes appear as plain numbers.
    /// </summary>
    public const Int32 LevelSensorInitializing = 0x2BC; // Level sensor: calibration, initialization not performed yet
    public const Int32 LevOutOfWorkingRange = 0x2BD;    // Level sensor out of working range
    public const Int32 LevCalibrationChanged = 0x303;   // Level sensor calibration changed
    public const Int32 LevCalibrationCancelled = 0x305; // Level sensor calibration was cancelled
    /// <summary>
    /// Decimal 2152 and 2153 for the Hz pair, 3152 and 3153 for the V pair; each OutOfRange code is
    /// its MotorBlocked code plus one.
    /// </summary>
    public const Int32 HzMotorBlocked = 0x868;          // Motor blocked for Hz moving, stopping
    public const Int32 HzOutOfRange = 0x869;            // Hz target value out of range
    public const Int32 VMotorBlocked = 0xC50;           // Motor blocked for V moving, stopping
    public const Int32 VOutOfRange = 0xC51;             // V target value out of range
    #endregion
  }

  // sensor temperature object
  public class CSensorTemperatures
  {
    /// <summary>
    /// NaN serves as "no value"; because NaN never equals itself, consumers must test with
    /// Double.IsNaN rather than ==.
    /// </summary>
    private Double _EdmSensor = Double.NaN;

    public Double EdmSensor
    {
      get { return _EdmSensor; }
      set { _EdmSensor = value; }
    }

    private Double _HzSensor = Double.NaN;

    public Double HzSensor
    {
      get { return _HzSensor; }
      set { _HzSensor = value; }
    }

    private Double _VSensor = Double.NaN;

    public Double VSensor
    {
      get { return _VSensor; }
      set { _VSensor = value; }
    }

    /// <summary>
    /// Repeats the field initialisers, so a new instance starts with all three values NaN.
    /// </summary>
    public CSensorTemperatures()
    {
      EdmSensor = Double.NaN;
      HzSensor = Double.NaN;
      VSensor = Double.NaN;
    }
  }

  // sensor battery state object
  public class CSensorBatteryState
  {
    /// <summary>
    /// Has no initialiser of its own; the parameterless constructor sets it to Int32.MinValue as
    /// the no-value sentinel alongside a NaN voltage.
    /// </summary>
    public Int32 ChargingLevel { get; set; }

    private Double _Voltage = Double.NaN;

    public Double Voltage
    {
      get { return _Voltage; }
      set { _Voltage = value; }
    }

    public CSensorBatteryState()
    {
      Voltage = Double.NaN;
      ChargingLevel = Int32.MinValue;
    }

    /// <summary>
    /// Stores both values as given, with no range check; passing NaN and Int32.MinValue reproduces
    /// the default state.
    /// </summary>
    public CSensorBatteryState(Double p_Voltage, Int32 p_ChargingLevel)
    {
      Voltage = p_Voltage;
      ChargingLevel = p_ChargingLevel;
    }
  }

  /// <summary>
  /// Static properties expose configured key codes; each instance wraps one received code and the
  /// Is* methods compare it against them.
  /// </summary>
  public class CRemoteControlKey
  {
    #region properties

    /// <summary>
    /// Stays 0 until _Init has read the mapping, and also stays 0 if the mapping has no "Up" entry.
    /// </summary>
    private static Int32 _Up;

    public static Int32 Up
    {
      get 
      {
        // Every static getter calls _Init first, so the configuration is read on the first access
        // of any key rather than when the type loads.
        _Init();
        return CRemoteControlKey._Up;
      }
    }

    private static Int32 _Down;

    public static Int32 Down
    {
      get 
      {
        _Init();
        return CRemoteControlKey._Down;
      }
    }

    private static Int32 _Left;

    public static Int32 Left
    {
      get 
      {
        _Init();
        return CRemoteControlKey._Left;
      }
    }

    private static Int32 _Right;

    public static Int32 Right
    {
      get 
      {
        _Init();
        return CRemoteControlKey._Right;
      }
    }

    private static Int32 _Dist;

    public static Int32 Dist
    {
      get 
      {
        _Init();
        return CRemoteControlKey._Dist;
      }
    }

    /// <summary>
    /// Set only by the constructor and exposed without a setter, so an instance's code never
    /// changes.
    /// </summary>
    private Int32 _Code = 0;

    public Int32 Code
    {
      get { return _Code; }
    }
    #endregion

    #region methods

    /// <summary>
    /// Going through the static property rather than _Up triggers the lazy load. If two names map
    /// to the same code, several Is* methods return true for one key.
    /// </summary>
    public Boolean IsUp() { return _Code == CRemoteControlKey.Up; }

    public Boolean IsDown() { return _Code == CRemoteControlKey.Down; }

    public Boolean IsLeft() { return _Code == CRemoteControlKey.Left; }

    public Boolean IsRight() { return _Code == CRemoteControlKey.Right; }

    public Boolean IsDist() { return _Code == CRemoteControlKey.Dist; }

    public CRemoteControlKey(Int32 p_Code)
    {
      _Code = p_Code;
    }

    /// <summary>
    /// Guards the one-time load; it is set only after the whole mapping loop finishes.
    /// </summary>
    private static Boolean _Initialized = false;

    private static void _Init()
    {
      if (!_Initialized)
      {
        // The direct cast throws InvalidCastException unless the configured object is a
        // Dictionary<String, Int32>.
        Dictionary<String, Int32> dictRemoteControlKeyMapping = (Dictionary<String, Int32>)CConfiguration.Instance.SystemSettings.RemoteControlKeyMapping;
        // Enumerating through IDictionaryEnumerator yields Key and Value as object, hence the
        // Equals test on the key and the unboxing casts to Int32 below.
        IDictionaryEnumerator iDictEnumerator = dictRemoteControlKeyMapping.GetEnumerator();
        Int32 checkSum = 0;

        while (iDictEnumerator.MoveNext())
        {
          // Key names must match exactly, including case: "up" does not match "Up" and reaches the
          // exception branch.
          if (iDictEnumerator.Key.Equals("Up"))
          {
            _Up = (Int32)iDictEnumerator.Value;
            ++checkSum;
          }
          else if (iDictEnumerator.Key.Equals("Down"))
          {
            _Down = (Int32)iDictEnumerator.Value;
            ++checkSum;
          }
          else if (iDictEnumerator.Key.Equals("Left"))
          {
            _Left = (Int32)iDictEnumerator.Value;
            ++checkSum;
          }
          else if (iDictEnumerator.Key.Equals("Right"))
          {
            _Right = (Int32)iDictEnumerator.Value;
            ++checkSum;
          }
          else if (iDictEnumerator.Key.Equals("Dist"))
          {
            _Dist = (Int32)iDictEnumerator.Value;
            ++checkSum;
          }
          else
          {
            // Throwing here leaves _Initialized false and keeps any fields already assigned, so
            // the next property access reads the mapping again and throws again while the unknown
            // key remains.
            throw new NotSupportedException("unknown key found in key mapping: " + iDictEnumerator.Key);
          }
        }
        // Reached only when every key was recognised; a mapping lacking some names still marks the
        // load done, and those codes remain 0.
        _Initialized = true;
      }
    }

    public override string ToString()
    {
      String key = String.Empty;
      // The checks below read the private fields directly, so the lazy load has to run here
      // explicitly.
      _Init();
      // Dist is tested first, then Up, Down, Left, Right, so with duplicate codes the earlier name
      // wins; the suffix has a leading space, e.g.
      // "CyleNor.Sensor.HardwareInterface.CRemoteControlKey Left", and an unmatched code gives the
      // type name alone.
      if (_Code == _Dist) { key = " Dist"; }
      else if (_Code == _Up) { key = " Up"; }
      else if (_Code == _Down) { key = " Down"; }
      else if (_Code == _Left) { key = " Left"; }
      else if (_Code == _Right) { key = " Right"; }
      return base.ToString() + key;
    }

    #endregion
  }
  #endregion

  #region enums

  /// <summary>
  /// Implicit values Stopped 0, Moving 1, Stopping 2, so default(EAxisState) is Stopped.
  /// </summary>
  public enum EAxisState : int
  {
    Stopped = 0,    // Antrieb gestoppt
    Moving,         // Achse bewegt sich
    Stopping,       // Stopvorgang
  }

  // possible sensor commands
  public enum ECommand : int
  {
    //internal = 0
    Invalid = 0,

    //system
    Ping,
    /// <summary>
    /// Members after Invalid take consecutive values (Ping 1, Pin 2, Puk 3 and so on), so inserting
    /// a member anywhere shifts the number of every member after it.
    /// </summary>
    Pin,
    Puk,
    PowerOff,
    LaserMode,
    LevelMode,

    //measure
    MeasureIncline,
    MeasureRawIncline,
    MeasureAngle,
    MeasureRawAngle,
    MeasurePolar,
    MeasureRawDistance,

    //positioning
    PositionVelocity,
    PositionDirection,
    PositionGo,
    PositionStop,
    PositionAbsolute,
    PositionRelative,
    ChangeFace,
    GetFace,
    GetMotorStatus,

    //image
    ImageMode,
    ImageZoom,
    ImageBrightness,
    ImageSnap,
    ImageLevel,
    ImageCenter,
    AnalyseCameraImage,

    //customer extensions
    SrvExec,

    //get and set values
    GetValue,
    SetValue,

    //save
    SaveValues,

    //calibration
    SaveUserCalibration,
    ResetUserCalibration,
    CalcCollimation,
    CalcHeightIndex,
    CalcTiltAxis,

    //sensor info
    GetTemperature,
    /// <summary>
    /// GetBattery is the last member; appending after it keeps every existing number unchanged.
    /// </summary>
    GetBattery
  }

  // data identifier for getting and setting of values from/to the sensor
  public enum EDataIdentifier : int
  {
    //internal = 0
    Invalid       =    0,

    //general (1...19)
    IpAddr        =    1,
    /// <summary>
    /// Every member has an explicit value, so reordering lines is harmless but editing a number
    /// changes the identifier; some values, such as 20 and 27 to 30, are unassigned.
    /// </summary>
    TcpCmdPort    =    2,
    TcpEvtPort    =    3,
    UdpCmdPort    =    4,
    SetIp         =    5,
    SysErr        =    6,
    SysWarn       =    7,
    HTime         =    8,
    RTime         =    9,
    Text1         =   10,
    Text2         =   11,
    SN            =   12,
    Device        =   13,
    PcbNr         =   14,
    Rev           =   15,
    SwName        =   16,
    SwVers        =   17,
    PDate         =   18,
    Equipment     =   19,

    //measurement results (20...ff)
    Hz            =   21,
    V             =   22,
    NiHz          =   23,
    NiV           =   24,
    HzRaw         =   25,
    VRaw          =   26,
    Dist          =   31,

    //axis info
    Face          =   40,
    MotWhile      =   41,
    AutoHalt      =   42,

    //sensor info
    HzTemp        =   51,
    VTemp         =   52,
    EdmTemp       =   53,
    BatV          =   55,
    BatS          =   56,
    LedSe         =   60,
    LedW          =   61,
    IHz           =   70,
    ILen          =   71,
    ICross        =   72,
    ILRaw         =   73,
    ICRaw         =   74,
    IState        =   75,
    Hz2           =   81,
    V2            =   82,
    HzRaw2        =   85,
    VRaw2         =   86,

    // system info (90...)
    UblVers       =   90,
    UbootVers     =   91,
    KernelVers    =   92,
    EdmVersion    =   93,

    // network (100...)
    WlanCard      =  100,
    WlanChn       =  101,
    WlanChannel   =  102,
    WlanFreq      =  103,
    WlanEssid     =  105,
    /// <summary>
    /// These three at 110 to 112 are separate identifiers from UblVers, UbootVers and KernelVers at
    /// 90 to 92.
    /// </summary>
    UblVersion    =  110,
    UbootVersion  =  111,
    KernelVersion =  112,

    //network keepalive timer (120...)
    UsbKpIdle     =  120,
    UsbKpInt      =  121,
    UsbKpCnt      =  122,
    UsbKpAct      =  123,

    WlanKpIdle    =  124,
    WlanKpInt     =  125,
    WlanKpCnt     =  126,
    WlanKpAct     =  127,

    //image info (20x...)
    ImgLow        =  200,
    ImgNorm       =  201,
    ImgHigh       =  202,
    ImgMega       =  203,
    XCh           =  210,
    YCh           =  211,
    XSpot         =  212,
    YSpot         =  213,
    POrient       =  214,
    XICenter      =  215,
    YICenter      =  216,

    //attributes (5xx...)
    HzMotStat      =  521,
    VMotStat       =  522,
    HzMotRc        =  523,
    VMotRc         =  524,

    //pin/puk action (600..)
    Puk           =  600,
    Pin           =  601,
    PinState      =  602,

    //sensor info (10xx...)
    VIndTk        = 1000,
    CollTk        = 1001,
    RefT          = 1002,
    VInd          = 1003,
    VRange        = 1005,
    Coll20        = 1006,
    TiltAxis      = 1007,
    HzOffset      = 1008,
    PpmA          = 1010,
    PpmU          = 1011,
    AOffset       = 1012,
    DOffset       = 1013,
    AddConst      = 1014,

    SwIncl        = 1020,
    SwTemp        = 1021,
    SwColl        = 1022,
    SwTiltAxis    = 1023,
    SwOffset      = 1024,

    UsrVInd       = 1033,
    UsrColl       = 1036,
    UsrTiltAxis   = 1037,

    //tilt sensor info (2xxx...)
    TiltLTempSlope      = 2002,
    TiltQTempSlope      = 2004,
    TiltRefTemp         = 2005,
    TiltTempCompEnabled = 2006,
    TiltXBubZero        = 2007,
    TiltYBubZero        = 2008,
    TiltXBigZero        = 2009,
    TiltYBigZero        = 2010,
    TiltHCenter         = 2011,
    TiltHCenterSet      = 2012,
    TiltBubExposure     = 2013,
    TiltPlaneThresh     = 2014,
    TiltTNormal         = 2016,
    TiltTFast           = 2017,
    TiltQ00             = 2020,
    TiltQ01             = 2021,
    TiltQ02             = 2022,
    TiltQ10             = 2023,
    TiltQ11             = 2024,
    TiltQ12             = 2025,
    TiltQ20             = 2026,
    TiltQ21             = 2027,
    TiltQ22             = 2028,
    TiltLightX          = 2029,
    TiltLightY          = 2030,
    TiltMu00            = 2031,
    TiltMu01            = 2032,
    TiltRho             = 2033,
    TiltK01             = 2054,
    TiltK02             = 2055,
    TiltK03             = 2056,
    TiltK04             = 2057,
    TiltK05             = 2058,
    TiltK06             = 2059,
    TiltK07             = 2060,
    TiltK08             = 2061,
    TiltK09             = 2062,
    TiltK10             = 2063,
    TiltK11             = 2064,
    TiltK12             = 2065,
    TiltK13             = 2066,
    TiltK14             = 2067,
    TiltK15             = 2068,
    TiltK16             = 2069,
    TiltK17             = 2070,
    TiltK18             = 2071,
    TiltK19             = 2072,
    TiltK20             = 2073,
    TiltSkal            = 2074,
    TiltBlockBigC       = 2080,
    TiltBigCTol         = 2081,
    TiltUpExposure      = 2082,
    TiltBubSize20       = 2083,
    TiltBubSIzeAct      = 2084,
    TiltNCal            = 2085,
    TiltNDamage         = 2086,
    TiltRcCounter       = 2087,
    TiltBlockStart      = 2088,
    TiltFQ00            = 2089,
    TiltFQ01            = 2090,
    TiltFQ02            = 2091,
    TiltFQ10            = 2092,
    TiltFQ11            = 2093,
    TiltFQ12            = 2094,
    TiltFQ20            = 2095,
    TiltFQ21            = 2096,
    TiltFQ22            = 2097,
    TiltSelfCalTol      = 2098,
    TiltSelfCalMax      = 2099,
    TiltSensitivityMode = 2100,

    //camera info (3xxx...)
    CamGain             = 3000,
    CamExp              = 3001,
    CamRelR             = 3002,
    CamRelG1            = 3003,
    CamRelG2            = 3004,
    CamRelB             = 3005,
    CamLasXTk           = 3006,
    CamLasYTk           = 3007,
    CamRefTemp          = 3008,
    CamLasX             = 3010,
    CamLasY             = 3011,
    UsrCamLasX          = 3012,
    UsrCamLasY          = 3013,

    LevExp              = 3101,
    LevLibX             = 3110,
    LevLibY             = 3111,
    LevRoi              = 3112,
  }

  // sensor event types
  public enum EEvent : int
  {
    /// <summary>
    /// Implicit values 0 to 5, so MotorStopped is the default.
    /// </summary>
    MotorStopped,
    RemoteControlKeyPressed,
    BatteryStateChanged,
    InclinationPlaneChanged,
    Calibration,
    SystemMessage
  }

  public enum EImageBrightness : Byte
  {
    /// <summary>
    /// Each member holds the ASCII code of its letter, e.g. High = 72, so casting to char yields
    /// 'H'.
    /// </summary>
    High   = (Byte)'H',
    Middle = (Byte)'M',
    Normal = (Byte)'N',
    Low    = (Byte)'L',
    Dark   = (Byte)'D'
  }

  public enum EImageMode : Byte
  {
    /// <summary>
    /// Values are 83 ('S') and 82 ('R').
    /// </summary>
    LiveImageDisabled = (Byte)'S',
    LiveImageEnabled  = (Byte)'R'
  }

  public enum EImageResolution : Byte
  {
    /// <summary>
    /// GetTimeoutFactor switches on these values; Low ('L', 76) has no case there and gets factor
    /// 1.
    /// </summary>
    Mega       = (Byte)'M',
    High       = (Byte)'H',
    Normal     = (Byte)'N',
    Low        = (Byte)'L',
    ViewFinder = (Byte)'V'
  }

  public enum EImageZoom : Byte
  {
    Wide   = (Byte)'W',
    /// <summary>
    /// Normal is 'N' here as in EImageBrightness and EImageResolution, but the types stay distinct,
    /// so members are not interchangeable without a cast.
    /// </summary>
    Normal = (Byte)'N',
    Tele   = (Byte)'T',
    Super  = (Byte)'S'
  }

  public enum ELaserMode : Byte
  {
    Blink      = (Byte)'B',
    Point      = (Byte)'P',
    Off        = (Byte)'O',
    Continuous = (Byte)'C'
  }

  public enum ELevelMode : Byte
  {
    Disabled   = (Byte)'D',
    Enabled    = (Byte)'E',
    Immediate  = (Byte)'I',
    /// <summary>
    /// The letter codes do not follow the member names for Suspend ('L') and Resume ('U'), so match
    /// a byte by value, not by initial.
    /// </summary>
    Suspend    = (Byte)'L',
    Resume     = (Byte)'U',
    Calibrate  = (Byte)'C'
  }

  public enum EMeasureRawInclineMode : Byte
  {
    ScaledPixelValue                   = (Byte)'N',
    AngleTiltSensor                    = (Byte)'I',
    SlopeTiltSensor                    = (Byte)'Z',
    SlopeTiltSensorTempUncorrected     = (Byte)'T',
    AngleTiltSensorGon                 = (Byte)'G',
    AngleSensor                        = (Byte)'S'
  }

  public enum ENetworkAccess : int
  {
    /// <summary>
    /// Wlan 0, Usb 1 by position.
    /// </summary>
    Wlan,
    Usb,
  }

  public enum EPinAction : Byte
  {
    /// <summary>
    /// Lowercase letters, so Set is 115 ('s'); EPukAction shares the Set, Check and Get letters but
    /// has no Status.
    /// </summary>
    Set    = (Byte)'s',
    Check  = (Byte)'c',
    Status = (Byte)'x',
    Get    = (Byte)'g'
  }

  public enum EPositionAngle : int
  {
    Corrected,
    NotCorrected
  }

  public enum EPositionAxis : Byte
  {
    /// <summary>
    /// IsValidAngle checks only Horizontal and Vertical and returns 0 for Both, and several ISensor
    /// methods state their axis must not be Both.
    /// </summary>
    Horizontal = (Byte)'H',
    Vertical   = (Byte)'V',
    Both       = (Byte)'B'
  }

  public enum EPositionDirection : Byte
  {
    /// <summary>
    /// Values are 80 ('P') and 78 ('N').
    /// </summary>
    Positive = (Byte)'P',
    Negative = (Byte)'N'
  }

  public enum EPositionFace : int
  {
    /// <summary>
    /// Explicit 1 and 2 leave no member for 0, so default(EPositionFace) is an unnamed value;
    /// GetFace never returns it.
    /// </summary>
    One = 1,
    Two = 2,
  }

  public enum EPukAction : Byte
  {
    Set   = (Byte)'s',
    Check = (Byte)'c',
    Get   = (Byte)'g'
  }

  public enum ERemoteControlKeyAction : int
  {
    /// <summary>
    /// Down 0, Up 1; separate from the CRemoteControlKey.Up and Down key codes despite the shared
    /// names.
    /// </summary>
    Down,
    Up
  }

  // sensor states
  public enum ESensorState : int
  {
    /// <summary>
    /// Undefined is 0 and therefore the default value.
    /// </summary>
    Undefined,
    Disconnected,
    Connecting,
    Initializing,
    Ready,
    Busy,
    Moving,
    OffLevel,
    PinRequired,
    PukRequired,
    Locked,
  }

  public enum ESensorSubsystem : int
  {
    /// <summary>
    /// Explicit values 0 to 8, with All at 0.
    /// </summary>
    All = 0,
    Edm = 1,
    Hax = 2,
    Vax = 3,
    Cco = 4,
    Lev = 5,
    Mon = 6,
    Cam = 7,
    Cmd = 8,
  }

  // system error flags
  public enum ESystemError : int
  {
    /// <summary>
    /// Single-bit values combine with bitwise OR into one word, e.g. UART | EDM = 0x0005; Last is
    /// 0x8000, the top bit of a 16-bit value such as the UInt16 taken by ISensorData.SetErrors.
    /// </summary>
    UART         = 0x0001,
    LevelSensor  = 0x0002,
    EDM          = 0x0004,
    CAM          = 0x0008,
    Last         = 0x8000,
  }

  // sytem warning flags
  public enum ESystemWarning : int
  {
    /// <summary>
    /// Same single-bit scheme: OffLevel | PinRequired = 0x0012, and Last again occupies 0x8000 of
    /// the UInt16 used by SetWarnings.
    /// </summary>
    TemperatureOutOfRange = 0x0001,
    OffLevel              = 0x0002,
    LevelSensorInitializing = 0x0004,
    DeviceLocked            = 0x0008, // Locked by EDM or motor subsystem.
    PinRequired             = 0x0010,
    PukRequired             = 0x0020,
    EventChannelBroken      = 0x0040,
    LevelSensorCalibrating  = 0x0080,
    Last                    = 0x8000,
  }

  public enum ETiltSensorMode: int
  {
    /// <summary>
    /// Sensitive 0, Rugged 1, Disabled 2.
    /// </summary>
    Sensitive,
    Rugged,
    Disabled
  }
  #endregion

  #region public delegates

  // delegate signature declaration for sensor data changed events
  public delegate void SensorDataChangedHandler(Object p_Sender, ESensorState p_NewState);

  // delegate signature declaration for sensor event handling functions
  public delegate Boolean EventReceivedHandler(ISensor p_Sensor, ISensorEvent p_Event);
  #endregion
}
