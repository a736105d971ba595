/*
 * Connects the sensor's network link to the subsystem framework and keeps the sensor interface's
 * data up to date. Events from the event interpreter mostly become commands on the subsystem's
 * normal async queue, while notifications to the sensor interface run as work items on a private
 * queue. InitInstance must run before anything else, because it builds the connector, both
 * interpreters, the state machine engine and that queue, and ExitInstance tears them down. The
 * Update methods write into the interface's accessible sensor data, and some also save
 * configuration or queue a notification. Failures in the callbacks are logged and answered with a
 * cleanup-stop command.
 */
using System;
using System.Diagnostics;

using log4net;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Platform;

using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    internal class CSensorImplementation : SubsystemImplementation
    {
        #region Event Handling
        /// <summary>
        /// Returns true only if ExecuteEvent finishes without throwing. On an exception, for
        /// example an invalid cast of a mismatched event, it logs and queues a cleanup-stop command
        /// carrying that exception, so the failure is handled on the subsystem queue and not inside
        /// the interpreter's callback.
        /// </summary>
        private bool OnEventReceived(CEventInterpreter p_Sender, ISensorEvent p_Event)
        {
            bool handledOK = false;

            try
            {
                // Retrieve event and execute it through state machine
                ExecuteEvent(p_Event);
                handledOK = true;
            }
            catch (Exception e)
            {
               _Logger.Error("error in OnEventReceived callback!", e);
              AddCommand(new CCommandCleanupStop(this, e), EAsyncCallQueue.QueueNormal);
            }
            return handledOK;
        }

        /// <summary>
        /// Subscribed in StartChannelMonitoring. It queues a connection-lost command, or a cleanup
        /// stop if queuing fails, and returns false on both paths.
        /// </summary>
        private bool OnConnectionClosed(IConnectionManager p_ConnectionManager, string p_Connection)
        {
            try
            {
                _Logger.Warn("connection " + p_Connection + " has been closed!");

                AddCommand(new CCommandDeviceConnectionLost(this), EAsyncCallQueue.QueueNormal);
            }
            catch (Exception e)
            {
              _Logger.Error("error in OnConnectionClosed callback!", e);
              AddCommand(new CCommandCleanupStop(this, e), EAsyncCallQueue.QueueNormal);
            }
            return false;
        }

        /// <summary>
        /// Raised by the live image sender created in StartUdpClient. It only queues a cleanup stop
        /// and leaves _UdpClient set, so IsUdpClientRunning stays true until StopUdpClient runs.
        /// </summary>
        private void OnUnexpectedTerminate(CUdpSender p_Sender, Exception p_Exception)
        {
            _Logger.Warn("UDP live image client terminated unexpectedly!", p_Exception);
            AddCommand(new CCommandCleanupStop(this, p_Exception), EAsyncCallQueue.QueueNormal);
        }

        /// <summary>
        /// Each handled event type except remote control key presses is wrapped in a command that
        /// casts the event to its concrete class. An event whose EventType does not match its class
        /// therefore throws here and ends in OnEventReceived's cleanup path. Key presses skip the
        /// state machine and go straight to the private queue. Unknown types and null are only
        /// logged.
        /// </summary>
        private void ExecuteEvent(ISensorEvent p_Event)
        {
            if (p_Event != null)
            {
                _Logger.Debug(string.Format("passing event: {0} to async interface of {1} subsystem", p_Event.EventType, GetContextID()));
                switch (p_Event.EventType)
                {
                    case EEvent.MotorStopped:
                        AddCommand(new CCommandMotorStopped(this, (CSensorEventMotorStopped)p_Event), EAsyncCallQueue.QueueNormal);
                        break;
                    case EEvent.BatteryStateChanged:
                        AddCommand(new CCommandBatteryStateChanged(this, (CSensorEventBatteryStateChanged)p_Event), EAsyncCallQueue.QueueNormal);
                        break;
                    case EEvent.RemoteControlKeyPressed:
                        _EventQueue.QueueWorkItem("RemoteControlKeyPressed", OnExecuteRemoteControlKeyPressedEvent, p_Event);
                        break;
                    case EEvent.InclinationPlaneChanged:
                        AddCommand(new CCommandInclinationPlaneChanged(this, (CSensorEventInclinationPlaneChanged)p_Event), EAsyncCallQueue.QueueNormal);
                        break;
                    case EEvent.Calibration:
                        AddCommand(new CCommandCalibrationFinished(this, (CSensorEventCalibration)p_Event), EAsyncCallQueue.QueueNormal);
                        break;
                    case EEvent.SystemMessage:
                        AddCommand(new CCommandSystemMessageReceived(this, (CSensorEventSystemMessage)p_Event), EAsyncCallQueue.QueueNormal);
                        break;
                    default:
                        _Logger.Warn(string.Format("unprocessed event: {0}", p_Event.EventType));
                        break;
                }
            }
            else
            {
                _Logger.Warn("trying to process NULL event!");
            }
        }

        /// <summary>
        /// Runs on the private work-item queue and receives the event as an object, so it casts
        /// back to ISensorEvent before notifying the sensor interface. UpdateBatteryState queues
        /// this handler.
        /// </summary>
        private void OnExecuteBatteryStateChangedEvent(Object p_Event)
        {
            ISensorEvent eventInstance = (ISensorEvent)p_Event;

            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.NotifyBatteryStateChanged(eventInstance);
        }

        /// <summary>
        /// Queued directly by ExecuteEvent, so it is the only notification that does not first pass
        /// through a command and an Update method.
        /// </summary>
        private void OnExecuteRemoteControlKeyPressedEvent(Object p_Event)
        {
            ISensorEvent eventInstance = (ISensorEvent)p_Event;

            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.NotifyRemoteControlKeyPressed(eventInstance);
        }

        /// <summary>
        /// Queued by UpdateInclinationPlaneState after the plane state and current sensor state
        /// have been stored.
        /// </summary>
        private void OnExecuteInclinationPlaneChangedEvent(Object p_Event)
        {
            ISensorEvent eventInstance = (ISensorEvent)p_Event;

            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.NotifyInclinationPlaneChanged(eventInstance);
        }

        /// <summary>
        /// Queued by UpdateSystemMessage and once per set bit by UpdateSystemWarnings.
        /// </summary>
        private void OnExecuteSystemMessageEvent(Object p_Event)
        {
            ISensorEvent eventInstance = (ISensorEvent)p_Event;

            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.NotifySystemMessageReceived(eventInstance);
        }

        /// <summary>
        /// Passed to the work-item queue's constructor in InitInstance. It logs the item name given
        /// at queue time, such as "BatteryStateChanged", together with the exception.
        /// </summary>
        private void OnEventExecutionError(string p_Name, Exception p_Exception)
        {
            _Logger.Error("failed to execute event " + p_Name, p_Exception);
        }
        #endregion

        #region Attributes
        private CConnector _Connector;
        /// <summary>
        /// Holds "&lt;PeerID&gt;.CommandChannel", built in InitInstance and set to empty in
        /// ExitInstance. The event channel follows the same pattern.
        /// </summary>
        private string _CommandChannel;
        private string _EventChannel;
        private CCommandInterpreter _CommandInterpreter;
        private CEventInterpreter _EventInterpreter;
        /// <summary>
        /// Null means no live image sender exists. StartUdpClient and StopUdpClient switch between
        /// the two states, and IsUdpClientRunning reads it.
        /// </summary>
        private CUdpSender _UdpClient;
        /// <summary>
        /// Passed to the UDP sender when it is created, so a change after StartUdpClient is not
        /// handed to the running sender by this class.
        /// </summary>
        private int _ImagePeriodMs;
        private IWorkItemQueue _EventQueue;
        /// <summary>
        /// Null while data monitoring is off. It is also left null when the configured interval is
        /// negative.
        /// </summary>
        private SensorDataMonitor _DataMonitor;
        /// <summary>
        /// A value of 0 means no error is pending. SaveLastError never stores 0, and GetLastError
        /// resets the field to 0.
        /// </summary>
        private int _LastError;
        /// <summary>
        /// One static logger shared by all instances, named after the SystemInterface member of
        /// EPackages.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.SystemInterface));
        #endregion

        #region Properties
        public CConnector Connector { get { return _Connector; } }
        public ILog Logger { get { return _Logger; } }
        internal CCommandInterpreter CommandInterpreter { get { return _CommandInterpreter; } }
        internal CEventInterpreter EventInterpreter { get { return _EventInterpreter; } }
        #endregion
        
        #region Accessor methods
        public string CommandChannel
        {
            get { return _CommandChannel; }
            set { _CommandChannel = value; }
        }
        public string EventChannel
        {
            get { return _EventChannel; }
            set { _EventChannel = value; }
        }
        public int ImagePeriod
        {
            get { return _ImagePeriodMs; }
            set { _ImagePeriodMs = value; }
        }
        /// <summary>
        /// Read from configuration on every access, not cached.
        /// </summary>
        public int TcpTimeout
        {
            get
            {
                return CConfiguration.Instance.SystemSettings.TcpTimeout;
            }
        }
        public bool SensorInitEnabled
        {
            get
            {
                return CConfiguration.Instance.SystemSettings.SensorInitEnabled;
            }
        }
        #endregion

        #region Methods
        public CSensorImplementation(Subsystem p_Interface)
            : base(p_Interface)
        {
        }

        /// <summary>
        /// The connector is created first because both interpreters receive it. The event handler
        /// is attached before the state machine engine and the base initialisation exist.
        /// _UdpClient is reset to null so that StartUdpClient will create a fresh sender.
        /// </summary>
        public override void InitInstance()
        {
          _CommandChannel = CConfiguration.Instance.SystemSettings.PeerID + ".CommandChannel";
          _EventChannel = CConfiguration.Instance.SystemSettings.PeerID + ".EventChannel";
          _Connector = new CConnector();
          _CommandInterpreter = new CCommandInterpreter(Logger, CommandChannel, _Connector, null);
          _EventInterpreter = new CEventInterpreter(_Connector, Logger);
          _EventInterpreter.EventReceived += OnEventReceived;
          _StateMachineEngine = new CSensorStateMachineEngine(this);
            
            _UdpClient = null;

            _EventQueue = new CWorkItemQueue("Sensor.Implementation", OnEventExecutionError, _Logger);

            base.InitInstance();
            _Logger.Debug("created " + GetContextID());
        }

        /// <summary>
        /// Data monitoring and the work-item queue stop first, then the interpreters are released
        /// and the UDP sender is terminated. The image mode is marked disabled while GetInterface
        /// is still usable, and the connector is disposed only after everything that used it has
        /// been dropped. The base teardown runs last.
        /// </summary>
        public override void ExitInstance()
        {
          StopDataMonitoring();
          _EventQueue.Shutdown();
          _EventQueue = null;
            
          _CommandChannel = string.Empty;
            _EventChannel = string.Empty;
            _EventInterpreter.EventReceived -= OnEventReceived;
            _EventInterpreter = null;
            _CommandInterpreter = null;

            StopUdpClient();

          UpdateImageMode(EImageMode.LiveImageDisabled);

          _Connector.Dispose();

            _Connector = null;
            base.ExitInstance();
            _Logger.Debug("deleted " + GetContextID());
        }

        /// <summary>
        /// Does nothing if a sender already exists. The target address depends on how the command
        /// channel was connected: WLAN access uses IPAddrEther and any other access uses
        /// IPAddrRNDIS. The port and timeout come from configuration, and the period comes from
        /// ImagePeriod.
        /// </summary>
        public void StartUdpClient()
        {
            if (_UdpClient == null)
            {
                CSensorInterface isif = (CSensorInterface) GetInterface();
                CActionConnectCommandChannel action = (CActionConnectCommandChannel)GetAction(CActionConnectCommandChannel.ActionID);
                string udpAddress = action.NetworkAccess == ENetworkAccess.Wlan ? CConfiguration.Instance.SystemSettings.IPAddrEther : CConfiguration.Instance.SystemSettings.IPAddrRNDIS;
                int udpPort = CConfiguration.Instance.SystemSettings.UdpCmdPort;
                int udpTimeout = CConfiguration.Instance.SystemSettings.UdpTimeout;

                _UdpClient = new CUdpSender(GetContextID() + ".UdpSender", _Logger, isif.LiveImage, udpAddress, udpPort, ImagePeriod, udpTimeout);
                _UdpClient.UnexpectedTerminate += OnUnexpectedTerminate;
                _UdpClient.Start();
            }
        }

        /// <summary>
        /// The finally block unsubscribes and clears the field even when Terminate throws, so a
        /// later StartUdpClient can always create a new sender and a dead one cannot raise
        /// OnUnexpectedTerminate again.
        /// </summary>
        public void StopUdpClient()
        {
            if (_UdpClient != null)
            {
                try
                {
                    _UdpClient.Terminate();
                }
                catch (Exception e)
                {
                    _Logger.Error("error when stopping live image UDP client!", e);
                }
                finally
                {
                    _UdpClient.UnexpectedTerminate -= OnUnexpectedTerminate;
                    _UdpClient = null;
                }
            }
        }

        /// <summary>
        /// Stores the client sync object of the command on the state machine engine so the engine
        /// holds it for a later step. The level-changed and calibration variants differ only in the
        /// engine property they set.
        /// </summary>
        internal void RetainLevelChangedSyncObj(CCommandSensor p_Command)
        {
            CSensorStateMachineEngine engine = (CSensorStateMachineEngine)GetStateMachineEngine();
            engine.LevelChangedSyncObj = p_Command.GetClientSyncObj();
        }
        internal void RetainCalibrationSyncObj(CCommandSensor p_Command)
        {
            CSensorStateMachineEngine engine = (CSensorStateMachineEngine)GetStateMachineEngine();
            engine.CalibrationSyncObj = p_Command.GetClientSyncObj();
        }
        /// <summary>
        /// Keeps one sync object per axis choice: horizontal, vertical or both. Any other axis
        /// value is silently ignored. It reads the engine through the field rather than through
        /// GetStateMachineEngine.
        /// </summary>
        internal void RetainStopSyncObj(EPositionAxis p_Axis, CCommandPositionStop p_Command)
        {
            CSensorStateMachineEngine engine = (CSensorStateMachineEngine)_StateMachineEngine;
            SyncObject syncObj = p_Command.GetClientSyncObj();
            switch (p_Axis)
            {
                case EPositionAxis.Horizontal:
                    engine.StopHSyncObj = syncObj;
                    break;
                case EPositionAxis.Vertical:
                    engine.StopVSyncObj = syncObj;
                    break;
                case EPositionAxis.Both:
                    engine.StopBSyncObj = syncObj;
                    break;
                default:
                    break;
            }
        }
    
        internal bool IsUdpClientRunning()
        {
            return (_UdpClient != null);
        }

        /// <summary>
        /// True when at least one axis is in the given state. For example, horizontal Moving and
        /// vertical Idle with p_State Moving gives true.
        /// </summary>
        internal bool IsAxisInState(EAxisState p_State)
        {
          CSensorInterface isif = (CSensorInterface)GetInterface();
          return (isif.SensorData.AxisData(EPositionAxis.Horizontal).State == p_State) || (isif.SensorData.AxisData(EPositionAxis.Vertical).State == p_State);
        }

        /// <summary>
        /// Unlike the overload without an axis, Both requires both axes to be in the state. Axis
        /// values outside the three cases return false.
        /// </summary>
        internal bool IsAxisInState(EPositionAxis p_Axis, EAxisState p_State)
        {
          CSensorInterface isif = (CSensorInterface)GetInterface();
          bool axisInState = false;
          switch (p_Axis)
          {
            case EPositionAxis.Horizontal:
            case EPositionAxis.Vertical:
              axisInState = isif.SensorData.AxisData(p_Axis).State == p_State;
              break;
            case EPositionAxis.Both:
              axisInState = (isif.SensorData.AxisData(EPositionAxis.Horizontal).State == p_State) &&
                            (isif.SensorData.AxisData(EPositionAxis.Vertical).State == p_State);
              break;
          }
          return axisInState;
        }

        /// <summary>
        /// Returns 0, 1 or 2 according to how many of the two axes are in the state.
        /// </summary>
        internal int GetAxesInState(EAxisState p_State)
        {
          CSensorInterface isif = (CSensorInterface)GetInterface();
          int axesInState = 0;

         if (isif.SensorData.AxisData(EPositionAxis.Horizontal).State == p_State)
          {
            axesInState++;
          }
          if (isif.SensorData.AxisData(EPositionAxis.Vertical).State == p_State)
          {
            axesInState++;
          }
          return axesInState;
        }

        /// <summary>
        /// The IsMonitoring guard keeps the close handler from being attached twice when this is
        /// called repeatedly.
        /// </summary>
        internal void StartChannelMonitoring()
        {
            if (!_Connector.IsMonitoring)
            {
                _Connector.ConnectionClosed += OnConnectionClosed;
                _Connector.MonitorConnections();
            }
        }

        /// <summary>
        /// Stops monitoring before detaching the handler. It does nothing if monitoring was never
        /// started.
        /// </summary>
        internal void StopChannelMonitoring()
        {
            if (_Connector.IsMonitoring)
            {
                _Connector.UnmonitorConnections();
                _Connector.ConnectionClosed -= OnConnectionClosed;
            }
        }

        /// <summary>
        /// A negative interval from configuration disables monitoring, while 0 or more starts it.
        /// An existing monitor is kept, not replaced.
        /// </summary>
        internal void StartDataMonitoring()
        {
            if (_DataMonitor == null)
            {
                int interval = CConfiguration.Instance.SystemSettings.GetDataInterval;
                if (interval >= 0)
                {
                    _DataMonitor = new SensorDataMonitor(GetContextID() + ".DataMonitor", this, interval);
                    _DataMonitor.Start();
                }
            }
        }

        /// <summary>
        /// Called from ExitInstance as well, so it must tolerate a monitor that was never started.
        /// </summary>
        internal void StopDataMonitoring()
        {
            if (_DataMonitor != null)
            {
                _DataMonitor.Terminate();
                _DataMonitor = null;
            }
        }

      /// <summary>
      /// Copies Hz and NiHz to the horizontal axis and V and NiV to the vertical axis. Level mode
      /// is disabled only when CompensatorState equals the Off member, and every other value
      /// enables it.
      /// </summary>
      internal void UpdateAngles(CSensorDirection p_Direction)
        {
            CSensorInterface isif = (CSensorInterface) GetInterface();
          isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Angle = p_Direction.Hz;
          isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).NiAngle = p_Direction.NiHz;
          isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Angle = p_Direction.V;
          isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).NiAngle = p_Direction.NiV;
          if (p_Direction.CompensatorState == (int)CSensorDirection.EInclinedMode.Off)
          {
            UpdateLevelMode(ELevelMode.Disabled);
          }
          else
          {
            UpdateLevelMode(ELevelMode.Enabled);
          }
      }
      /// <summary>
      /// Also used by ExitInstance to mark live image as disabled after the UDP sender is stopped.
      /// </summary>
      internal void UpdateImageMode(EImageMode p_ImageMode)
        {
            CSensorInterface isif = (CSensorInterface) GetInterface();
            isif.AccessibleSensorData.ImageMode = p_ImageMode;
        }

      internal void UpdateLevelMode(ELevelMode p_LevelMode)
      {
          CSensorInterface isif = (CSensorInterface) GetInterface();
          isif.AccessibleSensorData.LevelMode = p_LevelMode;
      }      

      internal void UpdateTiltSensitivityMode(ETiltSensorMode p_SensitivityMode)
      {
          CSensorInterface isif = (CSensorInterface) GetInterface();
          isif.AccessibleSensorData.LevelSensitivity = p_SensitivityMode;
      }

        internal void UpdateLaserMode(ELaserMode p_LaserMode)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.LaserMode = p_LaserMode;
        }
        
        /// <summary>
        /// Besides updating the sensor data, this saves the number to configuration as the last
        /// serial number, writing the settings on every call.
        /// </summary>
        internal void UpdateSerialNumber(int p_SerialNumber)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.SerialNumber = p_SerialNumber;
            CConfiguration.Instance.SystemSettings.LastSerialNumber = p_SerialNumber;
            CConfiguration.Instance.SystemSettings.Save();
        }

        internal void UpdatePinStatus(int p_Status)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.PinState = p_Status;
        }

        /// <summary>
        /// Only saves to configuration. No sensor data field is changed.
        /// </summary>
        internal void UpdateWlanChannelNumber(int p_ChannelNumber)
        {
            CConfiguration.Instance.SystemSettings.WlanChannel = p_ChannelNumber;
            CConfiguration.Instance.SystemSettings.Save();
        }
        
        /// <summary>
        /// Sets or clears either an error or a warning. Any message type other than Error is
        /// treated as a warning. CurrentState is taken after the set or clear, so listeners see the
        /// state that results from this message before the notification is queued.
        /// </summary>
        internal void UpdateSystemMessage(CSensorEventSystemMessage p_Event)
        {
            CSensorInterface sif = (CSensorInterface) GetInterface();
            if (p_Event.MessageSet)
            {
                if (p_Event.MessageType == ESystemMessage.Error)
                {
                    sif.AccessibleSensorData.Set(p_Event.GetSystemError());
                }
                else
                {
                    sif.AccessibleSensorData.Set(p_Event.GetSystemWarning());
                }
            }
            else
            {
                if (p_Event.MessageType == ESystemMessage.Error)
                {
                    sif.AccessibleSensorData.Clear(p_Event.GetSystemError());
                }
                else
                {
                    sif.AccessibleSensorData.Clear(p_Event.GetSystemWarning());
                }
            }
            p_Event.CurrentState = sif.SensorData.State;
            _EventQueue.QueueWorkItem("SystemMessageReceived", OnExecuteSystemMessageEvent, p_Event);
        }
        
        /// <summary>
        /// The whole mask is stored first, then one warning event is queued for each set bit among
        /// the 16, using the bit index as the warning number. For example, 0x0005 sets bits 0 and 2
        /// and queues two events numbered 0 and 2. Cleared bits queue nothing.
        /// </summary>
        internal void UpdateSystemWarnings(ushort p_Warnings)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.SetWarnings(p_Warnings);

            for (int i = 0; i < 16; i++)
            {
                ushort currentWarning = (ushort)(1 << i);
                if ((p_Warnings & currentWarning) == currentWarning)
                {
                    CSensorEventSystemMessage warningEvent = new CSensorEventSystemMessage(ESystemMessage.Warning, i, true, isif.SensorData.State);
                    _EventQueue.QueueWorkItem("SystemMessageReceived", OnExecuteSystemMessageEvent, warningEvent);
                }
            }
        }
        
        /// <summary>
        /// Stores the new plane state and stamps the event with the resulting sensor state before
        /// queuing the notification.
        /// </summary>
        internal void UpdateInclinationPlaneState(CSensorEventInclinationPlaneChanged p_Event)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.InclinationPlaneState = p_Event.State;
            p_Event.CurrentState = isif.SensorData.State;
            _EventQueue.QueueWorkItem("InclinationLevelChanged", OnExecuteInclinationPlaneChangedEvent, p_Event);
        }

        /// <summary>
        /// The battery state is always stored. A notification is queued only when an event is
        /// supplied, so a null event updates the data silently.
        /// </summary>
        internal void UpdateBatteryState(CSensorBatteryState p_SensorBatteryState, CSensorEventBatteryStateChanged p_Event)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            isif.AccessibleSensorData.BatteryState = p_SensorBatteryState;

            if (p_Event != null)
            {
                p_Event.CurrentState = isif.SensorData.State;
                _EventQueue.QueueWorkItem("BatteryStateChanged", OnExecuteBatteryStateChangedEvent, p_Event);
            }
        }

        /// <summary>
        /// Both writes the same state to the horizontal and the vertical axis. Other axis values
        /// are logged but change nothing. The velocity and direction setters below follow the same
        /// rule.
        /// </summary>
        internal void UpdateAxisState(EPositionAxis p_Axis, EAxisState p_State)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            _Logger.DebugFormat("set state of {0} axis to {1}", p_Axis.ToString(), p_State.ToString());
            switch (p_Axis)
          {
            case EPositionAxis.Horizontal:
            case EPositionAxis.Vertical:
              isif.AccessibleSensorData.AccessibleAxisData(p_Axis).State = p_State;
              break;
            case EPositionAxis.Both:
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).State = p_State;
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).State = p_State;
              break;
          }
        }
        
        internal void UpdateAxisVelocity(EPositionAxis p_Axis, int p_Velocity)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
          _Logger.DebugFormat("set velocity of {0} axis to {1}", p_Axis.ToString(), p_Velocity);
          switch (p_Axis)
          {
            case EPositionAxis.Horizontal:
            case EPositionAxis.Vertical:
              isif.AccessibleSensorData.AccessibleAxisData(p_Axis).Velocity = p_Velocity;
              break;
            case EPositionAxis.Both:
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Velocity = p_Velocity;
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Velocity = p_Velocity;
              break;
          }
        }

        internal void UpdateAxisDirection(EPositionAxis p_Axis, EPositionDirection p_Direction)
        {
            CSensorInterface isif = (CSensorInterface)GetInterface();
            _Logger.DebugFormat("set direction of {0} axis to {1}", p_Axis.ToString(), p_Direction);
            switch (p_Axis)
          {
            case EPositionAxis.Horizontal:
            case EPositionAxis.Vertical:
              isif.AccessibleSensorData.AccessibleAxisData(p_Axis).Direction = p_Direction;
              break;
            case EPositionAxis.Both:
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Direction = p_Direction;
              isif.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Direction = p_Direction;
              break;
          }
        }
        #endregion

        /// <summary>
        /// A 0 argument is ignored, so a pending error cannot be overwritten by "no error". A
        /// non-zero value replaces the previous one.
        /// </summary>
        internal void SaveLastError(int p_Error)
        {
            if (p_Error != 0)
            {
                _LastError = p_Error;
            }
        }

        /// <summary>
        /// Read-and-reset: a second call with no SaveLastError in between returns 0.
        /// </summary>
        internal int GetLastError()
        {
            int lastError = _LastError;
            _LastError = 0;
            return lastError;
        }
    }
}
