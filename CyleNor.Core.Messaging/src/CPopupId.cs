/*
 * Numeric popup identifiers, grouped by value range: errors below 1000, Flash in the 1000s, Advice
 * in the 2000s, Confirm in the 3000s, List in the 4000s, Data in the 5000s, Assistant in the
 * 6000s, Slider in the 7000s and GList in the 8000s. Across ranges the last three digits often
 * recur for one topic. For example, snap radius is 3060 and 7060, area and volume use 1210, 4210,
 * 5210, 6210 and 8210, and plumbing uses 750, 3750, 4750 and 6750. The fields are static but
 * neither const nor readonly, so code can reassign them at run time and they cannot serve as
 * switch case labels.
 */
namespace CyleNor.Core.Messaging {
  /// <summary>
  /// there are some special id's, others following them,
  /// but they are only used at special places
  /// </summary>
  public static class CPopupId {
    #region Error

    /// <summary>
    /// The 150s hold sensor range and workflow errors; the next topics start at 160 and 170 rather
    /// than continuing this sequence.
    /// </summary>
    public static uint Error_SensorDistanceRange = 150;
    public static uint Error_WorkflowConflict = 151;
    public static uint Error_SensorVerticalAngleRange = 152;

    public static uint Error_HiddenPoint = 160;
    public static uint Error_HiddenPointNotAllowed = 161;

    /// <summary>
    /// Connection errors start at 170; the connection-lost, WLAN and USB failures sit among the
    /// 950s instead.
    /// </summary>
    public static uint Error_SensorNotReadyForConnection = 170;
    public static uint Error_ConnectFailed = 171;

    /// <summary>
    /// The tilt-calibration errors in the 240s share their last digits with
    /// Advice_CalibrationFailed 2240, Confirm_AbortCalibration 3241, List_CalibrationVindexOptions
    /// 4240 and Assistant_CalibrateSensor 6240.
    /// </summary>
    public static uint Error_TiltCalibFailed = 240;
    public static uint Error_ToleranceExceeded = 241;
    public static uint Error_SensorHasMoved = 243;
    public static uint Error_TiltCalib3DDNotLevelled = 244; //18.7.19 

    public static uint Error_VerticalUnfoldLine = 300;

    public static uint Error_PointProjectionFailed = 350;

    /// <summary>
    /// Point errors step by five from 750 to 765, and each one matches a List id with the same last
    /// digits. For example, 755 pairs with List_DefineNewReferencePoint 4755 and 760 with
    /// List_DefineNewBasepoint 4760.
    /// </summary>
    public static uint Error_PointNotPlumbable = 750;
    public static uint Error_PointNotAdjustable = 755;
    public static uint Error_PointNotMeasureable = 760;
    public static uint Error_MeterMarkNotMeasureable = 765;

    /// <summary>
    /// Storage and file errors in the 800s share digits with Flash_PersistentDataDeleteSuccess
    /// 1800, the Advice 2800s, the Confirm 3800s, the Data 5800s and GList_ChooseExportLocation
    /// 8800.
    /// </summary>
    public static uint Error_ExportFailedDiskFull = 800; //16.2./4.2.15
    public static uint Error_ExportFailedMemoryStickFull = 801;
    public static uint Error_UsbStorage = 802;
    public static uint Error_ImportDxfFailed = 803;
    public static uint Error_SomeFileNotDeleted = 804; //5.11.14

    /// <summary>
    /// Sensor command and laser signal errors run from 900 to 904 without gaps.
    /// </summary>
    public static uint Error_SensorCommandFailed = 900;
    public static uint Error_SensorLaserLowSignal = 901;
    public static uint Error_SensorLaserHighSignal = 902;
    public static uint Error_SensorLaserHighBacklight = 903;
    public static uint Error_SensorLaserCoarse = 904;

    /// <summary>
    /// Compensator and connection errors run from 950 to 956; Confirm_ContinueUnleveled 3950 uses
    /// the same digits.
    /// </summary>
    public static uint Error_CompensatorSensorHasMoved = 950;
    public static uint Error_CompensatorTooMuchTilt = 951;
    public static uint Error_WlanConnectionFailed = 952;
    public static uint Error_UsbConnectionFailed = 953;
    public static uint Error_SensorConnectionLost = 954;
    public static uint Error_SensorTemperature = 955;
    public static uint Error_CompensatorUnstable = 956;

