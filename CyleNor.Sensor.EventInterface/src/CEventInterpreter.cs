/*
 * Turns text messages from a sensor's event channel into typed sensor events and hands each one to
 * a single subscriber. The connector's DataReceived callback runs OnDataReceived, which reads
 * every waiting message through a receiver, runs each through Translate and passes the result to
 * _QueueEvent, which calls EventReceived. Ping sends a command through the forwarder and returns a
 * SyncObject that stays pending until Translate sees the reply payload "a" or Abort is called. The
 * two paths share _SyncObj, guarded by _Guard, so only one command can be outstanding at a time.
 * ID holds the package's identifier and error numbers.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using log4net;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Communication;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.EventInterface
{
  public partial class CEventInterpreter
  {
    /// <summary>
    /// Single subscriber that receives each translated event; when it is null, events are logged
    /// and dropped. Its Boolean return value is ignored.
    /// </summary>
    public EventReceivedHandler EventReceived;
    
    private readonly ILog _Logger;
    private readonly CConnector _Connector;
    /// <summary>
    /// Each event passes through this queue inside one _QueueEvent call, enqueued and then dequeued
    /// at once.
    /// </summary>
    private Queue<ISensorEvent> _EventQueue;
    private readonly IForwarder _Forwarder;
    /// <summary>
    /// Completion handle of the pending command, non-null while a command awaits its reply. It is
    /// read and written only under _Guard.
    /// </summary>
    private SyncObject<CMessage> _SyncObj;
    private readonly Object _Guard = new Object();


    /// <summary>
    /// Only this constructor sets the connector and forwarder, which Ping needs. It also subscribes
    /// to DataReceived, so events start arriving as soon as the connector reports data. The
    /// connection manager must be a CConnector, or the cast throws InvalidCastException.
    /// </summary>
    public CEventInterpreter(IConnectionManager p_Connector, ILog p_Logger)
      : this(p_Logger)
    {
      _Connector = (CConnector)p_Connector;
      _Connector.DataReceived += OnDataReceived;
      _Forwarder = new CTcpForwarder(p_Logger, p_Connector);
    }

    /// <summary>
    /// Leaves _Connector and _Forwarder null; an instance built this way can still call Translate
    /// directly.
    /// </summary>
    public CEventInterpreter(ILog p_Logger)
    {
      _Logger = p_Logger;
      _EventQueue = new Queue<ISensorEvent>(4);
    }


    /// <summary>
    /// Sends the command payload "a" on the named connection. The returned handle completes when
    /// "a" comes back on the event channel (see Translate) or when Abort runs.
    /// </summary>
    public SyncObject<CMessage> Ping(String p_ConnectionName)
    {
      CMessage cmd = new CMessage("a", p_ConnectionName);
      return Exec(cmd);
    }

    public void Abort()
    {
      // Completing the handle under the lock lets a caller waiting on Ping return even if no reply
      // ever comes, and clearing the field lets a new command start afterwards.
      lock (_Guard)
      {
        if (_SyncObj != null)
        {
          _SyncObj.SignalCompletion();
          _SyncObj = null;
        }
      }

      if (_Forwarder != null)
      {
        _Forwarder.Abort();
      }
      _Logger.Warn("event interpreter aborted");
    }


    /// <summary>
    /// Allows only one outstanding command. A second call before the first completes sends nothing;
    /// it returns a fresh handle carrying ExceptionInvalidUsage instead of throwing.
    /// </summary>
    private SyncObject<CMessage> Exec(CMessage p_Command)
    {
      SyncObject<CMessage> syncObj = new SyncObject<CMessage>();

      lock (_Guard)
      {
        if (_SyncObj == null)
        {
          _SyncObj = syncObj;
        }
        else
        {
          syncObj.AttachException(new ExceptionInvalidUsage(ID.Id, ID.IdeInvalidUsage));
          return syncObj;
        }
      }
      String connectionName = p_Command.ChannelName;
      try
      {
        _Forwarder.SendMsg(connectionName, p_Command);
      }
      catch
      {
        // If sending fails, the slot is freed only when it still holds this call's handle, because
        // a reply or Abort may already have cleared it or another command may have taken it. The
        // exception then propagates to the caller.
        lock (_Guard)
        {
          if (_SyncObj == syncObj)
          {
            _SyncObj = null;
          }
        }
        throw;
      }
      // The connection is released only after a successful send.
      _Connector.ReleaseConnection(connectionName);

      return syncObj;
    }

    /// <summary>
    /// Reads every waiting message from the connection and translates them in order. A message that
    /// fails to parse is logged and skipped, so the rest are still delivered. Null results, from
    /// the reply "a" or an unsupported payload, are not queued.
    /// </summary>
    private void ReadEvents(IConnectionManager p_ConnectionManager, String p_Connection)
    {
      CTcpReceiver receiver = new CTcpReceiver(_Logger, p_Connection, (CConnector)p_ConnectionManager);

      CMessage[] events = receiver.ReceiveMsgs();
      for (Int32 n = 0; n < events.Length; n++)
      {
        ISensorEvent sensorEvent = null;
        try
        {
          sensorEvent = Translate(events[n]);
        }
        catch (Exception ex)
        {
          _Logger.Error("error interpreting event!", ex);
        }
        if (sensorEvent != null)
        {
          _QueueEvent(sensorEvent);
        }
      }
    }

    /// <summary>
    /// Chooses a parser by payload prefix and lets the parsers' syntax exceptions propagate. It
    /// returns null for the command reply "a" and for unknown payloads, which are only logged.
    /// </summary>
    public ISensorEvent Translate(CMessage p_Message)
    {
      ISensorEvent sensorEvent = null;

      _Logger.Debug("translating event: " + p_Message.Payload);

      if (p_Message.Payload.StartsWith("EvPos"))
      {
        Int32 errorCode;
        EPositionAxis axis;
        _GetPositionEventParams(p_Message.Payload, out axis, out errorCode);
        sensorEvent = new CSensorEventMotorStopped(errorCode, axis);
      }
      else if (p_Message.Payload.StartsWith("EvLine"))
      {
        Int32 powerLevel;
        powerLevel = _GetPowerLevel(p_Message.Payload);
        sensorEvent = new CSensorEventBatteryStateChanged(powerLevel);
      }
      else if (p_Message.Payload.StartsWith("EvBat"))
      {
        // EvBat payloads are not parsed: the level is always 0, which the ePowerLevels comment
        // describes as an empty battery.
        Int32 powerLevel = 0;
        sensorEvent = new CSensorEventBatteryStateChanged(powerLevel);
      }

      else if (p_Message.Payload.StartsWith("EvKey"))
      {
        CRemoteControlKey key;
        ERemoteControlKeyAction keyAction;
        _GetRemoteControlKeyActionArgs(p_Message.Payload, out key, out keyAction);
        sensorEvent = new CSensorEventRemoteControlKeyPressed(key, keyAction);
      }
      else if (p_Message.Payload.StartsWith("EvLev"))
      {
        EInclinationPlaneState state;
        state = _GetInclinationPlaneState(p_Message.Payload);
        sensorEvent = new CSensorEventInclinationPlaneChanged(state);
      }
      else if (p_Message.Payload.StartsWith("EvMsg"))
      {
        ESystemMessage messageType;
        Int32 bitNumber;
        Boolean messageSet;
        _GetSystemMessageArgs(p_Message.Payload, out messageType, out bitNumber, out messageSet);
        sensorEvent = new CSensorEventSystemMessage(messageType, bitNumber, messageSet);
      }
      else if (p_Message.Payload.StartsWith("EvCal"))
      {
        Int32 errorCal;
        _GetCalibrationEventArgs(p_Message.Payload, out errorCal);
        sensorEvent = new CSensorEventCalibration(errorCal);
      }
      else if (p_Message.Payload.Equals("a"))
      {
        // The reply "a" completes the handle from Ping under the same lock Exec uses; when nothing
        // is pending, the reply is only logged.
        lock (_Guard)
        {
          if (_SyncObj != null)
          {
            _SyncObj.SignalCompletion();
            _SyncObj = null;
          }
          else
          {
            _Logger.Warn(String.Format("unexpectedly received {0} on event channel", p_Message.Payload));
          }
        }
      }
      else
      {
        _Logger.Warn(String.Format("unsupported event received: {0}", p_Message.Payload));
      }

      return sensorEvent;
    }


    private EInclinationPlaneState _GetInclinationPlaneState(String p_Event)
    {
      EInclinationPlaneState state;
      // Example: "EvLev: 3" splits into "", "3", "" because Split places captured groups between
      // the pieces, so sequence[1] is the digit and the state is the enum value 3. Only the digits
      // 1 to 6 match.
      Regex rx = new Regex(@"EvLev[:]\s+([123456])$");

      if (rx.IsMatch(p_Event))
      {
        string[] sequence = rx.Split(p_Event);
        int mode = Convert.ToInt32(sequence[1], 10);
        state = (EInclinationPlaneState)mode;
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
      }

      return state;
    }

    private void _GetSystemMessageArgs(String p_Event, out ESystemMessage p_MessageType,
                                       out Int32 p_MessageNumber, out Boolean p_isSet)
    {
      // Example: "EvMsg: sF 12" gives set = true, Error and bit number 12, while "EvMsg: cW 4"
      // gives set = false, Warning and 4. Whitespace is required between the letter pair and the
      // number.
      Regex rx = new Regex(@"EvMsg[:]\s+([sc])([FW])\s+(\d+)$");

      if (rx.IsMatch(p_Event))
      {
        string[] sequence = rx.Split(p_Event);
        if (sequence[1] == "s")
        {
          p_isSet = true;
        }
        else if (sequence[1] == "c")
        {
          p_isSet = false;
        }
        else
        {
          throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
        }

        if (sequence[2] == "F")
        {
          p_MessageType = ESystemMessage.Error;
        }
        else if (sequence[2] == "W")
        {
          p_MessageType = ESystemMessage.Warning;
        }
        else
        {
          throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
        }

        p_MessageNumber = Convert.ToInt32(sequence[3], 10);
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
      }
    }

    private void _GetRemoteControlKeyActionArgs(String p_Event, out CRemoteControlKey p_Key,
                                                out ERemoteControlKeyAction p_KeyAction)
    {
      // Example: "EvKey: 17d" and "EvKey: 17 d" both give key 17 with action Down, because the
      // space before the action letter is optional.
      Regex rx = new Regex(@"EvKey[:]\s+(\d+)\s*([ud])$");

      if (rx.IsMatch(p_Event))
      {
        string[] sequence = rx.Split(p_Event);
        Int32 keyId = Convert.ToInt32(sequence[1], 10);
        p_Key = new CRemoteControlKey(keyId);

        if (sequence[2] == "u")
        {
          p_KeyAction = ERemoteControlKeyAction.Up;
        }
        else if (sequence[2] == "d")
        {
          p_KeyAction = ERemoteControlKeyAction.Down;
        }
        else
        {
          throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length - 1);
        }
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
      }
    }

    private Int32 _GetPowerLevel(String p_Event)
    {
      Int32 powerLevel;

      // Each pattern needs exactly one more non-newline character after "con" or "dis" at the end
      // of the payload. A match sets the level to Connected (2) or Disconnected (1).
      Regex rxConnected = new Regex(@"EvLine[:]\s+con.$");
      Regex rxDisconnected = new Regex(@"EvLine[:]\s+dis.$");
      // EvLine:  con
      // 12345678901234
      if (rxConnected.IsMatch(p_Event))
      {
        powerLevel = (Int32)ePowerLevels.Connected;
      }
      else if (rxDisconnected.IsMatch(p_Event))
      {
        powerLevel = (Int32)ePowerLevels.Disconnected;
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length - 4);
      }
      return powerLevel;
    }

    private void _GetPositionEventParams(String p_Event, out EPositionAxis p_Axis, out Int32 p_ErrorCode)
    {
      // Example: "EvPos: H !" gives Horizontal with error 0, and "EvPos: V @E70010" gives Vertical
      // with error 70010. The axis must be a single non-space character, which GetAxis checks
      // against B, H and V.
      Regex rxPosition = new Regex(@"^EvPos:\s+(\S)\s+(\S+)$");
      //EvPos: H !
      if (rxPosition.IsMatch(p_Event))
      {
        string[] sequence = rxPosition.Split(p_Event);

        p_Axis = GetAxis(p_Event, sequence[1]);
        p_ErrorCode = _GetReturnCode(sequence[2]);
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, p_Event.Length);
      }
    }

    private void _GetCalibrationEventArgs(String p_Event, out Int32 p_ErrorCode)
    {
      // The whole remaining token goes to _GetReturnCode, so "EvCal: !" also yields error 0.
      Regex rxCalibration = new Regex(@"^EvCal:\s+(\S+)$");
      //EvCal: @E70010
      if (rxCalibration.IsMatch(p_Event))
      {
        string[] sequence = rxCalibration.Split(p_Event);

        p_ErrorCode = _GetReturnCode(sequence[1]);
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_Event, 8);
      }
    }


    private Int32 _GetReturnCode(String p_RetStr)
    {
      Int32 returnCode = 0;

      if (p_RetStr != @"!")
      {
        returnCode = _GetErrorCode(p_RetStr);
      }
      return returnCode;
    }

    private EPositionAxis GetAxis(String p_Event, String p_AxisStr)
    {
      EPositionAxis axis;

      if (p_AxisStr.Equals(Convert.ToString('B')))
      {
        axis = EPositionAxis.Both;
      }
      else if (p_AxisStr.Equals(Convert.ToString('H')))
      {
        axis = EPositionAxis.Horizontal;
      }
      else if (p_AxisStr.Equals(Convert.ToString('V')))
      {
        axis = EPositionAxis.Vertical;
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeInvalidParameterValue, p_Event, 8);
      }

      return axis;
    }

    private int _GetErrorCode(String p_ErrorStr)
    {
      int errorCode;
      // A digit run too large for Int32 makes Convert.ToInt32 throw OverflowException, which
      // ReadEvents catches and logs like a syntax error.
      Regex rxError = new Regex(@"^@E(\d+)$");
      if (rxError.IsMatch(p_ErrorStr))
      {
        string[] sequence = rxError.Split(p_ErrorStr);
        errorCode = Convert.ToInt32(sequence[1], 10);
      }
      else
      {
        throw new CExceptionEventInterface(ID.IdeSyntaxError, p_ErrorStr, 0);
      }
      return errorCode;
    }


    /// <summary>
    /// Always returns true, even when reading or translating fails. Exceptions here, including
    /// those from the receiver, are logged instead of being passed to the connector.
    /// </summary>
    private Boolean OnDataReceived(IConnectionManager p_ConnectionManager, String p_Connection)
    {
      try
      {
        ReadEvents(p_ConnectionManager, p_Connection);
      }
      catch (Exception ex)
      {
        _Logger.Error("error interpreting event!", ex);
      }
      return true;
    }

    /// <summary>
    /// Without a subscriber, the event is dequeued and dropped with a warning that names its type.
    /// </summary>
    private void _QueueEvent(ISensorEvent p_Event)
    {
      _EventQueue.Enqueue(p_Event);
      if (EventReceived != null)
      {
        EventReceived(this, _EventQueue.Dequeue());
      }
      else
      {
        ISensorEvent discardedEvent = _EventQueue.Dequeue();
        _Logger.Warn(
          String.Format("discarded queued event of type={0}",
                        discardedEvent.EventType.ToString()));
      }
    }
  }

  /// <summary>
  /// Error numbers start at IdeEventInterfaceBase, and IdeUnexpected has the same value as the
  /// base.
  /// </summary>
  public class ID
  {
    public const String Id = "CyleNor.Sensor.EventInterface";

    // Core.EventInterface EventInterface package ID 11100..11199
    public const UInt32 IdeEventInterfaceBase  = 11100;

    public const UInt32 IdeUnexpected          = 11100;
    public const UInt32 IdeInvalidArgument     = 11101;
    public const UInt32 IdeUnsupportedEvent    = 11102;
    public const UInt32 IdeSyntaxError         = 11103;
    public const UInt32 IdeLexicalError        = 11104;
    public const UInt32 IdeInvalidParameterValue = 11105;
    public const UInt32 IdeInvalidUsage        = 11106;
  }
}
