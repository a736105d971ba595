using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using CyleNor.Core.ExceptionManagement;
using System.Drawing;
using System.IO;
using log4net;
using System.IO.Ports;

namespace CyleNor.Core.Configuration
{
    public class CSystemSettings
    {
        #region private members

        // Default fonts
        private const string _DefaultFontFamily = "Arial Narrow";
        private const float _DefaultFontSizeBase = 15f;
        private const string _FileName = "./CyleNor.Core.Configuration.SystemSettings.xml";

        private string _IPAddrEther;
        private int _WlanChannel;
        private string _EssidPrefix;
        private string _EssidPostfix;
        private string _IPAddrRNDIS;
        private bool _EnableCheckRndisIp;
        private bool _EnableWlanActivation;
        private string _WlanInterface;
        private bool _EnableSystemdiagnostics;
        private int _TcpCmdPort;
        private int _TcpEvtPort;
        private int _UdpCmdPort;
        private int _TcpTimeoutMs;
        private int _UdpTimeoutMs;
        private string _PeerID;
        private string _LevelMode;

        private bool _SensorInitEnabled;
        private CXmlSerializableDictionary<string, int> _RemoteControlKeyMapping;
        private float _ScreenSnapRadius;
        private double _SnapshotMaxAngleDifference;
        private int _CrossHairCircleDia;
        private double _CrosshairOffsetTolerance;
        private double _VindDiffToFactorySettingTolerance;

        // Developer Mode
        private bool _ChangeFaceEnabled;
        private bool _LongTimeTestEnabled;
        private bool _LongTimeTestDistEnabled;
        private int _LongTimeTestSleep;
        private List<PointF> _LongTimeTestPoints;
        
        // GUI Settings
        private bool _BorderlessMainForm;
        private string _FontFamily;
        private string _DateFormat;
        private int _TimerLongPressDelay;
        private int _TimerIconBlinkTime;

        // List & Plot & Viewfinder
        private float _ListItemFontSize;
        private int _ListItemHeight;

        private float _PlotFontSize;
        private Point _PlotTextOffset;
        private int _PlotPointDia;
        private int _PlotActivePointDia;
        private int _PlotSequenceSymbolDia;
        private int _PlotReferenceHeightSymbolDia;
        private int _PlotSecurePointDia;
        private int _PlotSecurePointWidth;
        private int _PlotSecurePointHeight;

        private float _ViewfinderFontSize;
        private Point _ViewfinderTextOffset;
        private int _ViewfinderPointDia;
        private int _ViewfinderActivePointDia;

        private float _SnapshotFootFontSize;

        // Scan Setup
        private int _JoystickInnerRadius;
        private int _JoystickSpeedCount;
        private int _JoystickMinSpeed;
        private int _JoystickMaxSpeed;
        private bool _EdgeFilterEnabled;
        private int _GetImageIntervalMs;
        private int _GetDataIntervalMs;

        // Motor Setup
        private double _MotorStepWide;
        private double _MotorStepNormal;
        private double _MotorStepTele;
        private double _MotorStepSuper;

        private List<int> _FixedSpeeds;

        // Ruler
        private double _RulerLength;
        private double _RulerMarkDistance;
        private double _RulerTolerance;

        // Unfold Settings
        private double _UnfoldDepth;
        private double _ScanProjectionDepth;
        private double _UnfoldOverwidth;

        // Projector Settings
        private double _ProjectorMoveGridStep;
        private double _ProjectorMoveGridStepFt;
        private double _ProjectorMinGridSpacing;

        // Others
        private int _MaxDxfImportFileSize;
     
        // File Settings
        private string _DatabaseFileExtension;
        private string _TimeStampFormat;
        private string _ProjectFolderPrefix;
        private string _MeasurementFilePrefix;
        private string _FileIndexFormat;
        private string _LastMeasurementFileName;
        private int _LastSPNumber;

        // Autoscan Setup
        private double _AutoscanMaxDeviation;
        private double _AutoscanMinTolerance;
        private int _AutoscanMaxIterations;
        private int[] _AutoscanSimplifyLookAheads;
        private double[] _AutoscanSimplifyTolerances;

        // Pointfinder Setup
        private int _PointfinderMaxIterations;

        // Export Settings
        private CXmlSerializableDictionary<string, bool> _ExportTypes;

        // Hatch Settings
        private double _HatchDistanceArea;
        private double _HatchDistanceVolume;

        // Demo Settings
        private CXmlSerializableDictionary<string, double> _DemoCounts;
        private List<string> _Licenses;
        private int _LastEquipmentNumber;
        private int _LastSerialNumber;

        // Boot Sequence
        private bool _FirstBoot;
        private bool _CheckTouchScreen;
        private int _CheckTouchScreenTime;
        private int _BatteryPowerOffLevel;

        // Setup Screen
        private bool _QuitEnabled;

        // GSI Simulation
        private bool _GsiEnabled;
        private string _GsiPortName;
        private int _GsiBaudRate;
        private Parity _GsiParity;
        private int _GsiDataBits;
        private StopBits _GsiStopBits;
        private Handshake _GsiHandshake;

        // Fonts
        private Font _MenuFont;
        private Font _MenuFontActive;
        private Font _ListItemFont;
        private Font _ListTitleFont;
        private Font _DimensionFont;
        private Font _ItemExplorerFont;
        private Font _ItemLabelFont;
        private Font _PopupButtonFont;
        private Font _PopupContentFont;
        private Font _PopupCaptionFont;
        private Font _SingleResultFont;
        private Font _MultipleResultFont;
        private Font _ClockFont;
        private Font _StatusAngleFont;
        private Font _AppNameFont;
        private Font _CalculatorFont;
        private Font _CalculatorButtonDigitFont;
        private Font _CalculatorButtonSmallFont;
        private Font _CalculatorButtonBigFont;
        private Font _SetupPanelFont;
        private Font _SetupPanel2Font;

        private Font _RulerFont;

        private Font _PlotFontSmall;
        private Font _PlotFontMedium;
        private Font _PlotFontBig;

        private Font _ViewfinderFont;
        
        // Font sizes.
        private float _FontSizeBase;

        // Font sizes calcluated from base.
        private float _FontSizePlot;
        private float _FontSizeCalculatorDigit;
        private float _FontSizeCalculatorSmall;
        private float _FontSizeCalculatorBig;
        private float _FontSizeMenu;
        private float _FontSizeRuler;
        private float _FontSizeHeadline;
        private float _FontSizeResultWindow;
        private float _FontSizeFileManagerSummary;
        private float _FontSizeFileManagerItemLabel;
        private float _FontSizeDimension;