    /// <summary>
    /// These are the highest Error ids. Flash_Success already holds 1000, so a new Error id above
    /// 999 would collide with the Flash range.
    /// </summary>
    public static uint Error_SensorLevFailure = 998;
    public static uint Error_SensorFault = 999;
    #endregion Error

    #region Flash

    /// <summary>
    /// Flash ids run from 1000 to 1801 and are sub-grouped by hundreds: PIN and PUK failures at
    /// 1100, area and volume at 1210, autoscan at 1300, and data and folders at 1800.
    /// </summary>
    public static uint Flash_Success = 1000;

    public static uint Flash_SnapshotSuccess = 1002;

    public static uint Flash_PINFailure = 1100;
    public static uint Flash_PINMaxFailures = 1101;
    public static uint Flash_PUKFailure = 1102;
    public static uint Flash_PUKMaxFailures = 1103;

    public static uint Flash_AreaVolSuccess = 1210;

    /// <summary>
    /// Flash_AutoscanSuccess 1300 shares its last digits with List_ChooseScan 4300,
    /// Assistant_AutoscanStartPoint 6300, Slider_AutoscanSpacing 7300 and GList_DefineScanType
    /// 8300.
    /// </summary>
    public static uint Flash_AutoscanSuccess = 1300;
    public static uint Flash_ScanSpacingOutOfRange = 1301; //7.5.15

    public static uint Flash_PersistentDataDeleteSuccess = 1800; //10.6.13
    public static uint Flash_ProjectFolderFullname = 1801;
    #endregion Flash

    #region Advice

    /// <summary>
    /// Advice ids run from 2000 to 2999. The low 2000s and the 2020s cover startup, platform
    /// updates, demo mode, software version and license notices.
    /// </summary>
    public static uint Advice_InvalidShutdown = 2000; //24.2.14

    public static uint Advice_UpdatePlatformManual = 2001;
    public static uint Advice_UpdatePlatformAutomatic = 2002;
    public static uint Advice_WindowsLicenseRequired = 2003; //30.1.15

    public static uint Advice_DemoMode = 2020;
    public static uint Advice_DemoModeWarning = 2021;
    public static uint Advice_DemoModeEnd = 2022;

    public static uint Advice_SoftwareVersion = 2023;
    public static uint Advice_NoSoftwareVersionFound = 2024; //27.6.19

    public static uint Advice_NoNewLicensesFound = 2026; //24.6.19

    public static uint Advice_InvalidTextsFile = 2027; //3.7.19

    public static uint Advice_WorkingRange = 2100; //31.7.18

    public static uint Advice_DoubleLine = 2101; //8.12.14
    public static uint Advice_LineAlreadyExists = 2102; //20.5.15
    public static uint Advice_ControlUnitBatteryEmpty = 2103;

    /// <summary>
    /// Station securing and relocation advice runs from 2220 to 2224, matching the Confirm 3220s,
    /// List_StationCheckFailed 4220, Assistant_SecureStation 6220 and Slider_StationingAccuracy
    /// 7220.
    /// </summary>
    public static uint Advice_NoSecurePoints = 2220;
    public static uint Advice_RelocationCancelledByUser = 2221;
    public static uint Advice_RelocationSpRemoved = 2222;
    public static uint Advice_RelocationFailed = 2223;
    public static uint Advice_RelocationSuccess = 2224;

    /// <summary>
    /// Calibration outcome advice runs from 2240 to 2243, within the 240 calibration topic.
    /// </summary>
    public static uint Advice_CalibrationFailed = 2240;
    public static uint Advice_CalibrationDuration = 2241;
    public static uint Advice_CalibrationSuccessful = 2242;
    public static uint Advice_CalibrationCancelled = 2243;

    public static uint Advice_SelectErrorAndMeasure = 2300;
    public static uint Advice_WallRectangularFailed = 2301;
    public static uint Advice_InvalidOppositePoint = 2302;

