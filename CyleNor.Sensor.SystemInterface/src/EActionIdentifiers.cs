/*
 * Names the actions the system interface can request of a sensor: level and laser modes, incline,
 * angle and distance measurements, image control, motor positioning, power, channel connection,
 * value storage, calibration, face handling, calculations, status queries and platform setup.
 * Members take implicit values from 0 in declaration order, so inserting one renumbers every later
 * member.
 */
namespace CyleNor.Sensor.SystemInterface
{
	//-------------------------------------------------------------------
	// Enumerations
	//-------------------------------------------------------------------

	internal enum EActionIdentifiers
	{
		SetLevelMode,
		SetLaserMode,
		
		MeasureIncline,    
		MeasureRawIncline,
		
		MeasureAngle,
		MeasureRawAngle,
		
		MeasurePolar,    
		MeasureRawDistance,
		
		SetImageBrightness,
		SetImageZoom,
		SetImageMode,
		ImageCenter,
		ImageLevel,
		ImageSnap,
		
		SetPositionVelocity,
		SetPositionDirection,
		PositionRelative,
		PositionAbsolute,
		PositionGo,
		PositionStop,
		GetMotorStatus,
		
		PowerOff,
		
		SrvExec,
		
		ConnectCommandChannel,
		DisconnectCommandChannel,
		
		ConnectEventChannel,
		DisconnectEventChannel,  
		
		Ping,
		Pin,
		Puk,
    
		AnalyseCameraImage,

		GetValue,
		SetIntegerValue,
		SetDoubleValue,
		SetStringValue,
		SaveValues,

		SaveUserCalibration,
		ResetUserCalibration,

		ChangeFace,
		GetFace,
	
		CalcCollimation,
		CalcHeightIndex,
		CalcTiltAxis,
		
		GetTemperatures,
		GetBatteryState,
		
		InitialisePlatform,
		UninitialisePlatform,
		
		PingEventChannel

	}
}