        private static string _SettingsFileName;

        #endregion

        #region public properties

        /// <summary>
        /// Ethernet IP Address of the AME.
        /// </summary>
        public string IPAddrEther
        {
            get { return _IPAddrEther; }
            set { _IPAddrEther = value; }
        }

        /// <summary>
        /// WLAN channel used to connect to the AME.
        /// </summary>
        public int WlanChannel
        {
            get { return _WlanChannel; }
            set { _WlanChannel = value; }
        }

        /// <summary>
        /// Prefix of SSID used to identify the instrument in scans.
        /// </summary>
        public string EssidPrefix
        {
            get { return _EssidPrefix; }
            set { _EssidPrefix = value; }
        }

        /// <summary>
        /// Postfix of SSID used to identify the instrument in scans.
        /// </summary>
        public string EssidPostfix
        {
            get { return _EssidPostfix; }
            set { _EssidPostfix = value; }
        }

        /// <summary>
        /// RNDIS IP Address of the AME.
        /// </summary>
        public string IPAddrRNDIS
        {
            get { return _IPAddrRNDIS; }
            set { _IPAddrRNDIS = value; }
        }

        /// <summary>
        /// Enable/Disable check of RNDIS IP Address.
        /// </summary>
        public bool EnableCheckRndisIp
        {
            get { return _EnableCheckRndisIp; }
            set { _EnableCheckRndisIp = value; }
        }

        /// <summary>
        /// Enable/Disable WLAN activation for the sensor head.
        /// </summary>
        public bool EnableWlanActivation
        {
            get { return _EnableWlanActivation; }
            set { _EnableWlanActivation = value; }
        }

        /// <summary>
        /// Name of the sensor head's WLAN interface.
        /// </summary>
        public string WlanInterface
        {
            get { return _WlanInterface; }
            set { _WlanInterface = value; }
        }

        /// <summary>
        /// Enable/Disable diagnostics channel.
        /// </summary>
        public bool EnableSystemdiagnostics
        {
            get { return _EnableSystemdiagnostics; }
            set { _EnableSystemdiagnostics = value; }
        }

        /// <summary>
        /// Port number for TCP command channel.
        /// </summary>
        public int TcpCmdPort
        {
            get { return _TcpCmdPort; }
            set { _TcpCmdPort = value; }
        }

        /// <summary>
        /// Port number for TCP event channel.
        /// </summary>
        public int TcpEvtPort
        {
            get { return _TcpEvtPort; }
            set { _TcpEvtPort = value; }
        }

        /// <summary>
        /// Port number for UDP command channel.
        /// </summary>
        public int UdpCmdPort
        {
            get { return _UdpCmdPort; }
            set { _UdpCmdPort = value; }
        }

        /// <summary>
        /// Port TCP Timeout.
        /// </summary>
        public int TcpTimeout
        {
            get { return _TcpTimeoutMs; }
            set { _TcpTimeoutMs = value; }
        }

        /// <summary>
        /// Port UDP Timeout.
        /// </summary>
        public int UdpTimeout
        {
            get { return _UdpTimeoutMs; }
            set { _UdpTimeoutMs = value; }
        }

        /// <summary>
        /// Peer ID. Postfix of service name of the instrument.
        /// </summary>
        public string PeerID
        {
            get { return _PeerID; }
            set { _PeerID = value; }
        }
/// <summary>
        /// Level Mode. Inverse index. 
        /// </summary>
        public string LevelMode
        {
            get { return _LevelMode; }
            set 
            {
                char l_SensorPos = Convert.ToChar(value);

                if (l_SensorPos != 'E' && l_SensorPos != 'D' && l_SensorPos != 'I')
                {
                    _LevelMode = Convert.ToString('D');
                }
                else
                {
                    _LevelMode = value;
                }
            }
        }

        /// <summary>
        /// Perform sensor and camera initialization during panel setup?
        /// </summary>
        public bool SensorInitEnabled
        {
            get { return _SensorInitEnabled; }
            set { _SensorInitEnabled = value; }
        }

        /// <summary>
        /// Remote control::Key mapping.
        /// </summary>
        public CXmlSerializableDictionary<string, int> RemoteControlKeyMapping
        {
            get { return _RemoteControlKeyMapping; }
            set { _RemoteControlKeyMapping = value; }
        }

        /// <summary>
        /// Radius of circle around measurement point for snapping to points on the screen.
        /// </summary>
        public float ScreenSnapRadius
        {
            get { return _ScreenSnapRadius; }
            set { _ScreenSnapRadius = value; }
        }

        /// <summary>
        /// Maximum angle difference between plot and snapshot to aquire synchronized HD and Plot Screen.
        /// </summary>
        public double SnapshotMaxAngleDifference
        {
            get { return _SnapshotMaxAngleDifference; }
            set { _SnapshotMaxAngleDifference = value; }
        }

        /// <summary>
        /// Diameter of crosshair circle at the viewfinder in pixels.
        /// </summary>
        public int CrossHairCircleDia
        {
            get { return _CrossHairCircleDia; }
            set { _CrossHairCircleDia = value; }
        }

        /// <summary>
        /// Pixel distance of crosshair circle offset from top (500px) and left (400px) edge below which observation point equals the target point.
        /// </summary>
        public double CrosshairOffsetTolerance
        {
            get { return _CrosshairOffsetTolerance; }
            set { _CrosshairOffsetTolerance = value; }
        }

        /// <summary>
        /// Tolerance in radiants (mrad) for comparing view indicator deviations during AME startup and shutdown to make sure that factory settings have not been changed.
        /// </summary>
        public double VindDiffToFactorySettingTolerance
        {
            get { return _VindDiffToFactorySettingTolerance; }
            set { _VindDiffToFactorySettingTolerance = value; }
        }
        
        /// <summary>
        /// Boolean flag to enable/disable change face functionality as well as the face indicator in the info field.
        /// </summary>
        public bool ChangeFaceEnabled
        {
            get { return _ChangeFaceEnabled; }
            set { _ChangeFaceEnabled = value; }
        }

        /// <summary>
        /// Boolean flag to enable/disable use of long time test sequence.
        /// </summary>
        public bool LongTimeTestEnabled
        {
            get { return _LongTimeTestEnabled; }
            set { _LongTimeTestEnabled = value; }
        }

        /// <summary>
        /// Boolean flag to enable/disable use of distance measurements for long time test sequence.
        /// </summary>
        public bool LongTimeTestDistEnabled
        {
            get { return _LongTimeTestDistEnabled; }
            set { _LongTimeTestDistEnabled = value; }
        }