    /// <summary>
    /// Grid and reference advice in the 2350s lines up with the Data grid entries from 5350, the
    /// ruler assistants from 6350 and the GList grid choices from 8351 to 8354.
    /// </summary>
    public static uint Advice_MoreReferencesNeeded = 2350;
    public static uint Advice_NoLastGridAvailable = 2351;
    public static uint Advice_MinimumGridDistance = 2352;
    public static uint Advice_NoDxfFiles = 2353; //3.1.15

    public static uint Advice_MaximumGridDistance = 2354; //5.5.15
    public static uint Advice_LineNotHorizontal = 2355; //22.1.15
		
		public static uint Advice_ToolKitDataUnsafed = 2750;

    /// <summary>
    /// File, folder and connection advice starts at 2800. Declaration order in this class does not
    /// follow numeric order, so check the whole class before choosing a free value.
    /// </summary>
    public static uint Advice_NotLicensedApp = 2800;
    public static uint Advice_PcConnectionActive = 2801; //18.11.14
    public static uint Advice_FolderRenamingFailedAlreadyExists = 2802; //2.12.14
    public static uint Advice_FolderCreationFailedAlreadyExists = 2803; //10.12.14
    public static uint Advice_FileAlreadyOpen = 2804; //26.12.14
    public static uint Advice_RenameFailedFileAlreadyExits = 2805; //29.12.14
    public static uint Advice_SaveFailedFileAlreadyExits = 2806; //2.3.15
    public static uint Advice_ImportFilesIgnored = 2807; //5.3.15
    /// <summary>
    /// Its value 2028 places this id in the 2020s license block, not among its 2800s neighbours.
    /// </summary>
    public static uint Advice_NoLicenseFileFound = 2028;
    public static uint Advice_SnapshotFolderNotRemoved = 2808; //8.6.15
    public static uint Advice_MassStorageDeviceNotFound = 2809; //16.6.15

    /// <summary>
    /// Sensor advice at 2954 and 2958 uses the same 950s digits as the compensator and sensor
    /// errors.
    /// </summary>
    public static uint Advice_SensorBatteryEmpty = 2954;

    public static uint Advice_LongTimeTestRunning = 2958;

    /// <summary>
    /// Advice_FileContent takes 2999, the last value of the Advice range.
    /// </summary>
    public static uint Advice_FileContent = 2999;

    #endregion Advice

    #region Confirm

    /// <summary>
    /// Confirm ids span 3000 to 3950, with power-off and quit at the start of the range.
    /// </summary>
    public static uint Confirm_PowerOff = 3000;
    public static uint Confirm_Quit = 3001;

    /// <summary>
    /// Settings confirmations sit in the 3020s. Confirm_StartChangeFirstPointCoordinate 3026 and
    /// Confirm_SaveFirstPointCoordinate 3027 belong here by value, although they are declared after
    /// the sketch block.
    /// </summary>
    public static uint Confirm_DemoMode = 3020;
    public static uint Confirm_CompensatorOff = 3021;
    public static uint Confirm_StartChangeSoftwareVersion = 3022;
    public static uint Confirm_StartTouchScreenCalibration = 3023;
    public static uint Confirm_InstallLanguages = 3024;
    public static uint Confirm_InstallPlatform = 3025;

    /// <summary>
    /// Uses the same last digits as Slider_SnapRadius 7060.
    /// </summary>
    public static uint Confirm_SnapRadius = 3060;

    public static uint Confirm_DeleteEmbeddedMeasurement = 3100;
    public static uint Confirm_CancelSequence = 3101;

    /// <summary>
    /// The sketch and file-closing confirmations at 3200, 3201 and 3205 pair by value with
    /// List_SaveMeasurementFile 4200 and List_CloseMeasurementFile 4205.
    /// </summary>
    public static uint Confirm_SketchWillClear = 3200;
    public static uint Confirm_KeepSketch = 3201;

    /// <summary>
    /// Confirm_Operation belongs by value to the opening block at 3003, whatever its position here.
    /// </summary>
    public static uint Confirm_Operation = 3003;
    public static uint Confirm_StartChangeFirstPointCoordinate = 3026;
    public static uint Confirm_SaveFirstPointCoordinate = 3027;

