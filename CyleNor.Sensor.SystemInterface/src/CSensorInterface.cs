/*
 * Exposes a sensor device as an asynchronous subsystem, where each public request method wraps its
 * arguments in a command object bound to the inherited _Implementation and returns a sync object
 * the caller can wait on. Commands take one of two routes: base.Execute, or ExecuteSensorCommand,
 * which takes the command's result sync object and queues the command on the implementation's
 * normal queue. Replies from the device come back through SetResponse into the implementation's
 * command interpreter. Unsolicited device events arrive through the internal Notify methods, which
 * invoke the four private delegate fields behind the public events. InitInstance must run before
 * any command or response, because it creates _Implementation and the live image, and ExitInstance
 * undoes it.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	public class CSensorInterface : Subsystem, ISensor, ISensorEvents
	{
		#region Suchbare Events fuer SystemInterface
		#region Events
		/// <summary>
		/// Backing delegates for the four public events; each stays null until a handler is
		/// attached, which is why every Notify method checks for null before invoking.
		/// </summary>
		private HardwareInterface.EventReceivedHandler m_BatteryStateChanged;
		private HardwareInterface.EventReceivedHandler m_RemoteControlKeyPressed;
		private HardwareInterface.EventReceivedHandler m_InclinationPlaneChanged;
		private HardwareInterface.EventReceivedHandler m_SystemMessageReceived;
		#endregion Events

		#region Add Event Accessors
		/// <summary>
		/// Explicit accessors keep the delegate in a private field so the internal Notify methods
		/// can invoke it; removing a handler that was never added leaves the field unchanged, and
		/// removing the last one sets it back to null.
		/// </summary>
		public event HardwareInterface.EventReceivedHandler BatteryStateChanged
		{
			add	{ m_BatteryStateChanged += value; }
			remove { m_BatteryStateChanged -= value; }
		}

		public event HardwareInterface.EventReceivedHandler RemoteControlKeyPressed
		{
			add	{ m_RemoteControlKeyPressed += value;	}
			remove { m_RemoteControlKeyPressed -= value; }
		}

		public event HardwareInterface.EventReceivedHandler InclinationPlaneChanged
		{
			add	{ m_InclinationPlaneChanged += value;	}
			remove { m_InclinationPlaneChanged -= value; }
		}

		public event HardwareInterface.EventReceivedHandler SystemMessageReceived
		{
			add	{ m_SystemMessageReceived += value; }
			remove { m_SystemMessageReceived -= value; }
		}
		#endregion Add Event Accessors
		#endregion Suchbare Events fuer SystemInterface

		#region public types
		/// <summary>
		/// SensorData and AccessibleSensorData return the same object: outside callers see only the
		/// ISensorData interface, while code in this assembly gets the concrete CSensorData.
		/// </summary>
		public ISensorData	SensorData	{ get { return _SensorData; } }
		internal CSensorData AccessibleSensorData { get { return _SensorData; } }
		/// <summary>
		/// Created once in the constructor, so the same instance is available for the whole object
		/// lifetime, even before InitInstance and after ExitInstance.
		/// </summary>
		private readonly CSensorData	_SensorData;
		#endregion public types

		#region member fields
		/// <summary>
		/// Null until InitInstance creates it and null again after ExitInstance, so LiveImage
		/// returns null outside that window.
		/// </summary>
		private CLiveImage _LiveImage;

		public ILiveImage LiveImage { get { return _LiveImage; } }
		#endregion member fields

		#region Constructors
		/// <summary>
		/// Public entry point that supplies an empty instance info string to the private
		/// constructor.
		/// </summary>
		public CSensorInterface(String p_SubsystemID)
			: this(p_SubsystemID, String.Empty)
		{ }

		private CSensorInterface(String p_SubsystemID, String p_InstanceInfo)
			: base(p_SubsystemID, p_InstanceInfo)
		{
			this._SensorData = new CSensorData();
		}
		#endregion Constructors

		#region Subsystem InitInstance, ExitInstance
		/// <summary>
		/// Error message tables are registered first, then the implementation and live image are
		/// created, and base.InitInstance is called last, so all of them already exist when the
		/// base runs.
		/// </summary>
		public override void InitInstance()
		{
			CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);
			CExceptionManager.Instance.RegisterTable(EventInterface.CInternalErrorMessageTable.Instance);

			// The implementation receives a back-reference to this interface.
			this._Implementation = new CSensorImplementation(this);
			_LiveImage = new CLiveImage();
			base.InitInstance();
		}

		/// <summary>
		/// Reverses InitInstance: the base shuts down first, then the live image is disposed and
		/// cleared, and the two tables are unregistered in the reverse of their registration order.
		/// InitInstance must have run first, otherwise _LiveImage is null and Dispose throws
		/// NullReferenceException.
		/// </summary>
		public override void ExitInstance()
		{
			base.ExitInstance();
			_LiveImage.Dispose();
			_LiveImage = null;
			CExceptionManager.Instance.UnregisterTable(EventInterface.CInternalErrorMessageTable.Instance);
			CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
		}
		#endregion Subsystem InitInstance, ExitInstance

		#region Subsystem Commands
		/// <summary>
		/// Connect, Disconnect, Ping, PowerOff and CalcCollimation go through base.Execute and
		/// return the untyped SyncObject unchanged.
		/// </summary>
		public SyncObject Connect(ENetworkAccess p_NetworkAccess)
		{
			return base.Execute(new CCommandConnect(this._Implementation, p_NetworkAccess));
		}

		public SyncObject Disconnect()
		{
			return base.Execute(new CCommandDisconnect(_Implementation));
		}
        /// <summary>
        /// Commands routed through base.Execute are cast to SyncObject&lt;IResponse&gt;; the cast
        /// is checked at run time and throws InvalidCastException if the returned object is not of
        /// that type.
        /// </summary>
        public SyncObject<IResponse> AnalyseCameraImage(int p_Mode)
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandAnalyseCameraImage(_Implementation, p_Mode));
		}

		public SyncObject Ping()
		{
			return base.Execute(new CCommandPing(_Implementation));
		}

		/// <summary>
		/// Pin, Puk and most measuring and positioning commands bypass base.Execute and go through
		/// ExecuteSensorCommand to the implementation's normal queue.
		/// </summary>
		public SyncObject<IResponse> Pin(EPinAction p_Action, int p_Pin)
		{
			return ExecuteSensorCommand(new CCommandPin(_Implementation, p_Action, p_Pin));
		}

		public SyncObject<IResponse> Puk(EPukAction p_Action, int p_Puk)
		{
			return ExecuteSensorCommand(new CCommandPuk(_Implementation, p_Action, p_Puk));
		}

        public SyncObject<IResponse> ChangeFace()
        {
            return (SyncObject<IResponse>)base.Execute(new CCommandChangeFace(_Implementation));
        }

        public SyncObject<IResponse> GetFace()
        {
            return (SyncObject<IResponse>)base.Execute(new CCommandGetFace(_Implementation));
        }

		public SyncObject<IResponse> GetValue(EDataIdentifier p_Id)
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandGetValue(_Implementation, p_Id));
		}

        public SyncObject<IResponse> ImageCenter()
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandImageCenter(_Implementation));
		}

        public SyncObject<IResponse> ImageLevel(EImageResolution p_Resolution)
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandImageLevel(_Implementation, p_Resolution));
		}

        public SyncObject<IResponse> ImageSnap(EImageResolution p_Resolution)
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandImageSnap(_Implementation, p_Resolution));
		}

		public SyncObject<IResponse> MeasureAngle()
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandMeasureAngle(_Implementation));
		}

		public SyncObject<IResponse> MeasureRawAngle()
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandMeasureAngleRaw(_Implementation));
		}

		public SyncObject<IResponse> MeasurePolar()
		{
			return ExecuteSensorCommand(new CCommandMeasurePolar(_Implementation));
		}

		public SyncObject<IResponse> MeasureRawDistance()
		{
			return ExecuteSensorCommand(new CCommandMeasureRawDistance(_Implementation));
		}

		public SyncObject<IResponse> SetLevelMode(ELevelMode p_LevelMode)
		{
			return ExecuteSensorCommand(new CCommandSetLevelMode(_Implementation, p_LevelMode));
		}

		public SyncObject<IResponse> SetLaserMode(ELaserMode p_LaserMode)
		{
			return ExecuteSensorCommand(new CCommandSetLaserMode(_Implementation, p_LaserMode));
		}

		/// <summary>
		/// Uses the image interval from the configured system settings as the period, so callers
		/// that do not care about timing get the configured default.
		/// </summary>
		public SyncObject<IResponse> SetImageMode(EImageMode p_ImageMode)
		{
			return this.SetImageMode(p_ImageMode,
																CConfiguration.Instance.SystemSettings.GetImageInterval);
		}

		/// <summary>
		/// The period is written to the implementation immediately, before the command is queued,
		/// so it takes effect even if the command later fails, and a later call overwrites it. For
		/// example, SetImageMode(mode, 200) sets ImagePeriod to 200 and then queues the mode
		/// change. The cast relies on InitInstance having assigned a CSensorImplementation.
		/// </summary>
		public SyncObject<IResponse> SetImageMode(EImageMode p_ImageMode, int p_ImagePeriodMs)
		{
			CSensorImplementation l_SensorImpl = ((CSensorImplementation)_Implementation);
			l_SensorImpl.ImagePeriod = p_ImagePeriodMs;
			return ExecuteSensorCommand(new CCommandSetImageMode(_Implementation, p_ImageMode));
		}

		public SyncObject<IResponse> SetPositionVelocity(EPositionAxis p_Axis, Int32 p_Velocity)
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandSetPositionVelocity(_Implementation, p_Axis, p_Velocity));
		}

        public SyncObject<IResponse> SetPositionDirection(EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            return (SyncObject<IResponse>)base.Execute(new CCommandSetPositionDirection(_Implementation, p_Axis, p_Direction));
        }

		public SyncObject<IResponse> PositionGo(EPositionAxis p_Axis)
		{
			return ExecuteSensorCommand(new CCommandPositionGo(_Implementation, p_Axis));
		}

		public SyncObject<IResponse> PositionAccelerate(EPositionAxis p_Axis, Int32 p_Velocity, EPositionDirection p_Direction)
		{
			return ExecuteSensorCommand(new CCommandPositionAccelerate(_Implementation, p_Axis, p_Velocity, p_Direction));
		}

		public SyncObject<IResponse> PositionStop(EPositionAxis p_Axis)
		{
			return ExecuteSensorCommand(new CCommandPositionStop(_Implementation, p_Axis));
		}

		public SyncObject<IResponse> GetMotorStatus(EPositionAxis p_Axis)
		{
			return ExecuteSensorCommand(new CCommandGetMotorStatus(_Implementation, p_Axis));
		}


		/// <summary>
		/// The plain and Ni variants pass the same angle to the same command; the only difference
		/// is EPositionAngle.Corrected here versus NotCorrected in the Ni variant.
		/// </summary>
		public SyncObject<IResponse> PositionAbsolute(EPositionAxis p_Axis, double p_Angle)
		{
			return ExecuteSensorCommand(new CCommandPositionAbsolute(_Implementation, p_Axis,
																															 p_Angle,
																															 EPositionAngle.Corrected));
		}

		public SyncObject<IResponse> PositionAbsoluteNi(EPositionAxis p_Axis, double p_NiAngle)
		{
			return ExecuteSensorCommand(new CCommandPositionAbsolute(_Implementation, p_Axis,
																															 p_NiAngle,
																															 EPositionAngle.NotCorrected));
		}

		/// <summary>
		/// Moves both angles in a single HzV command instead of issuing one command per axis.
		/// </summary>
		public SyncObject<IResponse> PositionAbsolute(double p_Hz, double p_V)
		{
			return ExecuteSensorCommand(new CCommandPositionAbsoluteHzV(_Implementation, p_Hz, p_V,
																															 EPositionAngle.Corrected));
		}

		public SyncObject<IResponse> PositionAbsoluteNi(double p_NiHz, double p_NiV)
		{
			return ExecuteSensorCommand(new CCommandPositionAbsoluteHzV(_Implementation, p_NiHz, p_NiV,
																															 EPositionAngle.NotCorrected));
		}

		/// <summary>
		/// Relative moves mirror the absolute ones: a per-axis form and an Hz/V pair, each in a
		/// corrected and a not-corrected variant.
		/// </summary>
		public SyncObject<IResponse> PositionRelative(EPositionAxis p_Axis, double p_Angle)
		{
			return ExecuteSensorCommand(new CCommandPositionRelative(_Implementation, p_Axis, p_Angle,
															EPositionAngle.Corrected));
		}

		public SyncObject<IResponse> PositionRelativeNi(EPositionAxis p_Axis, double p_NiAngle)
		{
			return ExecuteSensorCommand(new CCommandPositionRelative(_Implementation, p_Axis, p_NiAngle,
																											  EPositionAngle.NotCorrected));
		}

		public SyncObject<IResponse> PositionRelative(double p_Hz, double p_V)
		{
			return ExecuteSensorCommand(new CCommandPositionRelativeHzV(_Implementation, p_Hz, p_V,
															EPositionAngle.Corrected));
		}

		public SyncObject<IResponse> PositionRelativeNi(double p_NiHz, double p_NiV)
		{
			return ExecuteSensorCommand(new CCommandPositionRelativeHzV(_Implementation, p_NiHz, p_NiV,
																											  EPositionAngle.NotCorrected));
		}


		public SyncObject<IResponse> SetImageZoom(EImageZoom p_ImageZoom)
		{
			return ExecuteSensorCommand(new CCommandSetImageZoom(_Implementation, p_ImageZoom));
		}

		public SyncObject<IResponse> SetImageBrightness(EImageBrightness p_ImageBrightness)
		{
			return ExecuteSensorCommand(new CCommandSetImageBrightness(_Implementation, p_ImageBrightness));
		}
		#endregion Subsystem Commands

		#region Commands called by the Service Layer for Handling Responses from the Sensor
		/// <summary>
		/// The service layer delivers raw reply strings here, and they are passed unchanged to the
		/// command interpreter. This requires InitInstance to have created the implementation.
		/// </summary>
		internal void SetResponse(String p_Response)
		{
			CSensorImplementation l_SensorImpl = ((CSensorImplementation)_Implementation);
			l_SensorImpl.CommandInterpreter.SetResponse(p_Response);
		}
		#endregion Commands called by the Service Layer for Handling Responses from the Sensor
		#region Use Case: GeTi Inclination Sensor
		#region Subsystem Commands
        /// <summary>
        /// Inclination commands use the same normal queue as the other sensor commands.
        /// </summary>
        public SyncObject<IResponse> MeasureIncline()
        {
            return ExecuteSensorCommand(new CCommandMeasureIncline(_Implementation));
        }

        public SyncObject<IResponse> MeasureRawIncline(EMeasureRawInclineMode p_Mode)
        {
            return ExecuteSensorCommand(new CCommandMeasureRawIncline(_Implementation, p_Mode));
        }
		#endregion Subsystem Commands
		#endregion Use Case: GeTi Inclination Sensor
		#region Use Case: Power Off
		#region Subsystem Commands
		public SyncObject PowerOff()
		{
			return base.Execute(new CCommandPowerOff(_Implementation));
		}
		#endregion Subsystem Commands
		#endregion Use Case: Power Off
		#region Use Case: Srv Exec
		#region Subsystem Commands
		/// <summary>
		/// The command string is passed through as given; no checking happens here.
		/// </summary>
		public SyncObject<IResponse> SrvExec(String p_Command)
		{
			return ExecuteSensorCommand(new CCommandSrvExec(_Implementation, p_Command));
		}
		#endregion Subsystem Commands
		#endregion Use Case: Srv Exec
		#region Use Cases: Macro Change Values and Adaptation and Calibration
		#region Subsystem Commands
		/// <summary>
		/// T is not constrained, and the value is handed to CCommandSetValue&lt;T&gt; as typed by
		/// the caller.
		/// </summary>
		public SyncObject<IResponse> SetValue<T>(EDataIdentifier p_Id, T p_Value)
		{
			return ExecuteSensorCommand(new CCommandSetValue<T>(_Implementation, p_Id, p_Value));
		}

		public SyncObject<IResponse> SaveValues(ESensorSubsystem p_Subsystem)
		{
			return ExecuteSensorCommand(new CCommandSaveValues(_Implementation, p_Subsystem));
		}

		public SyncObject<IResponse> SaveUserCalibration(ESensorSubsystem p_Subsystem)
		{
			return ExecuteSensorCommand(new CCommandSaveUserCalibration(_Implementation, p_Subsystem));
		}

		public SyncObject<IResponse> ResetUserCalibration(ESensorSubsystem p_Subsystem)
		{
			return ExecuteSensorCommand(new CCommandResetUserCalibration(_Implementation, p_Subsystem));
		}

		/// <summary>
		/// Unlike CalcHeightIndex and CalcTiltAxis, collimation goes through base.Execute and
		/// returns an untyped SyncObject.
		/// </summary>
		public SyncObject CalcCollimation(double p_RawHz, double p_RawV, double p_RawHz2, double p_CollTk)
		{
			return base.Execute(new CCommandCalcCollimation(_Implementation, p_RawHz, p_RawV, p_RawHz2, p_CollTk));
		}

		public SyncObject<IResponse> CalcHeightIndex(double p_RawV, double p_RawV2, double p_VIndTk)
		{
			return ExecuteSensorCommand(new CCommandCalcHeightIndex(_Implementation, p_RawV, p_RawV2, p_VIndTk));
		}

		public SyncObject<IResponse> CalcTiltAxis(double p_RawHz, double p_V, double p_RawHz2, double p_V2, double p_Coll20, double p_CollTk)
		{
			return ExecuteSensorCommand(new CCommandCalcTiltAxis(_Implementation, p_RawHz, p_V, p_RawHz2, p_V2, p_Coll20, p_CollTk));
		}
		#endregion Subsystem Commands
		#endregion Use Cases: Macro Change Values and Adaptation and Calibration

		#region Use Case: Get Temperatures
		#region Subsystem Commands
		public SyncObject<IResponse> GetTemperatures()
		{
			return ExecuteSensorCommand(new CCommandGetTemperatures(_Implementation));
		}
		#endregion Subsystem Commands
		#endregion Use Case: Get Temperatures

		#region Use Case: Get Battery State
		#region Subsystem Commands
		/// <summary>
		/// Battery state can also arrive unsolicited through NotifyBatteryStateChanged; this method
		/// queries it on demand instead.
		/// </summary>
		public SyncObject<IResponse> GetBatteryState()
		{
            return (SyncObject<IResponse>)base.Execute(new CCommandGetBatteryState(_Implementation));
		}
		#endregion Subsystem Commands
		#endregion Use Case: Get Battery State

		#region Commands called by the Service Layer for Sending unsolicited Sensor Events
		/// <summary>
		/// Raises the event with this interface as sender; when no handler is attached the event is
		/// silently dropped.
		/// </summary>
		internal void NotifyBatteryStateChanged(ISensorEvent p_Event)
		{
			if (m_BatteryStateChanged != null)
				m_BatteryStateChanged(this, p_Event);
		}

		/// <summary>
		/// Same pattern as NotifyBatteryStateChanged, for remote control key events.
		/// </summary>
		internal void NotifyRemoteControlKeyPressed(ISensorEvent p_Event)
		{
			if (m_RemoteControlKeyPressed != null)
				m_RemoteControlKeyPressed(this, p_Event);
		}

		/// <summary>
		/// Same pattern, for changes of the inclination plane.
		/// </summary>
		internal void NotifyInclinationPlaneChanged(ISensorEvent p_Event)
		{
			if (m_InclinationPlaneChanged != null)
				m_InclinationPlaneChanged(this, p_Event);
		}

		/// <summary>
		/// Same pattern, for system messages from the device.
		/// </summary>
		internal void NotifySystemMessageReceived(ISensorEvent p_Event)
		{
			if (m_SystemMessageReceived != null)
				m_SystemMessageReceived(this, p_Event);
		}
		#endregion Commands called by the Service Layer for Sending unsolicited Sensor Events


		/// <summary>
		/// Takes the command's result sync object before queuing, so the caller's handle is
		/// obtained before the command can be picked up from the queue. The command is then added
		/// to EAsyncCallQueue.QueueNormal, and that same sync object is returned for the caller to
		/// wait on.
		/// </summary>
		private SyncObject<IResponse> ExecuteSensorCommand(CCommandSensor p_Command)
		{
				SyncObject<IResponse> l_SyncObject = p_Command.GetResultSyncObject();
				_Implementation.AddCommand(p_Command, EAsyncCallQueue.QueueNormal);
				return l_SyncObject;
		}
	}
}