        /// <summary>
        /// Time in milliseconds to wait before issueing next command in long time test sequence.
        /// </summary>
        public int LongTimeTestSleep
        {
            get { return _LongTimeTestSleep; }
            set { _LongTimeTestSleep = value; }
        }

        /// <summary>
        /// Observation points to which the AME will rotate as part of the long time test sequence (Vangle/Hangle).
        /// </summary>
        public List<PointF> LongTimeTestPoints
        {
            get { return _LongTimeTestPoints; }
            set { _LongTimeTestPoints = value; }
        }

        /// <summary>
        /// Flag to enable/disable borderless main form.
        /// </summary>
        public bool BorderlessMainForm
        {
            get { return _BorderlessMainForm; }
            set { _BorderlessMainForm = value; }
        }

        /// <summary>
        /// Font of the application.
        /// </summary>
        public string FontFamily
        {
            get { return _FontFamily; }
        }

        /// <summary>
        /// Long press delay.
        /// </summary>
        public int TimerLongPressDelay
        {
            get { return _TimerLongPressDelay; }
            set { _TimerLongPressDelay = value; }
        }

        /// <summary>
        /// Timer icon blink time.
        /// </summary>
        public int TimerIconBlinkTime
        {
            get { return _TimerIconBlinkTime; }
            set { _TimerIconBlinkTime = value; }
        }

        /// <summary>
        /// Date format for displaying the date.
        /// </summary>
        public string DateFormat
        {
            get { return _DateFormat; }
            set { _DateFormat = value; }
        }

        /// <summary>
        /// Projector move step (Grid-Mode).
        /// </summary>
        public double ProjectorMoveGridStep
        {
            get { return _ProjectorMoveGridStep; }
            set { _ProjectorMoveGridStep = value; }
        }

        /// <summary>
        /// Projector move step (Grid-Mode-Ft).
        /// </summary>
        public double ProjectorMoveGridStepFt
        {
            get { return _ProjectorMoveGridStepFt; }
            set { _ProjectorMoveGridStepFt = value; }
        }

        /// <summary>
        /// Minimal distance between points when scannging a grid (metric: m).
        /// </summary>
        public double ProjectorMinGridSpacing
        {
            get { return _ProjectorMinGridSpacing; }
            set { _ProjectorMinGridSpacing = value; }
        }

        /// <summary>
        /// Max DXF import file size.
        /// </summary>
        public int MaxDxfImportFileSize
        {
            get { return _MaxDxfImportFileSize; }
            set { _MaxDxfImportFileSize = value; }
        }

        public bool FirstBoot
        {
            get { return _FirstBoot; }
            set { _FirstBoot = value; }
        }

        /// <summary>
        /// Check the touch screen 
        /// </summary>
        public bool CheckTouchScreen
        {
            get { return _CheckTouchScreen; }
            set { _CheckTouchScreen = value; }
        }

        public int CheckTouchScreenTime
        {
            get { return _CheckTouchScreenTime; }
            set { _CheckTouchScreenTime = value; }
        }

        /// <summary>
        /// Power off level.
        /// </summary>
        public int BatteryPowerOffLevel
        {
            get { return _BatteryPowerOffLevel; }
            set { _BatteryPowerOffLevel = value; }
        }

        /// <summary>
        /// "Quit" button in setup screen activated/deactivated.
        /// </summary>
        public bool QuitEnabled
        {
            get { return _QuitEnabled; }
            set { _QuitEnabled = value; }
        }

        /// <summary>
        /// Default item height in pixels in file explorer.
        /// </summary>
        public int ListItemHeight
        {
            get { return _ListItemHeight; }
            set { _ListItemHeight = value; }
        }

        /// <summary>
        /// Default font size in points in file explorer.
        /// </summary>
        public float ListItemFontSize
        {
            get { return _ListItemFontSize; }
            set { _ListItemFontSize = value; }
        }

        /// <summary>
        /// Default font size in points for default point name labels in plot.
        /// </summary>
        public float PlotFontSize
        {
            get { return _PlotFontSize; }
            set { _PlotFontSize = value; }
        }
        
        /// <summary>
        /// Offset in pixels of default point name labels in plot.
        /// </summary>
        public Point PlotTextOffset
        {
            get { return _PlotTextOffset; }
            set { _PlotTextOffset = value; }
        }
        
        /// <summary>
        /// Diameter of point symbol in pixels for drawing sequence points.
        /// </summary>
        public int PlotSequenceSymbolDia
        {
            get { return _PlotSequenceSymbolDia; }
            set { _PlotSequenceSymbolDia = value; }
        }
        
        /// <summary>
        /// Diameter of point symbol in pixels for drawing active points.
        /// </summary>
        public int PlotActivePointDia
        {
            get { return _PlotActivePointDia; }
            set { _PlotActivePointDia = value; }
        }

        /// <summary>
        /// Diameter of point symbol in pixels for drawing points.
        /// </summary>
        public int PlotPointDia
        {
            get { return _PlotPointDia; }
            set { _PlotPointDia = value; }
        }
        
        /// <summary>
        /// Diameter of point symbol in pixels for drawing reference height.
        /// </summary>
        public int PlotReferenceHeightSymbolDia
        {
            get { return _PlotReferenceHeightSymbolDia; }
            set { _PlotReferenceHeightSymbolDia = value; }
        }

        /// <summary>
        /// Height of point symbol in pixels for drawing headrest.
        /// </summary>
        public int PlotSecurePointHeight
        {
            get { return _PlotSecurePointHeight; }
            set { _PlotSecurePointHeight = value; }
        }

        /// <summary>
        /// Width of point symbol in pixels for drawing headrest.
        /// </summary>
        public int PlotSecurePointWidth
        {
            get { return _PlotSecurePointWidth; }
            set { _PlotSecurePointWidth = value; }
        }

        /// <summary>
        /// Diameter of point symbol in pixels for drawing secure point.
        /// </summary>
        public int PlotSecurePointDia
        {
            get { return _PlotSecurePointDia; }
            set { _PlotSecurePointDia = value; }
        }
        
        /// <summary>
        /// Default font size in points for default point name labels in viewfinder.
        /// </summary>
        public float ViewfinderFontSize
        {
            get { return _ViewfinderFontSize; }
            set { _ViewfinderFontSize = value; }
        }