    public static uint Confirm_CloseWithoutSaving = 3205;

    /// <summary>
    /// Area and volume cancellations run from 3210 to 3212, in the 210 topic with
    /// Flash_AreaVolSuccess 1210 and List_ChooseAreVolMode 4210.
    /// </summary>
    public static uint Confirm_CloseArea = 3210;
    public static uint Confirm_CancelArea = 3211;
    public static uint Confirm_CancelVolume = 3212;

    /// <summary>
    /// Secure-point and station-cancel confirmations belong to the 220 station topic.
    /// </summary>
    public static uint Confirm_MoreSecurePoints = 3220;
    public static uint Confirm_MeasureSecurePoint = 3221;
    public static uint Confirm_AccuracyOkMeasureMore = 3222;
    public static uint Confirm_CancelStationSecure = 3224;
    public static uint Confirm_CancelStationCheck = 3225;
    public static uint Confirm_CancelStationRelocate = 3226;

    /// <summary>
    /// Calibration confirmations from 3241 belong to the 240 calibration topic.
    /// </summary>
    public static uint Confirm_AbortCalibration = 3241;
    public static uint Confirm_ResetAllCalibration = 3242;
    public static uint Confirm_AdviceTiltCalibProcede = 3243; //18.7.19
    public static uint Confirm_CancelCalibration = 3244;

    /// <summary>
    /// Reference height and scan confirmations start at 3300. Confirm_ReferenceHeight matches
    /// Data_ReferenceHeight 5300, and the scan deletions follow up to 3309.
    /// </summary>
    public static uint Confirm_ReferenceHeight = 3300;
    public static uint Confirm_CancelAutoscan = 3301;
    public static uint Confirm_ErrorFreeFurtherPoints = 3302;
    public static uint Confirm_ErrorReport = 3303;
    public static uint Confirm_ErrorReportFurtherPoints = 3304;
    public static uint Confirm_LineToRectangle = 3305; //22.1.15
    public static uint Confirm_DeleteLineOfScan = 3307; //29.4.15
    public static uint Confirm_RelocationOverwritesHeightRef = 3308; //3.5.15
    public static uint Confirm_DeletePointOfScan = 3309; //12.5.15

    public static uint Confirm_Enter_Value = 3353;

    /// <summary>
    /// This is the only Confirm id in the 750 plumbing topic.
    /// </summary>
    public static uint Confirm_RetryPlumbPoint = 3750;

    /// <summary>
    /// Storage, export, import and deletion confirmations run from 3800 to 3817 without gaps,
    /// alongside the 800 error and advice blocks.
    /// </summary>
    public static uint Confirm_MemoryNearlyFull = 3800;
    public static uint Confirm_MemoryFull = 3801;
    public static uint Confirm_DeleteSecurePoint = 3802;
    public static uint Confirm_ExportPhotos = 3803; //21.11.14
    public static uint Confirm_DeleteSnapshotFolder = 3804;
    public static uint Confirm_DeleteMeasurementWithSPs = 3805; //27.1.15
    public static uint Confirm_DeleteProjectFolderWithSPs = 3806; //27.1.15
    public static uint Confirm_ExportToSharedFolder = 3807; //10.3.15
    public static uint Confirm_ExportToMemoryStick = 3808; //10.3.15
    public static uint Confirm_ImportFromMemoryStick = 3809; //10.3.15
    public static uint Confirm_DeleteFile = 3810; //19.11.14
    public static uint Confirm_DeleteFolder = 3811; //19.11.14
    public static uint Confirm_DeleteAllFolders = 3812; //19.11.14
    public static uint Confirm_OverwriteFile = 3813; //8.12.14
    public static uint Confirm_MassStorageClearExport = 3814; //6.1.15
    public static uint Confirm_UsbShareClearExport = 3815; //10.3.15
    public static uint Confirm_MassStorageClearImport = 3816; //6.1.15
    public static uint Confirm_UsbShareClearImport = 3817; //10.3.15

