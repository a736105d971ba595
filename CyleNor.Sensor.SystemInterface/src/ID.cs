namespace CyleNor.Sensor.SystemInterface
{
  public class ID
  {
    public const string Id = "CyleNor.Sensor.SystemInterface";

    /// <summary>
    /// ID-Base
    /// </summary>
    public const uint IdeSystemInterfaceBase = 10400;
    /// <summary>
    /// unknown error
    /// </summary>
    public const uint IdeUnknownError = IdeSystemInterfaceBase + 0;
    /// <summary>
    /// timeout
    /// </summary>
    public const uint IdeTimeout = IdeSystemInterfaceBase + 1;
    /// <summary>
    /// failed to connect
    /// </summary>
    public const uint IdeConnect = IdeSystemInterfaceBase + 2;
    /// <summary>
    /// lost tcp connection
    /// </summary>
    public const uint IdeTcpConnectionLost = IdeSystemInterfaceBase + 3;
    /// <summary>
    /// lost udp packet
    /// </summary>
    public const uint IdeUdpPacketsLost = IdeSystemInterfaceBase + 4;
    public const uint IdeMeasureAngle = 10405;
    public const uint IdeMeasureIncline = 10406;
    /// <summary>
    /// measure polar
    /// </summary>
    public const uint IdeMeasurePolar = 10407;
    public const uint IdeMeasureRawAngle = 10408;
    public const uint IdeMeasureRawDistance = 10409;
    public const uint IdePositionRelative = 10410;
    public const uint IdePositionAbsolute = 10411;
    public const uint IdeSetValue = 10412;
    public const uint IdeCalcCollimation = 10413;
    public const uint IdeCalcHeightIndex = 10414;
    public const uint IdeCalcTiltAxis = 10415;
    public const uint IdePositionGo = 10416;
    public const uint IdePositionStop = 10417;
    public const uint IdePositionVelocity = 10418;
    public const uint IdePositionDirection = 10419;
    public const uint IdePositionAccelerate = 10420;
    public const uint IdeImageSnap = 10421;
    public const uint IdeMeasureRawIncline = 10422;
    /// <summary>
    /// bad datagram received
    /// </summary>
    public const uint IdeUdpDatagram = 10423;
    public const uint IdeGetValue = 10424;
    public const uint IdeAnalyseCameraImage = 10425;
    public const uint IdeGetBattery = 10426;
    public const uint IdeLaserMode = 10427;
    public const uint IdeImageMode = 10428;
    public const uint IdeImageBrightness = 10429;
    public const uint IdeImageZoom = 10430;
    public const uint IdeImageCenter = 10431;
    public const uint IdeLevelMode = 10432;
    public const uint IdeImageLevel = 10433;
    public const uint IdeGetMotorStatus = 10434;
    public const uint IdeSrvExec = 10435;
    /// <summary>
    /// unsupported event received
    /// </summary>
    public const uint IdeUnsupportedEvent = IdeSystemInterfaceBase + 40;
    /// <summary>
    /// initialised platform failed
    /// </summary>
    public const uint IdeInitialisePlatform = IdeSystemInterfaceBase + 41;
    /// <summary>
    /// uninitialise platform failed
    /// </summary>
    public const uint IdeUninitialisePlatform = IdeSystemInterfaceBase + 42;
    /// <summary>
    /// unexpected level event recevied
    /// </summary>
    public const uint IdeEventLevel = IdeSystemInterfaceBase + 43;
    public const uint IdeGetTemperature = IdeSystemInterfaceBase + 44;
    public const uint IdePin = IdeSystemInterfaceBase + 45;
    public const uint IdePuk = IdeSystemInterfaceBase + 46;
    public const uint IdeChangeFace = IdeSystemInterfaceBase + 47;
    public const uint IdePing = IdeSystemInterfaceBase + 48;
    /// <summary>
    /// failed to disconnect
    /// </summary>
    public const uint IdeDisconnect = IdeSystemInterfaceBase + 50;
    /// <summary>
    /// missing event
    /// </summary>
    public const uint IdeEventMissing = IdeSystemInterfaceBase + 51;
    /// <summary>
    /// command cancelled
    /// </summary>
    public const uint IdeCommandCancelled = IdeSystemInterfaceBase + 52;
  }

  public class InternalErrorMessages
  {
    /// <summary>
    /// unknown error
    /// </summary>
    public const string UnknownError = "unknown error";
    /// <summary>
    /// timeout occured
    /// </summary>
    public const string Timeout = "timeout occured";
    /// <summary>
    /// connect failed
    /// </summary>
    public const string ConnectFailed = "connect failed";
    /// <summary>
    /// tcp connection lost
    /// </summary>
    public const string TcpConnectionLost = "TCP connection lost";
    /// <summary>
    /// udp packets lost
    /// </summary>
    public const string UdpPacketsLost = "one or more UDP packets have been lost";
    /// <summary>
    /// measure angle failed
    /// </summary>
    public const string MeasureAngle = "measure angle failed";
    /// <summary>
    /// measure incline failed
    /// </summary>
    public const string MeasureIncline = "measure incline failed";
    /// <summary>
    /// measure polar failed
    /// </summary>
    public const string MeasurePolar = "measure polar failed";
    public const string MeasureRawAngle = "measure raw angle failed";
    public const string MeasureRawDistance = "measure raw distance failed";
    public const string PositionRelative = "position relative failed";
    public const string PositionAbsolute = "position absolute failed";
    public const string SetValue = "set value failed";
    public const string CalcCollimation = "calculate collimation failed";
    public const string CalcHeightIndex = "calculate height index failed";
    public const string CalcTiltAxis = "calculate tilt axis failed";
    public const string PositionGo = "position go failed";
    public const string PositionStop = "position stop failed";
    public const string PositionVelocity = "position velocity failed";
    public const string PositionDirection = "position direction failed";
    public const string PositionAccelerate = "position accelerate failed";
    /// <summary>
    /// snap image failed
    /// </summary>
    public const string ImageSnap = "image snap failed";
    /// <summary>
    /// raw incline failed
    /// </summary>
    public const string MeasureRawIncline = "measure raw incline failed";
    /// <summary>
    /// bad datagram received
    /// </summary>
    public const string UdpDatagram = "bad Udp datagram received";
    public const string GetValue = "get value failed";
    public const string AnalyseCameraImage = "analyse camera image failed";
    public const string GetBattery = "get battery failed";
    public const string LaserMode = "laser mode failed";
    public const string ImageMode = "image mode failed";
    public const string ImageBrightness = "image brightness failed";
    public const string ImageZoom = "image zoom failed";
    public const string ImageCenter = "image center failed";
    public const string LevelMode = "level mode failed";
    public const string ImageLevel = "image level failed";
    public const string GetMotorStatus = "get motor status failed";
    public const string SrvExec = "service command failed";
    /// <summary>
    /// unsupported event
    /// </summary>
    public const string UnsupportedEvent = "unsupported event";
    /// <summary>
    /// initialise platform failed
    /// </summary>
    public const string InitialisePlatform = "initialise platform failed";
    /// <summary>
    /// uninitialise platform failed
    /// </summary>
    public const string UninitialisePlatform = "uninitialise platform failed";
    /// <summary>
    /// unexpected level event recevied
    /// </summary>
    public const string EventLevel = "unexpected level event";
    public const string GetTemperature = "get temperature failed";
    /// <summary>
    /// pin failed
    /// </summary>
    public const string Pin = "pin failed";
    /// <summary>
    /// puk failed
    /// </summary>
    public const string Puk = "puk failed";
    /// <summary>
    /// change face failed
    /// </summary>
    public const string ChangeFace = "change face failed";
    public const string Ping = "ping failed";
    /// <summary>
    /// disconnect failed
    /// </summary>
    public const string DisconnectFailed = "disconnect failed";
    /// <summary>
    /// event missing
    /// </summary>
    public const string EventMissing = "event missing";
    /// <summary>
    /// command cancelled
    /// </summary>
    public const string CommandCancelled = "command cancelled";
  }
}