        /// <summary>
        /// Offset in pixels of default point name labels in viewfinder.
        /// </summary>
        public Point ViewfinderTextOffset
        {
            get { return _ViewfinderTextOffset; }
            set { _ViewfinderTextOffset = value; }
        }

        /// <summary>
        /// Diameter of point symbol in pixels for drawing active points in viewfinder.
        /// </summary>
        public int ViewfinderActivePointDia
        {
            get { return _ViewfinderActivePointDia; }
            set { _ViewfinderActivePointDia = value; }
        }

        /// <summary>
        /// Diameter of point symbol in pixels for drawing points in viewfinder.
        /// </summary>
        public int ViewfinderPointDia
        {
            get { return _ViewfinderPointDia; }
            set { _ViewfinderPointDia = value; }
        }

        /// <summary>
        /// Joystick speed count.
        /// </summary>
        public int JoystickSpeedCount
        {
            get { return _JoystickSpeedCount; }
            set { _JoystickSpeedCount = value; }
        }

        /// <summary>
        /// Minimal rotational angle speed when using the Joystik to rotate AME ([gon/s]).
        /// </summary>
        public int JoystickMinSpeed
        {
            get { return _JoystickMinSpeed; }
            set { _JoystickMinSpeed = value; }
        }

        /// <summary>
        /// Maximal rotational angle speed when using the Joystik to rotate AME ([gon/s]).
        /// </summary>
        public int JoystickMaxSpeed
        {
            get { return _JoystickMaxSpeed; }
            set { _JoystickMaxSpeed = value; }
        }

        /// <summary>
        /// Circular area extends past 0% and 100% speed.
        /// </summary>
        public int JoystickInnerRadius
        {
            get { return _JoystickInnerRadius; }
            set { _JoystickInnerRadius = value; }
        }

        /// <summary>
        /// Enable edge and outlier filter during scans.
        /// </summary>
        public bool EdgeFilterEnabled
        {
            get { return _EdgeFilterEnabled; }
            set { _EdgeFilterEnabled = value; }
        }
        
		/// <summary>
        /// Footnote font size
        /// </summary>
        public float SnapshotFootFontSize
        {
            get { return _SnapshotFootFontSize; }
            set{_SnapshotFootFontSize = value;}
        }
        
        /// <summary>
        /// Ruler length.
        /// </summary>
        public double RulerLength
        {
            get { return _RulerLength; }
            set { _RulerLength = value; }
        }

        /// <summary>
        /// Ruler mark distance.
        /// </summary>
        public double RulerMarkDistance
        {
            get { return _RulerMarkDistance; }
            set { _RulerMarkDistance = value; }
        }

        /// <summary>
        /// Ruler Tolerance.
        /// </summary>
        public double RulerTolerance
        {
            get { return _RulerTolerance; }
            set { _RulerTolerance = value; }
        }

        /// <summary>
        /// Value for how much the unfold area should be larger than the cross sections bounding box.
        /// </summary>
        public double UnfoldOverwidth
        {
            get { return _UnfoldOverwidth; }
            set { _UnfoldOverwidth = value; }
        }

        /// <summary>
        /// Value used to calculate the unfold depth (cone-shape) of the unfold area.
        /// </summary>
        public double UnfoldDepth
        {
            get { return _UnfoldDepth; }
            set { _UnfoldDepth = value; }
        }

        /// <summary>
        /// Depth increase for autoscans in case not enough points onto unfold area.
        /// </summary>
        public double ScanProjectionDepth
        {
            get { return _ScanProjectionDepth; }
            set { _ScanProjectionDepth = value; }
        }

        /// <summary>
        /// Get image interval in milliseconds.
        /// </summary>
        public int GetImageInterval
        {
            get { return _GetImageIntervalMs; }
            set{_GetImageIntervalMs = value;}
        }
        
		/// <summary>
        /// Get data interval in milliseconds.
        /// </summary>
        public int GetDataInterval
        {
            get { return _GetDataIntervalMs; }
            set{_GetDataIntervalMs = value;}
        }
		
		/// <summary>
        /// Motor Step Super
        /// </summary>
        public double MotorStepSuper
        {
            get { return _MotorStepSuper; }
            set{_MotorStepSuper = value;}
        }
        
		/// <summary>
        /// Motor Step Tele
        /// </summary>
        public double MotorStepTele
        {
            get { return _MotorStepTele; }
            set{_MotorStepTele = value;}
        }
        
		/// <summary>
        /// Motor Step Normal
        /// </summary>
        public double MotorStepNormal
        {
            get { return _MotorStepNormal; }
            set{_MotorStepNormal = value;}
        }
        
		/// <summary>
        /// Motor Step Wide
        /// </summary>
        public double MotorStepWide
        {
            get { return _MotorStepWide; }
            set{_MotorStepWide = value;}
        }
        
		/// <summary>
        /// List of fixed speeds to use with coordinate editor.
        /// </summary>
        public List<int> FixedSpeeds
        {
            get { return _FixedSpeeds; }
            set { _FixedSpeeds = value; }
        }
        
		/// <summary>
        /// Extension used for all database files.
        /// </summary>
        public string DatabaseFileExtension
        {
            get 
            {
                if (_DatabaseFileExtension[0] == '.')
                    return _DatabaseFileExtension;
                return "." + _DatabaseFileExtension;
            }
            set { _DatabaseFileExtension = value; }
        }

        /// <summary>
        /// Time stamp format for folder and filename generation.
        /// </summary>
        public string TimeStampFormat
        {
            get { return _TimeStampFormat; }
            set { _TimeStampFormat = value; }
        }

        /// <summary>
        /// Project folder prefix for folder name.
        /// Chosen value followed by the time stamp.
        /// </summary>
        public string ProjectFolderPrefix
        {
            get { return _ProjectFolderPrefix; }
            set { _ProjectFolderPrefix = value; }
        }

        /// <summary>
        /// Chosen value followed by file index followed by extension.
        /// </summary>
        public string MeasurementFilePrefix
        {
            get { return _MeasurementFilePrefix; }
            set { _MeasurementFilePrefix = value; }
        }

        /// <summary>
        /// File index format for folder and filename generation (conforming to .NET System.String formatting).
        /// </summary>
        public string FileIndexFormat
        {
            get { return _FileIndexFormat; }
            set { _FileIndexFormat = value; }
        }

        /// <summary>
        /// File name including path of last saved measurement.
        /// </summary>
        public string LastMeasurementFileName
        {
            get { return _LastMeasurementFileName; }
            set { _LastMeasurementFileName = value; }
        }