    /// <summary>
    /// This is the highest Confirm id, in the 950 compensator topic of Error_CompensatorTooMuchTilt
    /// 951.
    /// </summary>
    public static uint Confirm_ContinueUnleveled = 3950;
    #endregion Confirm

    #region List

    /// <summary>
    /// List ids span 4051 to 4770 and mostly share their last digits with the matching Confirm,
    /// Data or Assistant topic.
    /// </summary>
    public static uint List_SensorTurn = 4051;
    public static uint List_ChoosePoint = 4060;

    public static uint List_DistoClear = 4100;

    public static uint List_SaveMeasurementFile = 4200;
    public static uint List_CloseMeasurementFile = 4205;

    public static uint List_ChooseAreVolMode = 4210;
    public static uint List_ChooseHeightDef = 4211;

    /// <summary>
    /// Station check outcomes at 4220 and 4221 belong to the 220 station topic.
    /// </summary>
    public static uint List_StationCheckFailed = 4220;
    public static uint List_StationOffTolerance = 4221;

    public static uint List_CalibrationVindexOptions = 4240;
    public static uint List_CalibrationCrosshairOptions = 4241;

    /// <summary>
    /// Scan lists run from 4300 to 4304, then 4310 follows for the project manager.
    /// </summary>
    public static uint List_ChooseScan = 4300;
    public static uint List_ChooseScanPosition = 4301;
    public static uint List_ChooseScanDirHor = 4302;
    public static uint List_ChooseScanDirVert = 4303;
    public static uint List_ScanBreak = 4304;

    public static uint List_ProjectManagerClear = 4310; //12.1.16

    /// <summary>
    /// Define-new lists for plumbing step by five from 4750 to 4770, although the source order puts
    /// 4760 before 4755. Each pairs with an Assistant_Plumb id, such as Assistant_TargetBasepoint
    /// 6760.
    /// </summary>
    public static uint List_DefineNewPointToPlumb = 4750; //16.12.14
    public static uint List_DefineNewBasepoint = 4760; //16.12.14
    public static uint List_DefineNewReferencePoint = 4755; //16.12.14
    public static uint List_DefineNewReferenceHeight = 4765; //16.12.14
    public static uint List_DefineNewReferenceLine = 4770; //3.2.15
    #endregion List

    #region Data

    /// <summary>
    /// Data ids span 5003 to 5803, with PIN, PUK, date, time and welcome text at the start of the
    /// range.
    /// </summary>
    public static uint Data_EnterPin = 5003;
    public static uint Data_EnterPuk = 5004;
    public static uint Data_SetDate = 5005;
    public static uint Data_SetTime = 5006;
    public static uint Data_WelcomeText = 5007;

    /// <summary>
    /// License entry and first-point coordinates sit in the 5020s, the same digits as the settings
    /// confirmations from 3020 to 3027.
    /// </summary>
    public static uint Data_EnterLicense = 5020;

    public static uint Data_FirstPointEast = 5021;
    public static uint Data_FirstPointNorth = 5022;
    public static uint Data_FirstPointHeight = 5023;

    /// <summary>
    /// Numeric entries for rulers, turn angle, volume and reference height; the 5300s add CAD line
    /// and point-shift values.
    /// </summary>
    public static uint Data_CustomRulerLength = 5050;
    public static uint Data_TurnAngle = 5100;
    public static uint Data_VolumeHeight = 5210;
    public static uint Data_ReferenceHeight = 5300;
    public static uint Data_CircleDiameter = 5301;//12.11.14 
    public static uint Data_CadLineLength = 5302; //24.11.14
    public static uint Data_CadPointShiftLength = 5303;//24.11.14
    public static uint Data_CadPointShiftAngle = 5304;//15.12.14
    public static uint Data_CadPointShiftOffset = 5305;//18.3.15
    public static uint Data_UserDefinedScanInterval = 5306;//13.5.15
    /// <summary>
    /// Grid entries start at 5350, matching the 2350s grid advice and the 6350s ruler assistants.
    /// </summary>
    public static uint Data_Grid_Dx = 5350;
    public static uint Data_Grid_Dy = 5351;
    public static uint Data_AlignerDistance = 5352;
    public static uint Data_Grid_DxSpaces = 5353;
    public static uint Data_Grid_DySpaces = 5354;
    public static uint Data_Spaceing_2ndAxis = 5355;//6.2.15
    /// <summary>
    /// Plumb-topic entries at 5760, 5765 and 5770 match Assistant_TargetBasepoint 6760,
    /// Assistant_MeterMarkTargetReference 6765 and Assistant_ParallelMeasureReferenceLine 6770.
    /// </summary>
    public static uint Data_ComfortTargetingHorDelta = 5760;
    public static uint Data_ComfortTargetingVertDelta = 5761;
    public static uint Data_MeterMarkReferenceHeight = 5765;
    public static uint Data_MeterMarkDesiredHeight = 5766;
    public static uint Data_ParallelDistance = 5770;

