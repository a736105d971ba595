/*
 * Defines the typed events that CEventInterpreter builds from payloads and the delegate it calls
 * with them. CSensorEvent stores the event kind, an error code and a sensor state; each subclass
 * fixes the kind and adds the fields parsed from its payload. Only motor-stopped and calibration
 * events pass a parsed error code, and the others use 0. The current state is Ready unless an
 * event is built through the four-argument system message constructor.
 */
using System;

using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Sensor.EventInterface
{
  // basic typed event class
  public abstract class CSensorEvent : ISensorEvent
  {
    private EEvent        _EventType;
    private Int32         _ErrorCode;
    private ESensorState  _CurrentState;

    public EEvent EventType
    {
      get { return _EventType; }
    }
    public Int32 ErrorCode
    {
      get { return _ErrorCode; }
    }
    /// <summary>
    /// The only settable member, so a consumer can change the state after construction.
    /// </summary>
    public ESensorState CurrentState
    {
      get { return _CurrentState; }
      set { _CurrentState = value; }
    }


    protected CSensorEvent(EEvent p_EventType, Int32 p_ErrorCode, ESensorState p_CurrentState)
    {
      _EventType    = p_EventType;
      _ErrorCode    = p_ErrorCode;
      _CurrentState = p_CurrentState;
    }

    public Boolean IsError()
    {
      return !(_ErrorCode == 0);
    }
  }

  // event: motor has stopped on either axis
  public class CSensorEventMotorStopped : CSensorEvent
  {
    private EPositionAxis _Axis;

    public EPositionAxis Axis
    {
      get { return _Axis; }
    }


    public CSensorEventMotorStopped(Int32 p_ErrorCode, EPositionAxis p_Axis)
      : base(EEvent.MotorStopped, p_ErrorCode, ESensorState.Ready)
    {
      _Axis = p_Axis;
    }
  }

  // event: battery state changed
  public class CSensorEventBatteryStateChanged : CSensorEvent
  {
    /// <summary>
    /// Connected (2) or Disconnected (1) for EvLine payloads, and 0 for EvBat.
    /// </summary>
    private Int32 _Level;

    public Int32 Level
    {
      get { return _Level; }
    }


    public CSensorEventBatteryStateChanged(Int32 p_Level) 
      : base(EEvent.BatteryStateChanged, 0, ESensorState.Ready)
    {
      _Level = p_Level;
    }
  }


  /// <summary>
  /// Called synchronously by _QueueEvent on the thread that raised DataReceived; the Boolean result
  /// is not used.
  /// </summary>
  public delegate Boolean EventReceivedHandler(CEventInterpreter p_Sender, ISensorEvent p_Event);


  // event: remote control key pressed
  public class CSensorEventRemoteControlKeyPressed : CSensorEvent
  {
    private CRemoteControlKey _Key;
    private ERemoteControlKeyAction _Action;

    public CRemoteControlKey Key
    {
      get { return _Key; }
    }
    public ERemoteControlKeyAction Action
    {
      get { return _Action; }
    }


    public CSensorEventRemoteControlKeyPressed(CRemoteControlKey p_Key, ERemoteControlKeyAction p_Action) 
      : base(EEvent.RemoteControlKeyPressed, 0, ESensorState.Ready)
    {
      _Key    = p_Key;
      _Action = p_Action;
    }
  }


  // event: inclination plane state changed
  public class CSensorEventInclinationPlaneChanged : CSensorEvent
  {
    private EInclinationPlaneState _State;

    public EInclinationPlaneState State
    {
      get { return _State; }
    }


    public CSensorEventInclinationPlaneChanged(EInclinationPlaneState p_State)
      : base(EEvent.InclinationPlaneChanged, 0, ESensorState.Ready)
    {
      _State = p_State;
    }
  }


  // event: Calibration event: @E + errorCode 
  public class CSensorEventCalibration : CSensorEvent
  {
    public CSensorEventCalibration(Int32 p_ErrorCode) 
      : base(EEvent.Calibration, p_ErrorCode, ESensorState.Ready)
    {
    }
  }

  // type of system message
  public enum ESystemMessage
  { 
    Error   = 0,   // 'F'
    Warning = 1   // 'W'
  }

  // power line state of an EvLine event (battery level 0 of an EvBat event is an empty battery)
  public enum ePowerLevels
  {
    Disconnected = 1,  // 'dis'
    Connected    = 2   // 'con'
  }

  // event: system message
  public class CSensorEventSystemMessage : CSensorEvent
  {
    private ESystemMessage _MessageType;
    /// <summary>
    /// Bit position taken from the payload number, which GetSystemError and GetSystemWarning turn
    /// into a flag value.
    /// </summary>
    private Int32 _BitNumber;
    private Boolean _MessageSet;


    public ESystemMessage MessageType
    {
      get { return _MessageType; }
    }
    public Int32 BitNumber
    {
      get { return _BitNumber; }
    }
    public Boolean MessageSet
    {
      get { return _MessageSet; }
    }


    public CSensorEventSystemMessage(ESystemMessage p_MessageType, Int32 p_BitNumber, Boolean p_MessageSet) 
      : this(p_MessageType, p_BitNumber, p_MessageSet, ESensorState.Ready)
    {
    }

    public CSensorEventSystemMessage(ESystemMessage p_MessageType, Int32 p_BitNumber, Boolean p_MessageSet, ESensorState p_CurrentState) 
      : base(EEvent.SystemMessage, 0, p_CurrentState)
    {
      _MessageType = p_MessageType;
      _BitNumber = p_BitNumber;
      _MessageSet = p_MessageSet;
    }

    /// <summary>
    /// Valid only for Error messages. The bit number becomes a single-bit flag; for example, bit 3
    /// gives 8.
    /// </summary>
    public ESystemError GetSystemError()
    {
      if (_MessageType == ESystemMessage.Warning)
      {
        throw new ExceptionInvalidParameter(ID.Id,
                                            ID.IdeInvalidParameterValue);
      }
      return (ESystemError)(1 << _BitNumber);
    }

    /// <summary>
    /// Works like GetSystemError but for Warning messages; calling it on an Error message throws.
    /// </summary>
    public ESystemWarning GetSystemWarning()
    {
      if (_MessageType == ESystemMessage.Error)
      {
        throw new ExceptionInvalidParameter(ID.Id,
                                            ID.IdeInvalidParameterValue);
      }
      return (ESystemWarning)(1 << _BitNumber);
    }
  }
}