        /// <summary>
        /// Last SP number that was generated by the system (for calculating the next SP number).
        /// </summary>
        public int LastSPNumber
        {
            get { return _LastSPNumber; }
            set { _LastSPNumber = value; }
        }
        
		/// <summary>
        /// Dict with supported export formats and boolean if enaled for default.
        /// </summary>
        public CXmlSerializableDictionary<string, bool> ExportTypes
        {
            get { return _ExportTypes; }
            set { _ExportTypes = value; }
        }

        /// <summary>
        /// Distance value in meters for hatch lines distance calculation on resulting surface area.
        /// </summary>
        public double HatchDistanceArea
        {
            get { return _HatchDistanceArea; }
            set { _HatchDistanceArea = value; }
        }

        /// <summary>
        /// Distance value in meters for hatch lines distance calculation on resulting volume area.
        /// </summary>
        public double HatchDistanceVolume
        {
            get { return _HatchDistanceVolume; }
            set { _HatchDistanceVolume = value; }
        }
		
		/// <summary>
        /// Dict of licences used (but not checked) in software demo.
        /// </summary>
        public CXmlSerializableDictionary<string, double> DemoCounts
        {
            get { return _DemoCounts; }
            set { _DemoCounts = value; }
        }

        /// <summary>
        /// List of String of valid licences for use.
        /// </summary>
        public List<string> Licenses
        {
            get { return _Licenses; }
            set { _Licenses = value; }
        }
        
		/// <summary>
        /// Last equipment number state.
        /// </summary>
        public int LastEquipmentNumber
        {
            get { return _LastEquipmentNumber; }
            set { _LastEquipmentNumber = value; }
        }

        /// <summary>
        /// Last serial number state.
        /// </summary>
        public int LastSerialNumber
        {
            get { return _LastSerialNumber; }
            set { _LastSerialNumber = value; }
        }
		
        /// <summary>
        /// Maximum allowed deviation from measurement targets during scans.
        /// </summary>
        public double AutoscanMaxDeviation
        {
            get { return _AutoscanMaxDeviation; }
            set { _AutoscanMaxDeviation = value; }
        }

        /// <summary>
        /// Minimal tolerance to use during scans.
        /// </summary>
        public double AutoscanMinTolerance
        {
            get { return _AutoscanMinTolerance; }
            set { _AutoscanMinTolerance = value; }
        }

        /// <summary>
        /// Maximum number of autoscan iterations within one scan block.
        /// </summary>
        public int AutoscanMaxIterations
        {
            get { return _AutoscanMaxIterations; }
            set { _AutoscanMaxIterations = value; }
        }
        
		/// <summary>
        /// Simplify intervals lookaheads. Ordered in ranges.
        /// </summary>
        public int[] AutoscanSimplifyLookAheads
        {
            get { return _AutoscanSimplifyLookAheads; }
            set { _AutoscanSimplifyLookAheads = value; }
        }
        
		/// <summary>
        /// Simplify tolerances. Grouped in ranges of 4, sorted by iteration number.
        /// </summary>
        public double[] AutoscanSimplifyTolerances
        {
            get { return _AutoscanSimplifyTolerances; }
            set { _AutoscanSimplifyTolerances = value; }
        }
        
		/// <summary>
        /// Maximum iterations performed when searching for the coarse point.
        /// </summary>
        public int PointfinderMaxIterations
        {
            get { return _PointfinderMaxIterations; }
            set { _PointfinderMaxIterations = value; }
        }

        /// <summary>
        /// Font for width, distance and height indicator.
        /// </summary>
        public Font DimensionFont
        {
            get { return _DimensionFont; }
        }

        /// <summary>
        /// Font for header and title in explorers.
        /// </summary>
        public Font ListTitleFont
        {
            get { return _ListTitleFont; }
        }

        /// <summary>
        /// Font for content in explorers.
        /// </summary>
        public Font ListItemFont
        {
            get { return _ListItemFont; }
        }

        /// <summary>
        /// Font for menu.
        /// </summary>
        public Font MenuFont
        {
            get { return _MenuFont; }
        }

        /// <summary>
        /// Font for menu highlighted text.
        /// </summary>
        public Font MenuFontActive
        {
            get { return _MenuFontActive; }
        }

        /// <summary>
        /// Font for summaries in file manager items.
        /// </summary>
        public Font ItemExplorerFont
        {
            get { return _ItemExplorerFont; }
        }

        /// <summary>
        /// Font for date & time in file manager items.
        /// </summary>
        public Font ItemLabelFont
        {
            get { return _ItemLabelFont; }
        }

        /// <summary>
        /// Font for popup buttons.
        /// </summary>
        public Font PopupButtonFont
        {
            get { return _PopupButtonFont; }
        }

        /// <summary>
        /// Font for popup dialog content.
        /// </summary>
        public Font PopupContentFont
        {
            get { return _PopupContentFont; }
        }

        /// <summary>
        /// Font for popup dialog captions.
        /// </summary>
        public Font PopupCaptionFont
        {
            get { return _PopupCaptionFont; }
        }

        /// <summary>
        /// Font for clock on main form.
        /// </summary>
        public Font ClockFont
        {
            get { return _ClockFont; }
        }

        /// <summary>
        /// Font for horizontal and vertical angle displayed at left edge of viefinder.
        /// </summary>
        public Font StatusAngleFont
        {
            get { return _StatusAngleFont; }
        }

        /// <summary>
        /// Font for application name on main form.
        /// </summary>
        public Font HeadlineFont
        {
            get { return _AppNameFont; }
        }

        /// <summary>
        /// Font for slide-in result window on main form (observed  & measured points).
        /// </summary>
        public Font ResultWindowFont
        {
            get { return _MultipleResultFont; }
        }

        /// <summary>
        /// Font for panels in setup screen.
        /// </summary>
        public Font SetupPanelFont
        {
            get { return _SetupPanelFont; }
        }

        /// <summary>
        /// Font for panels2 in setup screen.
        /// </summary>
        public Font SetupPanel2Font
        {
            get { return _SetupPanel2Font; }
        }

        /// <summary>
        /// Font for calculator screens.
        /// </summary>
        public Font CalculatorFont
        {
            get { return _CalculatorFont; }
        }

        /// <summary>
        /// Font for digit buttons in calculator screens.
        /// </summary>
        public Font CalculatorButtonDigitFont
        {
            get { return _CalculatorButtonDigitFont; }
        }

        /// <summary>
        /// Font for small buttons in calculator screens.
        /// </summary>
        public Font CalculatorButtonSmallFont
        {
            get { return _CalculatorButtonSmallFont; }
        }

