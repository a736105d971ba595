using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;
using log4net;

namespace CyleNor.Sensor.Simulator
{
  /// <summary>
  /// implementation of simulated sensor
  /// </summary>
  public class CSimSensorImplementation : SubsystemImplementation
  {
    #region constants
    private const double SecPerRevHz = 10000.0;
    private const double SecPerRevV = 10000.0;
    #endregion
    #region user data
    private readonly ILog _logger;
    private readonly Dictionary<EPositionAxis,int> _eventDelays;
    private readonly Queue<string> _events;
    private readonly Dictionary<EPositionAxis, double> _desiredAngles;
    // udp image server
    private CUdpImageServer _imageServer;
    // hashtable holding the simulated axes of H and V
    private Dictionary<EPositionAxis, CSimAxis> _simAxes;
    private IConnectionManager _connectionManager;
    private string _commandChannel;
    private CSimEventGenerator _eventGenerator;
    #endregion
    #region properties
    internal ILog Logger
    {
      get { return _logger; }
    }
    internal IConnectionManager ConnectionManager
    {
      get { return _connectionManager; }
      set { _connectionManager = value; }
    }
    internal string CommandChannel
    {
      get 
      {
        string event_channel = GetInterface().GetInstanceInfo();
        return event_channel; 
      }
      set { _commandChannel = value; }
    }
    internal CSimEventGenerator EventGenerator
    {
      get { return _eventGenerator;  }
      set { _eventGenerator = value; }

    }
    public Queue<string> Events
    {
      get { return _events; }
    }
    public Dictionary<EPositionAxis, double> DesiredAngles
    {
      get { return _desiredAngles; }
    }
    #endregion
    #region constructor & destructor
    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="subsystemInterface"></param>
    public CSimSensorImplementation(Subsystem subsystemInterface)
      : base(subsystemInterface)
    {
      // create simulate logger package
      _logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), (int)EPackages.CSIMSENSOR));
      _eventDelays = new Dictionary<EPositionAxis, int>(2);
      _eventDelays.Add(EPositionAxis.H, -1);
      _eventDelays.Add(EPositionAxis.V, -1);

      _events = new Queue<string>();
      _desiredAngles = new Dictionary<EPositionAxis, double>();
    }

    /// <summary>
    /// generic init of every thread
    /// </summary>
    public override void InitInstance()
    {
      StateMachineEngine = new CSimSensorStateMachineEngine(this);
      _simAxes = new Dictionary<EPositionAxis, CSimAxis>();
      base.InitInstance();
    }

    /// <summary>
    /// generic exit of every thread
    /// </summary>
    public override void ExitInstance()
    {
      StopUdpListener();
      foreach (EPositionAxis axis in _simAxes.Keys)
      {
        CSimAxis simAxis = _simAxes[axis];
        simAxis.Stop();
      }
      _simAxes = null;
      base.ExitInstance();
    }
    public void StartUdpListener()
    {
      if (_imageServer == null)
      {
        // start image server within a sub-thread of the sim sensor thread
        _imageServer = new CUdpImageServer(this, GetContextID() + ".UdpImageServer",
          new[] { CConfiguration.Instance.SystemSettings.TcpCmdPort },
          Enum.GetName(typeof(EPackages), (int)EPackages.CSIMSENSOR));
        _imageServer.Start();
      }
    }

    public void StopUdpListener()
    {
      if (_imageServer != null)
      {
        // stop image server within a sub-thread of the sim sensor thread
        _imageServer.Terminate();
        _imageServer.Dispose();
        _imageServer = null;
      }
    }
    #endregion
    #region axis specific functionality
    public void StartSimAxis(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.H:
          StartAxis(axis);
          break;
        case EPositionAxis.V:
          StartAxis(axis);
          break;
        case EPositionAxis.B:
          StartAxis(EPositionAxis.H);
          StartAxis(EPositionAxis.V);
          break;
      }
    }
    private void StartAxis(EPositionAxis axis)
    {
      // simulated axes not yet created?
      if (!_simAxes.ContainsKey(axis))
      {
        CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
        int velocity = sensorInterface.SensorData.AxisData(axis).Velocity;
        // define time-interval for motion update activity:
        const int updateInterval = 200;
        CSimAxis simAxis = new CSimAxis(this, axis, velocity, updateInterval); 
        _simAxes.Add(axis, simAxis);
        simAxis.Start();
        // reflect axis state
        sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).State = EAxisState.MOVING;
      }
    }

    public void StopSimAxis(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.H:
          StopAxis(axis);
          break;
        case EPositionAxis.V:
          StopAxis(axis);
          break;

          // B-Axis: stop in reverse order --> because stop axis after V will trigger a EvPos:Bx-event!
        case EPositionAxis.B:
          StopAxis(EPositionAxis.V);
          StopAxis(EPositionAxis.H);
          break;
      }
    }
    private void StopAxis(EPositionAxis axis)
    {
      if (_simAxes.ContainsKey(axis))
      {
        CSimAxis simAxis = _simAxes[axis];
        _simAxes.Remove(axis);
        simAxis.Stop();
      }
    }
    public void ChangePositionContinuous(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.H:
          ChangeVelocity(axis);
          break;
        case EPositionAxis.V:
          ChangeVelocity(axis);
          break;
        case EPositionAxis.B:
          ChangeVelocity(EPositionAxis.H);
          ChangeVelocity(EPositionAxis.V);
          break;
      }
    }
    private void ChangeVelocity(EPositionAxis axis)
    {
      if (_simAxes.ContainsKey(axis))
      {
        CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
        int velocity = sensorInterface.SensorData.AxisData(axis).Velocity;
        // change simulated axis velocity during motion!!
        CSimAxis simAxis = _simAxes[axis];
        simAxis.ChangeVelocity(velocity);
      }
    }
    #endregion
    #region event channel support
    public bool IsEventInterfaceEnabled()
    {
      return _eventGenerator != null; 
    }

    internal int GetFirstEventDelay()
    {
      int shortest_delay = int.MaxValue;
      // get shortest delay
      foreach (KeyValuePair<EPositionAxis, int> kvp in _eventDelays)
      {
        shortest_delay = Math.Min(shortest_delay, kvp.Value);
      }

      return shortest_delay;
    }
    internal int GetNextEventDelay()
    {
      int shortest_delay = GetFirstEventDelay();
      // get youngest difference to shortest delay
      int yd_difference = 1;
      foreach (KeyValuePair<EPositionAxis, int> kvp in _eventDelays)
      {
        yd_difference = Math.Max(yd_difference, Math.Abs(kvp.Value - shortest_delay));
      }

      return yd_difference;
    }

    public void AddEvents(Dictionary<EPositionAxis, double> relAngles)
    {
      if (relAngles.ContainsKey(EPositionAxis.H) && relAngles.ContainsKey(EPositionAxis.V))
      {
        // move Hz first if angle bigger then for Z axis
        if (Math.Abs(relAngles[EPositionAxis.H]) > Math.Abs(relAngles[EPositionAxis.V]))
        {
          _events.Enqueue("EvPos: V !");
          _events.Enqueue("EvPos: H !");
        }
        // move V first 
        else
        {
          _events.Enqueue("EvPos: H !");
          _events.Enqueue("EvPos: V !");
        }      
      }
      else if (relAngles.ContainsKey(EPositionAxis.H))
      {
        if (Math.Abs(relAngles[EPositionAxis.H]) > 0.0)
        {
          _events.Enqueue("EvPos: V !");
          _events.Enqueue("EvPos: H !");
        }
        else
        {
          _events.Enqueue("EvPos: H !");
          _events.Enqueue("EvPos: V !");
        }
      }
      else if (relAngles.ContainsKey(EPositionAxis.V))
      {
        if (Math.Abs(relAngles[EPositionAxis.V]) > 0.0)
        {
          _events.Enqueue("EvPos: H !");
          _events.Enqueue("EvPos: V !");
        }
        else
        {
          _events.Enqueue("EvPos: V !");
          _events.Enqueue("EvPos: H !");
        }
      }
      else
      {
        throw new ArgumentException(string.Format("bad argument(s): {0}", relAngles));
      }
    }
    public void AddEvents(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.H:
          _events.Enqueue("EvPos: H !");
          break;
        case EPositionAxis.V:
          _events.Enqueue("EvPos: V !");
          break;
        case EPositionAxis.B:
          _events.Enqueue("EvPos: H !");
          _events.Enqueue("EvPos: V !");
          break;
      }
    }

    public void AddEvents(string[] events)
    {
      for (int i = 0; i < events.Length; ++i)
      {
        _events.Enqueue(events[i]);
      }
    }
    #endregion
    #region sensor data update functions
    internal void UpdateAxisState(EPositionAxis axis, EAxisState state)
    {
      CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
      switch(axis)
      {
        case EPositionAxis.H:
        case EPositionAxis.V:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).State = state;
          break;
        case EPositionAxis.B:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.H).State = state;
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.V).State = state;
          break;
      }
    }
    internal void UpdateAxisAngle(EPositionAxis axis, double actualAbsoluteAngle)
    {
      CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
      switch (axis)
      {
        case EPositionAxis.H:
        case EPositionAxis.V:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).Angle = actualAbsoluteAngle;
          break;
        case EPositionAxis.B:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.H).Angle = actualAbsoluteAngle;
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.V).Angle = actualAbsoluteAngle;
          break;
      }
    }
    internal void UpdateInclinationPlaneState(EInclinationPlaneState state)
    {
      CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
      sensorInterface.AccessibleSensorData.InclinationPlaneState = state;
    }
    internal void SetEventDelays(EPositionAxis axis, int delay)
    {
      switch (axis)
      {
        case EPositionAxis.H:
        case EPositionAxis.V:
          _eventDelays[axis] = delay;
          break;
        case EPositionAxis.B:
          _eventDelays[EPositionAxis.H] = delay;
          _eventDelays[EPositionAxis.V] = delay;
          break;
      }
    }
    internal void SetEventDelays(Dictionary<EPositionAxis, double> relativeAngles)
    {
      foreach (KeyValuePair<EPositionAxis, double> kvp in relativeAngles)
      {
        int delay = GetMotionDelay(kvp.Key, kvp.Value);
        _eventDelays[kvp.Key] = delay;
      }
      if (relativeAngles.ContainsKey(EPositionAxis.H) == false)
      {
        _eventDelays[EPositionAxis.H] = -1;
      }
      if (relativeAngles.ContainsKey(EPositionAxis.V) == false)
      {
        _eventDelays[EPositionAxis.V] = -1;
      }
    }
    #endregion
    #region private members
    internal void SetDesiredAbsoluteAngles(Dictionary<EPositionAxis, double> desiredAbsoluteAngles)
    {
      _desiredAngles.Clear();
      foreach(KeyValuePair<EPositionAxis, double> kvp in desiredAbsoluteAngles)
      {
        _desiredAngles.Add(kvp.Key, kvp.Value);
      }
    }
    internal bool GetInclinationPlaneState(string inclinationEvent, out EInclinationPlaneState state)
    {
      bool found = false;
      state = EInclinationPlaneState.INOK;
      Regex regex = new Regex(@"^EvLev:\s+(\d+)$");
      if (regex.IsMatch(inclinationEvent))
      {
        string[] split = regex.Split(inclinationEvent);
        state = GetInclinationPlaneStateFromCh(split[1]);
        found = true;
      }
      return found;
    }

    private EInclinationPlaneState GetInclinationPlaneStateFromCh(string state)
    {
      if (state == "0")
      {
        return EInclinationPlaneState.NO_TILTING;
      }
      else if (state == "1")
      {
        return EInclinationPlaneState.SLIGHT_TILTING;
      }
      else if (state == "2")
      {
        return EInclinationPlaneState.TILTING;
      }
      else if (state == "3")
      {
        return EInclinationPlaneState.STRONG_TILTING;
      }
      else if (state == "4")
      {
        return EInclinationPlaneState.INOK;
      }
      else if (state == "5")
      {
        return EInclinationPlaneState.OVERRUN;
      }
      else if (state == "6")
      {
        return EInclinationPlaneState.INIT;
      }
      throw new ArgumentException(string.Format("cannot map inclination plane state: {0} to enum EInclinationPlaneState", state));
    }
    private EPositionAxis GetAxisFromCh(string axis)
    {
      if (axis == "H")
      {
        return EPositionAxis.H;
      }
      if (axis == "V")
      {
        return EPositionAxis.V;
      }
      if (axis == "B")
      {
        return EPositionAxis.B;
      }
      throw new ExceptionInvalidParameter("CyleNor.Sensor.Simulator", (uint)(int)EPackages.CSIMSENSOR);
    }

    // RadHz/2*PI = s
    private int GetMotionDelay(EPositionAxis axis, double angle)
    {
      double delay;
      if (axis == EPositionAxis.H)
      {
        delay = (Math.Abs(angle) / (2.0 * Math.PI) * SecPerRevHz);
      }
      else if (axis == EPositionAxis.V)
      {
        delay = (Math.Abs(angle) / (2.0 * Math.PI) * SecPerRevV);
      }
      else
      {
        delay = (Math.Abs(angle) / (2.0 * Math.PI) * SecPerRevHz);
      }
      return (int)Math.Round(delay);
    }

    internal void SimulateMotionDelay(Dictionary<EPositionAxis, double> relativeAngles)
    {
      if (CSimSensorFactory.DelayMotion)
      {
        SetEventDelays(relativeAngles);
        int sim_time = (int)GetFirstEventDelay() + GetNextEventDelay();
        Thread.Sleep(sim_time);
      }
    }
    internal void EnableEventChannel(IEventGenerator simEventGenerator)
    {
      // only one event per simulates sensor subsystem is supported!
      if (_eventGenerator == null)
      {
        _eventGenerator = (CSimEventGenerator)simEventGenerator;
        _eventGenerator.DataReceived += new DataRecvHandler(OnEventChannelDataRecv);
        _eventGenerator.Start();
        _logger.Info(string.Format("event channel {0} enabled", _eventGenerator.EventChannel.LocalEndPoint));
      }
    }
    internal void DisableEventChannel()
    {
      if(_eventGenerator != null)
      {
        _eventGenerator.Terminate();
        _eventGenerator.DataReceived -= new DataRecvHandler(OnEventChannelDataRecv);
        _eventGenerator.Dispose();
        _eventGenerator = null;
        _logger.Info("event channel disabled");
      }
    }
    private bool OnEventChannelDataRecv(IListener listener, Socket readableSocket)
    {
      if (readableSocket.Available > 0)
      {
        byte[] recvBuffer = new byte[10];

        int recvBytes = readableSocket.Receive(recvBuffer);
        if (recvBytes > 0)
        {
          byte[] responseBuffer = GetResponse(recvBuffer);
          readableSocket.Send(responseBuffer);
        }
      }
      return false;
    }
    /// <summary>
    /// just return what you get...
    /// </summary>
    /// <param name="recvBuffer"></param>
    /// <returns></returns>
    private byte[] GetResponse(byte[] recvBuffer)
    {
      List<byte> responseBuffer = new List<byte>(recvBuffer.Length);
      for (int i = 0; i < recvBuffer.Length; ++i)
      {
        if (recvBuffer[i] != 0x0D)
        {
          responseBuffer.Add(recvBuffer[i]);
        }
        else
        {
          responseBuffer.Add(recvBuffer[i]);
          break;
        }
      }
      return responseBuffer.ToArray();
    }
    #endregion
  } // CSimSensorImplementation
} // namespace CyleNor.Sensor.Simulator