    /// <summary>
    /// Project folder and file name entries run from 5800 to 5803, in the 800 storage topic.
    /// </summary>
    public static uint Data_NewProjectFolder = 5800;
    public static uint Data_ProjectFolderRename = 5801;
    public static uint Data_EnterFileName = 5802;
    public static uint Data_FileInfoEdit = 5803;

    #endregion Data

    #region Assistant

    #region Assistant_Feature

    /// <summary>
    /// Assistant ids span 6050 to 6776 and are split below into feature, calibration, ruler and
    /// plumb groups.
    /// </summary>
    public static uint Assistant_HiddenPointFirstMark = 6050;
    public static uint Assistant_HiddenPointSecondMark = 6051;

    public static uint Assistant_CustomRulerOffset = 6052;
    public static uint Assistant_CustomRulerFirstMark = 6053; //1.10.14
    public static uint Assistant_CustomRulerSecondMark = 6054; //8.7.14

    public static uint Assistant_BaseLine = 6101; //13.2.15

    public static uint Assistant_VolumeHeight = 6210;

    public static uint Assistant_SecureStation = 6220;
    public static uint Assistant_StationCheckRelocation = 6221;
    public static uint Assistant_StationCheckFineTarget = 6222; //14.11.14

    /// <summary>
    /// Scan, surface and point-shift assistants run from 6300 to 6316, sharing the 300 scan topic
    /// with List_ChooseScan 4300 and GList_DefineScanType 8300.
    /// </summary>
    public static uint Assistant_AutoscanStartPoint = 6300;
    public static uint Assistant_AutoscanAnyPoint = 6302; //9.4.15
    public static uint Assistant_AdditionalScanPointVert = 6303; //9.4.15
    public static uint Assistant_AdditionalScanPointHor = 6304;
    public static uint Assistant_AutoscanHorEndPoint = 6305;
    public static uint Assistant_AutoscanVertEndPoint = 6306;
    public static uint Assistant_MeasureHorSurface = 6307;
    public static uint Assistant_MeasureVertSurface = 6308;
    public static uint Assistant_MeasureSlopeSurface = 6309;
    public static uint Assistant_Intersection = 6310;//7.5.16
    public static uint Assistant_PointShiftLength = 6311; //3.2.15
    public static uint Assistant_PointShiftAngle = 6312; //3.2.15
    public static uint Assistant_PointShiftOffset = 6313; //3.2.15
    public static uint Assistant_FootingPoint = 6314; //4.3.15
    public static uint Assistant_StartPointSlopeScan = 6315;
    public static uint Assistant_EndPointSlopeScan = 6316;
    #endregion Assistant_Feature

    #region Assistant_Calib

    /// <summary>
    /// Calibration assistants in the 6240s belong to the 240 topic of the tilt-calibration errors.
    /// </summary>
    public static uint Assistant_CalibrateSensor = 6240;
    public static uint Assistant_CalibrateSensorSAECrosshair = 6241;//16.3.6
    public static uint Assistant_CalibrateSensorHATFace1 = 6242;
    public static uint Assistant_CalibrateSensorHATFace2 = 6242;
    #endregion Assistant_Calib

    #region Assistant_Ruler