        /// <summary>
        /// Font for big buttons in calculator screens.
        /// </summary>
        public Font CalculatorButtonBigFont
        {
            get { return _CalculatorButtonBigFont; }
        }

        /// <summary>
        /// Font for ruler measurements.
        /// </summary>
        public Font RulerFont
        {
            get { return _RulerFont; }
        }

        /// <summary>
        /// Small font for viefinder plot and plot screen.
        /// </summary>
        public Font PlotFontSmall
        {
            get { return _PlotFontSmall; }
        }

        /// <summary>
        /// Medium font for viefinder plot and plot screen.
        /// </summary>
        public Font PlotFontMedium
        {
            get { return _PlotFontMedium; }
        }

        /// <summary>
        /// Big font for viefinder plot and plot screen.
        /// </summary>
        public Font PlotFontBig
        {
            get { return _PlotFontBig; }
        }
		
        /// <summary>
        /// Font for redout in viewfinder.
        /// </summary>
        public Font ViewfinderFont
        {
            get { return _ViewfinderFont; }
        }

        /// <summary>
        /// Flag to enable/disable GSI Simulation.
        /// </summary>
        public bool GsiEnabled
        {
            get { return _GsiEnabled; }
            set { _GsiEnabled = value; }
        }

        /// <summary>
        /// GSI Port Name.
        /// </summary>
        public string GsiPortName
        {
            get { return _GsiPortName; }
            set { _GsiPortName = value; }
        }

        /// <summary>
        /// GSI Baud Rate.
        /// </summary>
        public int GsiBaudRate
        {
            get { return _GsiBaudRate; }
            set { _GsiBaudRate = value; }
        }

        /// <summary>
        /// GSI Parity.
        /// </summary>
        public Parity GsiParity
        {
            get { return _GsiParity; }
            set { _GsiParity = value; }
        }

        /// <summary>
        /// GSI Data Bits.
        /// </summary>
        public int GsiDataBits
        {
            get { return _GsiDataBits; }
            set { _GsiDataBits = value; }
        }

        /// <summary>
        /// GSI Stop Bits.
        /// </summary>
        public StopBits GsiStopBits
        {
            get { return _GsiStopBits; }
            set { _GsiStopBits = value; }
        }

