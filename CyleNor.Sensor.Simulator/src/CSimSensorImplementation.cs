/*
 * Simulates the two motion axes, Horizontal and Vertical, of one sensor session. Motion commands
 * start, stop or re-speed CSimAxis workers held per axis, and the results are written into the
 * sensor data of the owning CSimSensorInterface as axis state, angle and inclination plane state.
 * Position events are queued as text such as "EvPos: H !" so the axis that would finish first is
 * reported first. Per-axis delays derived from relative angles let SimulateMotionDelay block as
 * long as the slower axis would take. InitInstance must run before any axis call because it
 * creates the axis dictionary, and an optional event generator echoes bytes sent on the event
 * channel.
 */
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
    /// <summary>
    /// The delay from GetMotionDelay goes to Thread.Sleep, so with this rate one full revolution
    /// (2π rad) costs 10000 ms; both axes use the same rate.
    /// </summary>
    private const double SecPerRevHz = 10000.0;
    private const double SecPerRevV = 10000.0;
    #endregion
    #region user data
    private readonly ILog _logger;
    /// <summary>
    /// Pending delay per axis in milliseconds, with -1 marking an axis that has no move; the
    /// min/max logic in GetFirstEventDelay and GetNextEventDelay relies on that so an idle axis
    /// does not lengthen the wait.
    /// </summary>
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
        return _commandChannel; 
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
      _logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), (int)EPackages.SimSensorInterface));
      // Both keys are seeded here so the indexer writes in SetEventDelays and the min/max loops
      // always see two entries.
      _eventDelays = new Dictionary<EPositionAxis, int>(2);
      _eventDelays.Add(EPositionAxis.Horizontal, -1);
      _eventDelays.Add(EPositionAxis.Vertical, -1);

      _events = new Queue<string>();
      _desiredAngles = new Dictionary<EPositionAxis, double>();
    }

    /// <summary>
    /// generic init of every thread
    /// </summary>
    public override void InitInstance()
    {
      // StartAxis, StopAxis and ExitInstance use _simAxes without a null check, so the dictionary
      // must exist before any command reaches this instance.
      _StateMachineEngine = new CSimSensorStateMachineEngine(this);
      _simAxes = new Dictionary<EPositionAxis, CSimAxis>();
      base.InitInstance();
    }

    /// <summary>
    /// generic exit of every thread
    /// </summary>
    public override void ExitInstance()
    {
      // The image server is stopped first, then every axis still registered; dropping the
      // dictionary afterwards means axis calls after exit would fail.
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
      // The guard makes a repeated start do nothing; StopUdpListener clears the field, so a later
      // start builds a fresh server.
      if (_imageServer == null)
      {
        // start image server within a sub-thread of the sim sensor thread
        _imageServer = new CUdpImageServer(this, GetContextID() + ".UdpImageServer",
          new[] { CConfiguration.Instance.SystemSettings.UdpCmdPort },
          Enum.GetName(typeof(EPackages), (int)EPackages.SimSensorInterface));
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
        case EPositionAxis.Horizontal:
          StartAxis(axis);
          break;
        case EPositionAxis.Vertical:
          StartAxis(axis);
          break;
        case EPositionAxis.Both:
          StartAxis(EPositionAxis.Horizontal);
          StartAxis(EPositionAxis.Vertical);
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
        // The worker updates motion every 200 ms, starting at the velocity stored in the sensor
        // data when this call runs.
        CSimAxis simAxis = new CSimAxis(this, axis, velocity, updateInterval); 
        _simAxes.Add(axis, simAxis);
        simAxis.Start();
        // reflect axis state
        sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).State = EAxisState.Moving;
      }
    }

    public void StopSimAxis(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.Horizontal:
          StopAxis(axis);
          break;
        case EPositionAxis.Vertical:
          StopAxis(axis);
          break;

          // B-Axis: stop in reverse order --> because stop axis after V will trigger a EvPos:Bx-event!
        case EPositionAxis.Both:
          StopAxis(EPositionAxis.Vertical);
          StopAxis(EPositionAxis.Horizontal);
          break;
      }
    }
    private void StopAxis(EPositionAxis axis)
    {
      if (_simAxes.ContainsKey(axis))
      {
        CSimAxis simAxis = _simAxes[axis];
        // The entry is removed before Stop, so the axis counts as idle at once and a repeated stop
        // finds nothing to do.
        _simAxes.Remove(axis);
        simAxis.Stop();
      }
    }
    public void ChangePositionContinuous(EPositionAxis axis)
    {
      switch(axis)
      {
        case EPositionAxis.Horizontal:
          ChangeVelocity(axis);
          break;
        case EPositionAxis.Vertical:
          ChangeVelocity(axis);
          break;
        case EPositionAxis.Both:
          ChangeVelocity(EPositionAxis.Horizontal);
          ChangeVelocity(EPositionAxis.Vertical);
          break;
      }
    }
    private void ChangeVelocity(EPositionAxis axis)
    {
      // Only a running axis receives the new velocity; for an idle axis nothing happens here and
      // StartAxis reads the stored velocity later.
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

    /// <summary>
    /// Smallest delay over both axes, which is -1 whenever an axis is idle. Example: H=1592, V=318
    /// gives 318.
    /// </summary>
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
    /// <summary>
    /// Largest distance of any delay from the smallest, never below 1. Added to GetFirstEventDelay
    /// it gives the longest delay: H=1592, V=318 gives 1274, sum 1592; H=2500, V=-1 gives 2501, sum
    /// 2500; both 500 gives 1, sum 501; both -1 gives sum 0.
    /// </summary>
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

    /// <summary>
    /// Orders the stop events so the axis with the smaller absolute move comes first. Example:
    /// H=1.0, V=0.2 queues V then H; equal magnitudes queue H then V. With one axis given, a
    /// nonzero move puts the other axis first and a zero move puts the given axis first. A
    /// dictionary with neither axis throws ArgumentException.
    /// </summary>
    public void AddEvents(Dictionary<EPositionAxis, double> relAngles)
    {
      if (relAngles.ContainsKey(EPositionAxis.Horizontal) && relAngles.ContainsKey(EPositionAxis.Vertical))
      {
        // move Hz first if angle bigger then for Z axis
        if (Math.Abs(relAngles[EPositionAxis.Horizontal]) > Math.Abs(relAngles[EPositionAxis.Vertical]))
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
      else if (relAngles.ContainsKey(EPositionAxis.Horizontal))
      {
        if (Math.Abs(relAngles[EPositionAxis.Horizontal]) > 0.0)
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
      else if (relAngles.ContainsKey(EPositionAxis.Vertical))
      {
        if (Math.Abs(relAngles[EPositionAxis.Vertical]) > 0.0)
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
        case EPositionAxis.Horizontal:
          _events.Enqueue("EvPos: H !");
          break;
        case EPositionAxis.Vertical:
          _events.Enqueue("EvPos: V !");
          break;
        case EPositionAxis.Both:
          _events.Enqueue("EvPos: H !");
          _events.Enqueue("EvPos: V !");
          break;
      }
    }

    /// <summary>
    /// Events are queued in argument order; an empty call adds nothing.
    /// </summary>
    public void AddEvents(params string[] events)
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
      // For Both the same state is written into both axes.
      switch(axis)
      {
        case EPositionAxis.Horizontal:
        case EPositionAxis.Vertical:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).State = state;
          break;
        case EPositionAxis.Both:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).State = state;
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).State = state;
          break;
      }
    }
    internal void UpdateAxisAngle(EPositionAxis axis, double actualAbsoluteAngle)
    {
      CSimSensorInterface sensorInterface = (CSimSensorInterface)GetInterface();
      // For Both the single angle is written into both axes, not split between them.
      switch (axis)
      {
        case EPositionAxis.Horizontal:
        case EPositionAxis.Vertical:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(axis).Angle = actualAbsoluteAngle;
          break;
        case EPositionAxis.Both:
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Horizontal).Angle = actualAbsoluteAngle;
          sensorInterface.AccessibleSensorData.AccessibleAxisData(EPositionAxis.Vertical).Angle = actualAbsoluteAngle;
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
        case EPositionAxis.Horizontal:
        case EPositionAxis.Vertical:
          _eventDelays[axis] = delay;
          break;
        case EPositionAxis.Both:
          _eventDelays[EPositionAxis.Horizontal] = delay;
          _eventDelays[EPositionAxis.Vertical] = delay;
          break;
      }
    }
    /// <summary>
    /// A delay is computed for each given axis, and any axis not given is reset to -1 so a delay
    /// from an earlier move does not carry into this one.
    /// </summary>
    internal void SetEventDelays(Dictionary<EPositionAxis, double> relativeAngles)
    {
      foreach (KeyValuePair<EPositionAxis, double> kvp in relativeAngles)
      {
        int delay = GetMotionDelay(kvp.Key, kvp.Value);
        _eventDelays[kvp.Key] = delay;
      }
      if (relativeAngles.ContainsKey(EPositionAxis.Horizontal) == false)
      {
        _eventDelays[EPositionAxis.Horizontal] = -1;
      }
      if (relativeAngles.ContainsKey(EPositionAxis.Vertical) == false)
      {
        _eventDelays[EPositionAxis.Vertical] = -1;
      }
    }
    #endregion
    #region private members
    internal void SetDesiredAbsoluteAngles(Dictionary<EPositionAxis, double> desiredAbsoluteAngles)
    {
      // Contents are replaced in place, so the dictionary handed out by DesiredAngles stays the
      // same object.
      _desiredAngles.Clear();
      foreach(KeyValuePair<EPositionAxis, double> kvp in desiredAbsoluteAngles)
      {
        _desiredAngles.Add(kvp.Key, kvp.Value);
      }
    }
    internal bool GetInclinationPlaneState(string inclinationEvent, out EInclinationPlaneState state)
    {
      bool found = false;
      state = EInclinationPlaneState.Undefined;
      Regex regex = new Regex(@"^EvLev:\s+(\d+)$");
      if (regex.IsMatch(inclinationEvent))
      {
        // Split with a capture group returns the captured text between empty outer parts, so
        // "EvLev: 3" gives split[1] "3", which maps to Changed. A multi-digit number passes the
        // regex but makes GetInclinationPlaneStateFromCh throw ArgumentException.
        string[] split = regex.Split(inclinationEvent);
        state = GetInclinationPlaneStateFromCh(split[1]);
        found = true;
      }
      return found;
    }

    internal bool GetStoppedAxis(string positionEvent, out EPositionAxis axis)
    {
      bool found = false;
      // With no match, false is returned and axis stays Both.
      axis = EPositionAxis.Both;
      Regex regex = new Regex(@"^EvPos:\s+(\S)\s+(\S+)$");
      if (regex.IsMatch(positionEvent))
      {
        // "EvPos: H !" splits into "", "H", "!", "" so split[1] is the axis letter; any letter
        // other than H, V or B throws ExceptionInvalidParameter.
        string[] split = regex.Split(positionEvent);
        axis = GetAxisFromCh(split[1]);
        found = true;
      }
      return found;
    }

    private EInclinationPlaneState GetInclinationPlaneStateFromCh(string state)
    {
      if (state == "0")
      {
        return EInclinationPlaneState.UpToDate;
      }
      else if (state == "1")
      {
        return EInclinationPlaneState.Identical;
      }
      else if (state == "2")
      {
        return EInclinationPlaneState.Obsolete;
      }
      else if (state == "3")
      {
        return EInclinationPlaneState.Changed;
      }
      else if (state == "4")
      {
        return EInclinationPlaneState.Undefined;
      }
      else if (state == "5")
      {
        return EInclinationPlaneState.Disabled;
      }
      else if (state == "6")
      {
        return EInclinationPlaneState.Unstable;
      }
      throw new ArgumentException(string.Format("cannot map inclination plane state: {0} to enum EInclinationPlaneState", state));
    }
    private EPositionAxis GetAxisFromCh(string axis)
    {
      if (axis == "H")
      {
        return EPositionAxis.Horizontal;
      }
      if (axis == "V")
      {
        return EPositionAxis.Vertical;
      }
      if (axis == "B")
      {
        return EPositionAxis.Both;
      }
      throw new ExceptionInvalidParameter("CyleNor.Sensor.Simulator", (uint)EPackages.SimSensorInterface);
    }

    // RadHz/2*PI = s
    private int GetMotionDelay(EPositionAxis axis, double angle)
    {
      // Delay in ms is |angle| in radians divided by 2π times 10000, rounded: π/2 gives 2500 and
      // -π gives 5000. Any axis other than Vertical uses the horizontal rate.
      double delay;
      if (axis == EPositionAxis.Horizontal)
      {
        delay = (Math.Abs(angle) / (2.0 * Math.PI) * SecPerRevHz);
      }
      else if (axis == EPositionAxis.Vertical)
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
      // With DelayMotion off, delays are neither recorded nor waited for and the call returns at
      // once.
      if (CSimSensorFactory.DelayMotion)
      {
        SetEventDelays(relativeAngles);
        // This sum equals the longer axis delay (one more when both are equal), so the calling
        // thread blocks as long as the slower axis would move.
        int sim_time = GetFirstEventDelay() + GetNextEventDelay();
        Thread.Sleep(sim_time);
      }
    }
    internal void EnableEventChannel(IEventGenerator simEventGenerator)
    {
      // only one event per simulates sensor subsystem is supported!
      if (_eventGenerator == null)
      {
        _eventGenerator = (CSimEventGenerator)simEventGenerator;
        // The handler is attached before Start so it is in place once the generator runs.
        _eventGenerator.DataRecv += new DataRecvHandler(OnEventChannelDataRecv);
        _eventGenerator.Start();
        _logger.Info(string.Format("event channel {0} enabled", _eventGenerator.EventChannel.LocalEndPoint));
      }
    }
    internal void DisableEventChannel()
    {
      if(_eventGenerator != null)
      {
        _eventGenerator.Terminate();
        // A new delegate for the same instance method compares equal, so this removes the handler
        // added in EnableEventChannel.
        _eventGenerator.DataRecv -= new DataRecvHandler(OnEventChannelDataRecv);
        _eventGenerator.Dispose();
        _eventGenerator = null;
        _logger.Info("event channel disabled");
      }
    }
    private bool OnEventChannelDataRecv(IListener listener, Socket readableSocket)
    {
      // At most 10 bytes are read per call, and bytes beyond that stay in the socket for a later
      // notification. The return value is false on every path.
      if (readableSocket.Available > 0)
      {
        byte[] recvBuffer = new byte[10];

        int recvBytes = readableSocket.Receive(recvBuffer);
        if (recvBytes > 0)
        {
          Array.Resize(ref recvBuffer, recvBytes);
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
      // Copies bytes up to and including the first carriage return (0x0D) and drops the rest.
      // Example: A, B, CR, C, D is answered with A, B, CR; input without a carriage return is
      // echoed whole.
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