    /// <summary>
    /// Grid polygon and reference-point assistants run from 6350 to 6359 without gaps.
    /// </summary>
    public static uint Assistant_DefineSlopeGridPolygon = 6350;
    public static uint Assistant_MeasureExistingGridPoints = 6351;
    public static uint Assistant_Measure3rdExistingGridPoint = 6352;
    public static uint Assistant_SelectGridPointAndPressDist = 6353; //16.12.14
    public static uint Assistant_FurtherReferencePointsSlope = 6354; //3.3.15
    public static uint Assistant_StartAligner = 6355; //24.11.14
    public static uint Assistant_DefineHorizontalGridPolygon = 6356;
    public static uint Assistant_DefineVerticalGridPolygon = 6357;
    public static uint Assistant_FurtherReferencePointsHorizontal = 6358; //1.12.14
    public static uint Assistant_FurtherReferencePointsVertical = 6359;
    #endregion Assistant_Ruler

    #region Assistant_Plumb

    /// <summary>
    /// Plumbing assistants run from 6750 to 6776, covering the five-step topics 750, 755, 760, 765
    /// and 770, plus 775 and 776 for height tracking.
    /// </summary>
    public static uint Assistant_TargetPointToPlumb = 6750;
    public static uint Assistant_TargetExpectedPlumbingPoint = 6751;
    public static uint Assistant_TargetReferencepoint = 6755;
    public static uint Assistant_RotateSensorAndDist = 6756;
    public static uint Assistant_TargetBasepoint = 6760;
    public static uint Assistant_MeterMarkTargetReference = 6765;
    public static uint Assistant_MeterMarkTargetWall = 6766;
    public static uint Assistant_ParallelMeasureReferenceLine = 6770;
    public static uint Assistant_ParallelMeasureExpectedPoint = 6771;
    public static uint Assistant_HeightTrackingMeasureReference = 6775;
    public static uint Assistant_HeightTrackingMeasureTargetPoint = 6776;

    #endregion Assistant_Plumb

    #endregion Assistant

    #region Slider

    /// <summary>
    /// Slider ids span 7000 to 7301; Slider_SnapRadius 7060 matches Confirm_SnapRadius 3060.
    /// </summary>
    public static uint Slider_ZoomPlotSection = 7000;
    public static uint Slider_WlanChannel = 7020;
    public static uint Slider_Brightness = 7050;
    public static uint Slider_SnapRadius = 7060;

    public static uint Slider_StationingAccuracy = 7220;

    /// <summary>
    /// Spacing sliders for autoscan and surface scan belong to the 300 scan topic.
    /// </summary>
    public static uint Slider_AutoscanSpacing = 7300;
    public static uint Slider_SurfacescanSpacing = 7301;

    #endregion Slider

    #region GList

    /// <summary>
    /// GList ids span 8050 to 8800.
    /// </summary>
    public static uint GList_OffsetPointMode = 8050;

    public static uint GList_ChooseAreVolMode = 8210;

    /// <summary>
    /// Scan type, orientation and direction choices run from 8300 to 8307 without gaps.
    /// </summary>
    public static uint GList_DefineScanType = 8300;
    public static uint GList_DefineVertScanOrientation = 8301;
    public static uint GList_DefineHorScanDirection = 8302;
    public static uint GList_DefineVertScanDirection = 8303;
    public static uint GList_DefineSurfaceScanOrientation = 8304;
    public static uint GList_DefineLineOrSurfaceScan = 8305;
    public static uint GList_DefineLineScan = 8306;
    public static uint GList_DefineSurfaceScan = 8307;

    /// <summary>
    /// Grid shift, projection and plane choices start at 8351, in the 350 grid topic.
    /// </summary>
    public static uint GList_ChooseGridShiftNormal = 8351;
    public static uint GList_ChooseGridShiftNormalVertical = 8352;
    public static uint GList_ChooseProjMode = 8353;
    public static uint GList_ChoosePlaneOrientation = 8354;

    #region Project Manager

    /// <summary>
    /// The export location choice belongs to the 800 storage topic, next to
    /// Confirm_ExportToSharedFolder 3807 and Confirm_ExportToMemoryStick 3808.
    /// </summary>
    public static uint GList_ChooseExportLocation = 8800; //19.11.14
    #endregion Project Manager

    #endregion GList
  }
}