        public Handshake GsiHandshake
        {
            get { return _GsiHandshake; }
            set { _GsiHandshake = value; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Saves the object to XML file.
        /// </summary>
        public void Save()
        {
                FileStream l_TargetStream;

                l_TargetStream = new FileStream(_SettingsFileName, FileMode.Create);
                try
                {
                    XmlSerializer l_Serializer = new XmlSerializer(typeof(CSystemSettings));
                    l_Serializer.Serialize(l_TargetStream, this);
                }
                finally
                {
                    l_TargetStream.Close();
                }
        }

        /// <summary>
        /// Loads the system configuration. Creates default setting if config file missing or corrupted.
        /// </summary>
        /// <param name="p_SettingsPath">Configuration path.</param>
        /// <returns>System configuration object.</returns>
        public static CSystemSettings LoadSettings(string p_SettingsPath)
        {
            CSystemSettings l_SystemSettings = null;
            _SettingsFileName = Path.Combine(p_SettingsPath, _FileName);

            if (File.Exists(_SettingsFileName) == true)
            {
                FileStream l_FileStream = new FileStream(_SettingsFileName, FileMode.Open);
                try
                {
                    XmlSerializer l_Serializer = new XmlSerializer(typeof(CSystemSettings));
                    XmlReaderSettings l_ReaderSettings = new XmlReaderSettings();
                    l_ReaderSettings.DtdProcessing = DtdProcessing.Ignore;
                    l_ReaderSettings.XmlResolver = null;
                    l_SystemSettings = (CSystemSettings)l_Serializer.Deserialize(XmlReader.Create(l_FileStream, l_ReaderSettings));

                    // Debug
                    l_SystemSettings.SetFonts(_DefaultFontFamily, _DefaultFontSizeBase);

                    return l_SystemSettings;
                }
                catch
                {
                    // create default settings
                }
                finally
                {
                    l_FileStream.Close();
                }
            }

            return l_SystemSettings ?? Create();
        }
        #endregion

        public void ToFactoryDefault()
        {
            _IPAddrEther = "192.168.87.81";
            _WlanChannel = 10;
            _EssidPrefix = "3DD_";
            _EssidPostfix = "_Chn";
            _IPAddrRNDIS = "192.168.86.81";
            _EnableCheckRndisIp = true;
            _EnableWlanActivation = true;
            _WlanInterface = string.Empty;
            _EnableSystemdiagnostics = true;
            _TcpCmdPort = 22222;
            _TcpEvtPort = _TcpCmdPort + 1;
            _UdpCmdPort = _TcpCmdPort;
            _TcpTimeoutMs = 5000;
            _UdpTimeoutMs = 200;
            _PeerID = "CyleNor-Sensor";
            _LevelMode = Convert.ToString('E');

            _SensorInitEnabled = true;
            this._RemoteControlKeyMapping = new CXmlSerializableDictionary<string, int>();
            this._RemoteControlKeyMapping.Add("Up", 1);
            this._RemoteControlKeyMapping.Add("Down", 2);
            this._RemoteControlKeyMapping.Add("Right", 3);
            this._RemoteControlKeyMapping.Add("Left", 4);
            this._RemoteControlKeyMapping.Add("Dist", 5);
            _ScreenSnapRadius = 3f;
            _SnapshotMaxAngleDifference = 0.008726646259971648;
            _CrossHairCircleDia = 20;
            _CrosshairOffsetTolerance = 20.0;
            _VindDiffToFactorySettingTolerance = 0.5;

            _BorderlessMainForm = false;
            _FontFamily = _DefaultFontFamily;
            _DateFormat = "yyyy/MM/dd";
            _TimerLongPressDelay = 1000;
            _TimerIconBlinkTime = 500;

            // List & Plot & Viewfinder
            _ListItemHeight = 40;
            _ListItemFontSize = 15.75f;

            _PlotFontSize = 15.75f;
            _PlotTextOffset = new Point(3, -25);
            _PlotSequenceSymbolDia = 16;
            _PlotActivePointDia = 8;
            _PlotPointDia = 4;
            _PlotReferenceHeightSymbolDia = 16;
            _PlotSecurePointDia = 8;
            _PlotSecurePointWidth = 12;
            _PlotSecurePointHeight = 16;

            _ViewfinderFontSize = 15.75f;
            _ViewfinderTextOffset = new Point(3, -25);
            _ViewfinderPointDia = 4;
            _ViewfinderActivePointDia = 8;

            _JoystickInnerRadius = 40;
            _JoystickSpeedCount = 10;
            _JoystickMinSpeed = 30;
            _JoystickMaxSpeed = 60;
            _EdgeFilterEnabled = true;
            _SnapshotFootFontSize = 20;

            // Developer Mode
            _ChangeFaceEnabled = false;
            _LongTimeTestEnabled = false;
            _LongTimeTestDistEnabled = true;
            _LongTimeTestSleep = 3000;
            this._LongTimeTestPoints = new List<PointF>();
            this._LongTimeTestPoints.Add(new PointF(0, (float)Math.PI / 2));
            this._LongTimeTestPoints.Add(new PointF((float)Math.PI / 3, (float)Math.PI / 4));

            _RulerLength = 0.3;
            _RulerMarkDistance = 0.15;
            _RulerTolerance = 0.01;

            _UnfoldDepth = 0.2;
            _ScanProjectionDepth = 0.05;
            _UnfoldOverwidth = 0.5;

            _GetImageIntervalMs = 100;
            _GetDataIntervalMs = 30000;

            _MotorStepWide = 0.0029088821;
            _MotorStepNormal = 0.0010181087;
            _MotorStepTele = 0.000290888209;
            _MotorStepSuper = 0.0000484813681;
            this._FixedSpeeds = new List<int>();
            this._FixedSpeeds.Add(5);
            this._FixedSpeeds.Add(14);
            this._FixedSpeeds.Add(15);
            this._FixedSpeeds.Add(16);
            this._FixedSpeeds.Add(40);
            this._FixedSpeeds.Add(99);

            _DatabaseFileExtension = "3dd";
            _TimeStampFormat = "yyMMdd";
            _ProjectFolderPrefix = "P";
            _MeasurementFilePrefix = "M";
            _FileIndexFormat = "000";

            _LastMeasurementFileName = String.Empty;
            _LastSPNumber = 0;

            _AutoscanMaxDeviation = 0.02;
            _AutoscanMinTolerance = 0.002;
            _AutoscanMaxIterations = 10;
            _AutoscanSimplifyLookAheads = new int[] { 4, 4, 3, 2 };
            _AutoscanSimplifyTolerances = new double[] { 0.001, 0.002, 0.003, 0.002, 0.003, 0.004, 0.004, 0.008, 0.010, 0.005, 0.010, 0.010 };

            _PointfinderMaxIterations = 10;

            this._ExportTypes = new CXmlSerializableDictionary<string, bool>();
            this._ExportTypes.Add("csv", true);
            this._ExportTypes.Add("txt", true);
            this._ExportTypes.Add("dxf", true);
            this._ExportTypes.Add("snapshots", true);

            _HatchDistanceArea = 3.0;
            _HatchDistanceVolume = 1.5;

            _DemoCounts = new CXmlSerializableDictionary<string, double>();
            _Licenses = new List<string>();
            _LastEquipmentNumber = -1;
            _LastSerialNumber = -1;

            _ProjectorMoveGridStep = 0.002;
            _ProjectorMoveGridStepFt = 0.005;
            _ProjectorMinGridSpacing = 0.02;
            _MaxDxfImportFileSize = 2097152;

            _FirstBoot = true;
            _CheckTouchScreen = false;
            _CheckTouchScreenTime = 30;
            _BatteryPowerOffLevel = 7;
            _QuitEnabled = false;

            _GsiEnabled = false;
            _GsiPortName = "COM2";
            _GsiBaudRate = 115200;
            _GsiParity = Parity.None;
            _GsiDataBits = 8;
            _GsiStopBits = StopBits.One;
            _GsiHandshake = Handshake.None;
        }

        #region private methods

        private static CSystemSettings Create()
        {
            CSystemSettings l_SystemSettings;

            l_SystemSettings = new CSystemSettings();

            // Set default components.
            l_SystemSettings.ToFactoryDefault();

            l_SystemSettings.Save();
            
			// Debug
            l_SystemSettings.SetFonts(_DefaultFontFamily, _DefaultFontSizeBase);

            return l_SystemSettings;
        }

        public static void GenerateFactorySettings(string p_Path)
        {
            _SettingsFileName = Path.Combine(p_Path, _FileName);
            
            CSystemSettings l_SystemSettings;

            l_SystemSettings = new CSystemSettings();

            // Set default components.
            l_SystemSettings.ToFactoryDefault();
            l_SystemSettings.Save();
            
        }

        private void ListFonts()
        {
            ILog l_Log;
            
            l_Log = LogManager.GetLogger("Platform");
            
            l_Log.Info("Available Fonts:");
            
            foreach (System.Drawing.FontFamily l_Family in System.Drawing.FontFamily.Families)
            {
                l_Log.Info("   " + l_Family.Name);
            }
        }

        public void SetFonts(string p_FontFamily, float p_FontSizeBase)
        {
            if (p_FontFamily != _FontFamily || p_FontSizeBase != _FontSizeBase)
            {
                // Update base values.
                _FontFamily = p_FontFamily;
                _FontSizeBase = p_FontSizeBase;
                _FontSizePlot = _FontSizeBase - 0.5f;

                // Update font sizes.
                _FontSizeCalculatorDigit = _FontSizeBase + 4f;
                _FontSizeCalculatorSmall = _FontSizeBase + 2f;
                _FontSizeCalculatorBig = _FontSizeBase + 12f;
                _FontSizeMenu = _FontSizeBase - 1.5f;
                _FontSizeRuler = _FontSizeBase - 1.5f;
                _FontSizeHeadline = _FontSizeBase + 10.5f;
                _FontSizeResultWindow = _FontSizeBase + 2f;
                _FontSizeFileManagerSummary = _FontSizeBase + 2f;
                _FontSizeFileManagerItemLabel = _FontSizeBase - 3f;
                _FontSizeDimension = _FontSizeBase + 6f;

                // Recreate fonts.
                InitFonts();
            }
        }

        private void InitFonts()
        {
            if (_MenuFont != null)
            {
                // Dispose fonts.
                _MenuFont.Dispose();
                _MenuFont = null;

                _MenuFontActive.Dispose();
                _MenuFontActive = null;

                _ListItemFont.Dispose();
                _ListItemFont = null;

                _ListTitleFont.Dispose();
                _ListTitleFont = null;

                _DimensionFont.Dispose();
                _DimensionFont = null;

                _ItemExplorerFont.Dispose();
                _ItemExplorerFont = null;

                _ItemLabelFont.Dispose();
                _ItemLabelFont = null;

                _PopupButtonFont.Dispose();
                _PopupButtonFont = null;

                _PopupContentFont.Dispose();
                _PopupContentFont = null;

                _PopupCaptionFont.Dispose();
                _PopupCaptionFont = null;

                _SingleResultFont.Dispose();
                _SingleResultFont = null;

                _MultipleResultFont.Dispose();
                _MultipleResultFont = null;

                _ClockFont.Dispose();
                _ClockFont = null;

                _StatusAngleFont.Dispose();
                _StatusAngleFont = null;

                _AppNameFont.Dispose();
                _AppNameFont = null;

                _CalculatorFont.Dispose();
                _CalculatorFont = null;

                _CalculatorButtonDigitFont.Dispose();
                _CalculatorButtonDigitFont = null;

                _CalculatorButtonSmallFont.Dispose();
                _CalculatorButtonSmallFont = null;

                _CalculatorButtonBigFont.Dispose();
                _CalculatorButtonBigFont = null;

                _SetupPanelFont.Dispose();
                _SetupPanelFont = null;

                _SetupPanel2Font.Dispose();
                _SetupPanel2Font = null;

                _RulerFont.Dispose();
                _RulerFont = null;

                _PlotFontSmall.Dispose();
                _PlotFontSmall = null;

                _PlotFontMedium.Dispose();
                _PlotFontMedium = null;

                _PlotFontBig.Dispose();
                _PlotFontBig = null;

                _ViewfinderFont.Dispose();
                _ViewfinderFont = null;
            }

            // Dimension indicators
            _DimensionFont = new Font(_FontFamily, _FontSizeDimension, FontStyle.Regular, GraphicsUnit.Point, 0);
            
            // Splash screen
            _AppNameFont = new Font(_FontFamily, _FontSizeHeadline, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Headline
            _SingleResultFont = new Font(_FontFamily, _FontSizeHeadline, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Results List
            _MultipleResultFont = new Font(_FontFamily, _FontSizeResultWindow, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Bottom Menu
            _MenuFont = new Font(_FontFamily, _FontSizeMenu, FontStyle.Regular, GraphicsUnit.Point, 0);
            _MenuFontActive = new Font(_FontFamily, _FontSizeMenu, FontStyle.Regular, GraphicsUnit.Point, 0);

            // File Manager List Items
            _ListItemFont = new Font(_FontFamily, _ListItemFontSize);

            _ListTitleFont = new Font(_ListItemFont, FontStyle.Bold);

            _ItemExplorerFont = new Font(_FontFamily, _FontSizeFileManagerSummary, FontStyle.Regular, GraphicsUnit.Point, 0);
            _ItemLabelFont = new Font(_FontFamily, _FontSizeFileManagerItemLabel, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Popup
            _PopupButtonFont = new Font(_FontFamily, _FontSizeBase, FontStyle.Regular, GraphicsUnit.Point, 0);
            _PopupContentFont = new Font(_FontFamily, _FontSizeBase, FontStyle.Regular, GraphicsUnit.Point, 0);
            _PopupCaptionFont = new Font(_FontFamily, _FontSizeBase, FontStyle.Bold, GraphicsUnit.Point, 0);

            // Calculator
            _CalculatorFont = new Font(_FontFamily, _FontSizeCalculatorDigit, FontStyle.Regular, GraphicsUnit.Point, 0);
            _CalculatorButtonDigitFont = new Font(_FontFamily, _FontSizeCalculatorDigit, FontStyle.Regular, GraphicsUnit.Point, 0);
            _CalculatorButtonSmallFont = new Font(_FontFamily, _FontSizeCalculatorSmall, FontStyle.Regular, GraphicsUnit.Point, 0);
            _CalculatorButtonBigFont = new Font(_FontFamily, _FontSizeCalculatorBig, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Setup panels
            _SetupPanelFont = new Font(_FontFamily, 22f, FontStyle.Regular, GraphicsUnit.Point, 0);
            _SetupPanel2Font = new Font(_FontFamily, 25f, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Ruler
            _RulerFont = new Font(_FontFamily, _FontSizeRuler, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Others
            _ClockFont = new Font(_FontFamily, _FontSizeBase, FontStyle.Regular, GraphicsUnit.Point, 0);
            _StatusAngleFont = new Font(_FontFamily, _FontSizeBase, FontStyle.Regular, GraphicsUnit.Point, 0);

            // Plot and Viewfinder
            _PlotFontSmall = new Font(_FontFamily, _FontSizePlot);
            _PlotFontMedium = new Font(_FontFamily, _FontSizePlot * 1.4f);
            _PlotFontBig = new Font(_FontFamily, _FontSizePlot * 2);
            
            _ViewfinderFont = new Font(_FontFamily, _ViewfinderFontSize);
        }
        #endregion

        private string GetValidIPAddress()
        {
            IPAddress l_Address = IPAddress.None;
            IPHostEntry l_HostEntry = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in l_HostEntry.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    l_Address = ip;
                    break;
                }
            }
            return l_Address.ToString();
        }

        /// <summary>
        /// Get the tolerance that defines how far points may be away from path (polygon) resulting from simplify algorithm.
        /// </summary>
        /// <param name="p_IntervalIndex">Coordinate update interval index to know which group of simiplify tolerance to use.</param>
        /// <param name="p_IterationCount">Iteration count in order to know which simplify tolerance value to use within one iteration group.</param>
        /// <returns>Simplify tolerance value.</returns>
        public double GetAutoscanSimplifyTolerance(int p_IntervalIndex, int p_IterationCount)
        {
            int l_Stride = _AutoscanSimplifyTolerances.Length / _AutoscanSimplifyLookAheads.Length;
            int l_I = Math.Min(p_IntervalIndex * l_Stride + p_IterationCount, _AutoscanSimplifyTolerances.Length - 1);
            return _AutoscanSimplifyTolerances[l_I];
        }

        /// <summary>
        /// Get number of points to look ahead when simplifying paths.
        /// </summary>
        /// <param name="p_IntervalIndex">Coordinate update interval index to know which group lookahead number to use.</param>
        /// <returns>Simplify tolerance value.</returns>
        public int GetAutoscanLookAheadCount(int p_IntervalIndex)
        {
            int l_I = Math.Min(p_IntervalIndex, _AutoscanSimplifyLookAheads.Length - 1);
            return _AutoscanSimplifyLookAheads[l_I];
        }

    }
}
