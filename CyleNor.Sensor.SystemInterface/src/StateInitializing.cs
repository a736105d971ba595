/*
 * Singleton states for a sensor's startup and shutdown state machine. In each state, Do blocks on
 * the sync object of an action taken from the context, decodes or checks the result, updates the
 * sensor, releases the action with Done and calls ChangeState, usually handing the same action on
 * to the next state. One chain reads system errors, then warnings, then tilt sensitivity mode, and
 * then leaves for the battery state. Other chains load the serial number and the WLAN channel, and
 * bring the platform up or down. Angle measuring, compensator unlocking and CStateInitialized
 * decide where initialization ends.
 */
using System;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;

using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

using CyleNor.Sensor.SystemInterface;

using Action = CyleNor.Core.AsyncSubsystem.Action;


namespace CyleNor.Sensor.SystemInterface
{
  /// <summary>
  /// Reads the serial number and stores it on the sensor. It then points the same get-value action
  /// at the equipment identifier and passes that action to CStateInitGettingEquipmentNumber.
  /// </summary>
  internal class CStateInitGettingSerialNumber : CStateInitializing
  {
    /// <summary>
    /// The one shared instance. It is null until Create runs and null again after Delete, so
    /// Instance is only usable between those two calls.
    /// </summary>
    static private CStateInitGettingSerialNumber _Instance;

    static public CStateInitGettingSerialNumber Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      // Overwrites any earlier instance without further cleanup, so states obtained before a
      // second Create are different objects from the new Instance.
      _Instance = new CStateInitGettingSerialNumber();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      // The context must be a CSensorImplementation. The action's server sync object is both what
      // Do waits on and what Translate decodes afterwards.
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionGetValue t_ActionGetValue = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
      // This cast runs before the try, so a sync object of another type throws
      // InvalidCastException unwrapped instead of going through the cleanup handlers.
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionGetValue.GetServerSyncObj();

      try
      {
        // Blocks for at most TcpTimeout milliseconds. Only ActionsDone and Timeout are handled;
        // any other wake reason returns from Do without calling Done or changing state.
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          // A device-side error is only logged here. The state still advances, so one failed read
          // does not halt the chain.
          if (!t_Response.IsError)
          {
            // Only the SN identifier triggers an update. Any other ID skips the update but still
            // advances.
            switch (t_ActionGetValue.ID)
            {
              case EDataIdentifier.SN:
                // Result is unboxed straight to int, so it must hold a boxed Int32. Anything else
                // throws InvalidCastException, which the general catch below handles.
                int t_Value = (int)t_Response.Result;
                t_Sensor.UpdateSerialNumber(t_Value);
                break;
            }
          }
          else
          {
            // The error code is padded to four digits, so code 42 appears as "@E0042".
            t_Sensor.Logger.Warn(String.Format("get value {0} failed with error @E{1:0000}", t_ActionGetValue.ID.ToString(), t_Response.ErrorCode));
          }
          // Done is called before the ID is changed and the action is handed on, so the next state
          // can reuse the same action object.
          t_ActionGetValue.Done();

          t_ActionGetValue.ID = EDataIdentifier.Equipment;
          p_Context.ChangeState(CStateInitGettingEquipmentNumber.Instance, t_ActionGetValue);
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("get value {0} timed out after {1}ms", t_ActionGetValue.ID.ToString(), t_Sensor.TcpTimeout));
          // This throw sits inside the try, so one of the handlers below catches it. The caller
          // therefore sees a cleanup exception wrapping it, not the ExceptionTimeout itself.
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        // Command-interface failures release the action and escalate to a cleanup-stop. They are
        // not logged here and the interpreter is not aborted.
        t_ActionGetValue.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        // Every other failure is logged and the action released, then the interpreter is aborted
        // and a cleanup-initialize exception raised. Done runs first, so the action is freed even
        // if Abort throws.
        t_Sensor.Logger.Error(String.Format("get value {0} failed", t_ActionGetValue.ID.ToString()), t_Exception);
        t_ActionGetValue.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
    }
  }

  /// <summary>
  /// Reads the system error word and stores it in the interface's accessible sensor data. It then
  /// continues to the warning read with the same action.
  /// </summary>
  internal class CStateInitGettingSystemErrors : CStateInitializing
  {
    static private CStateInitGettingSystemErrors _Instance;

    static public CStateInitGettingSystemErrors Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitGettingSystemErrors();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionGetValue t_ActionGetValue = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionGetValue.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          if (!t_Response.IsError)
          {
            // The interface is only fetched on success, and GetInterface must return a
            // CSensorInterface or the cast throws.
            CSensorInterface t_Interface = (CSensorInterface)t_Sensor.GetInterface();

            switch (t_ActionGetValue.ID)
            {
              case EDataIdentifier.SysErr:
                // Unboxing needs the exact type, so the value is unboxed as Int32 first. The
                // narrowing to UInt16 then keeps the low 16 bits in an unchecked context, so 65537
                // becomes 1.
                t_Interface.AccessibleSensorData.SetErrors((UInt16)(Int32)t_Response.Result);
                break;
            }
          }
          else
          {
            t_Sensor.Logger.Warn(String.Format("get value {0} failed with error @E{1:0000}", t_ActionGetValue.ID.ToString(), t_Response.ErrorCode));
          }
          t_ActionGetValue.Done();

          // The ID is changed after Done and before ChangeState, so the next state finds the
          // action set to SysWarn.
          t_ActionGetValue.ID = EDataIdentifier.SysWarn;
          p_Context.ChangeState(CStateInitGettingSystemWarnings.Instance, t_ActionGetValue);
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("get value {0} timed out after {1}ms", t_ActionGetValue.ID.ToString(), t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionGetValue.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error(String.Format("get value {0} failed", t_ActionGetValue.ID.ToString()), t_Exception);
        t_ActionGetValue.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
    }
  }

  /// <summary>
  /// Reads the system warnings and passes them to the sensor. It then sets the action to tilt
  /// sensitivity mode and moves to CStateInitGettingLevelSensitivity.
  /// </summary>
  internal class CStateInitGettingSystemWarnings : CStateInitializing
  {
    static private CStateInitGettingSystemWarnings _Instance;

    static public CStateInitGettingSystemWarnings Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitGettingSystemWarnings();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionGetValue t_ActionGetValue = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionGetValue.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          if (!t_Response.IsError)
          {
            switch (t_ActionGetValue.ID)
            {
              case EDataIdentifier.SysWarn:
                // Uses the same Int32-then-UInt16 conversion as the system error word, so only the
                // low 16 bits of the response reach the sensor.
                t_Sensor.UpdateSystemWarnings((UInt16)(Int32)t_Response.Result);
                break;
            }
          }
          else
          {
            t_Sensor.Logger.Warn(String.Format("get value {0} failed with error @E{1:0000}", t_ActionGetValue.ID.ToString(), t_Response.ErrorCode));
          }
          t_ActionGetValue.Done();

          // Despite the target class name, the identifier requested next is TiltSensitivityMode.
          t_ActionGetValue.ID = EDataIdentifier.TiltSensitivityMode;
          p_Context.ChangeState(CStateInitGettingLevelSensitivity.Instance, t_ActionGetValue);
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("get value {0} timed out after {1}ms", t_ActionGetValue.ID.ToString(), t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionGetValue.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error(String.Format("get value {0} failed", t_ActionGetValue.ID.ToString()), t_Exception);
        t_ActionGetValue.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
    }
  }


  /// <summary>
  /// Reads the tilt sensitivity mode and closes this get-value chain by switching to the
  /// battery-state state.
  /// </summary>
  internal class CStateInitGettingLevelSensitivity : CStateInitializing
  {
    static private CStateInitGettingLevelSensitivity _Instance;

    static public CStateInitGettingLevelSensitivity Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitGettingLevelSensitivity();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionGetValue t_ActionGetValue = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionGetValue.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          if (!t_Response.IsError)
          {
            switch (t_ActionGetValue.ID)
            {
              case EDataIdentifier.TiltSensitivityMode:
                // The integer is cast to ETiltSensorMode without a range check, so a number with
                // no named member passes through as a plain enum value.
                t_Sensor.UpdateTiltSensitivityMode((ETiltSensorMode)((Int32)t_Response.Result));
                break;
            }
          }
          else
          {
            t_Sensor.Logger.Warn(String.Format("get value {0} failed with error @E{1:0000}", t_ActionGetValue.ID.ToString(), t_Response.ErrorCode));
          }
          t_ActionGetValue.Done();

          // Unlike the earlier states, this one hands the next state the battery-state action
          // looked up from the context, not the get-value action, and sets no ID.
          p_Context.ChangeState(CStateInitGettingBatteryState.Instance, p_Context.GetAction(CActionGetBatteryState.ActionID));
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("get value {0} timed out after {1}ms", t_ActionGetValue.ID.ToString(), t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionGetValue.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error(String.Format("get value {0} failed", t_ActionGetValue.ID.ToString()), t_Exception);
        t_ActionGetValue.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
    }
  }

  /// <summary>
  /// Reads the WLAN channel number and stores it on the sensor. It then sets the action to HTime
  /// and moves to CStateInitGettingOperationHours.
  /// </summary>
  internal class CStateInitGettingWlanChannelNumber : CStateInitializing
  {
    static private CStateInitGettingWlanChannelNumber _Instance;

    static public CStateInitGettingWlanChannelNumber Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitGettingWlanChannelNumber();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionGetValue t_ActionGetValue = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionGetValue.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          if (!t_Response.IsError)
          {
            CSensorInterface t_Interface = (CSensorInterface)t_Sensor.GetInterface();

            switch (t_ActionGetValue.ID)
            {
              case EDataIdentifier.WlanChn:
                // Like the serial number, the result must be a boxed Int32; any other boxed type
                // fails the unboxing and ends in the general catch.
                int t_Value = (int)t_Response.Result;
                t_Sensor.UpdateWlanChannelNumber(t_Value);
                break;
            }
          }
          else
          {
            t_Sensor.Logger.Warn(String.Format("get value {0} failed with error @E{1:0000}", t_ActionGetValue.ID.ToString(), t_Response.ErrorCode));
          }
          t_ActionGetValue.Done();

          t_ActionGetValue.ID = EDataIdentifier.HTime;
          // The get-value action carries the HTime ID into the next state, which waits on it in
          // the same way.
          p_Context.ChangeState(CStateInitGettingOperationHours.Instance, t_ActionGetValue);
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("get value {0} timed out after {1}ms", t_ActionGetValue.ID.ToString(), t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionGetValue.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error(String.Format("get value {0} failed", t_ActionGetValue.ID.ToString()), t_Exception);
        t_ActionGetValue.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, t_Exception);
      }
    }
  }

  /// <summary>
  /// Waits for platform initialisation to finish. On success it hands the network access mode it
  /// was given to the command-channel connect action and switches to connecting.
  /// </summary>
  internal class CStateInitialisingPlatform : CStateConfiguring
  {
    static private CStateInitialisingPlatform _Instance;

    static public CStateInitialisingPlatform Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitialisingPlatform();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      // p_Parameters[0] must be a boxed ENetworkAccess. It is read before the try, so a null,
      // empty or mistyped array throws unwrapped.
      ENetworkAccess t_NetworkAccess = (ENetworkAccess)p_Parameters[0];
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      Action t_Action = p_Context.GetAction(CActionInitialisePlatform.ActionID);
      // Uses the untyped SyncObject, because only its Boolean Result is read and no message is
      // translated.
      SyncObject t_ClientSyncObj = t_Action.GetServerSyncObj();

      try
      {
        // Waits with Int32.MaxValue milliseconds, about 24.8 days, as the limit rather than
        // TcpTimeout.
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, Int32.MaxValue);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          // A false result is raised as an ExceptionTimeout carrying IdeInitialisePlatform. The
          // catch below then wraps it like any other failure.
          if ((Boolean)t_ClientSyncObj.Result)
          {
            t_Action.Done();

            CActionConnectCommandChannel t_ActionConnectCommandChannel = (CActionConnectCommandChannel)p_Context.GetAction(CActionConnectCommandChannel.ActionID);
            // The access mode is stored on the connect action before the transition, so it travels
            // with that action into CStateConnectingCommandChannel.
            t_ActionConnectCommandChannel.NetworkAccess = t_NetworkAccess;

            //  Update context to transit to connecting command channel
            p_Context.ChangeState(CStateConnectingCommandChannel.Instance, t_ActionConnectCommandChannel);
          }
          else
          {
            throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeInitialisePlatform);
          }
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("initialising platform timed out after {0}ms", t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (Exception t_Exception)
      {
        // This single handler logs with the configured platform name, releases the action and
        // raises cleanup-initialize with IdeConnect. Unlike the get-value states, it does not
        // abort the interpreter.
        t_Sensor.Logger.Error(String.Format("initialising platform {0} failed", CConfiguration.Instance.Platform.Name), t_Exception);
        t_Action.Done();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeConnect, t_Exception);
      }
    }
  }

  /// <summary>
  /// Waits for platform uninitialisation and ends in CStateDisconnected whether it succeeded,
  /// reported failure or timed out.
  /// </summary>
  internal class CStateUninitialisingPlatform : CStateConfiguring
  {
    static private CStateUninitialisingPlatform _Instance;

    static public CStateUninitialisingPlatform Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateUninitialisingPlatform();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      Action t_Action = p_Context.GetAction(CActionUninitialisePlatform.ActionID);
      SyncObject t_ClientSyncObj = t_Action.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          // A false result becomes an exception only so that the catch below logs it; it does not
          // leave Do.
          if (!((Boolean)t_ClientSyncObj.Result))
          {
            throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeUninitialisePlatform);
          }
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("uninitialising platform {0} timed out after {1}ms", CConfiguration.Instance.Platform.Name, t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (Exception t_Exception)
      {
        // Exceptions are logged and not rethrown, so a caller cannot tell a failed
        // uninitialisation from a successful one.
        t_Sensor.Logger.Error(String.Format("uninitialising platform {0} failed", CConfiguration.Instance.Platform.Name), t_Exception);
      }
      finally
      {
        // Runs on every path, so the action is released and the disconnected state is entered no
        // matter how the wait ended; no action is passed to that state.
        t_Action.Done();

        //  Update context to transit to disconnected
        p_Context.ChangeState(CStateDisconnected.Instance);
      }
    }
  }

  /// <summary>
  /// Last initialization step: starts data monitoring and picks the next state from an error code
  /// and the sensor's warning flags.
  /// </summary>
  internal class CStateInitialized : CStateInitializing
  {
    static private CStateInitialized _Instance;

    static public CStateInitialized Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitialized();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CSensorInterface t_Interface = (CSensorInterface)t_Sensor.GetInterface();

      // The error code defaults to 0 when the parameters are null or empty. When present, the
      // first element must be a boxed Int32 or the cast throws.
      Int32 t_Error = 0;
      if ((p_Parameters != null) && (p_Parameters.Length > 0))
      {
        t_Error = (Int32)p_Parameters[0];
      }

      // Monitoring starts before the branches, so it is running in all four outcomes.
      t_Sensor.StartDataMonitoring();

      // Checks run in priority order and the first match wins: out-of-range or OffLevel, then
      // initializing, then calibrating, and otherwise ready. For example, error 0 with both
      // OffLevel and LevelSensorCalibrating set goes to CStateOffLevel. Calibrating is recognised
      // from its warning flag alone.
      if (t_Error == (Int32)ESensorError.LevOutOfWorkingRange || t_Interface.SensorData.IsSet(ESystemWarning.OffLevel))
      {
        //  Update context to transit to off level
        t_Sensor.UpdateLevelMode(ELevelMode.Enabled);
        // Each of the three level branches sets the level mode to Enabled before transitioning;
        // the ready branch leaves the level mode unchanged.
        p_Context.ChangeState(CStateOffLevel.Instance);
        return;
      }
      else if (t_Error == (Int32)ESensorError.LevelSensorInitializing || t_Interface.SensorData.IsSet(ESystemWarning.LevelSensorInitializing))
      {
        //  Update context to transit to getting level status
        t_Sensor.UpdateLevelMode(ELevelMode.Enabled);
        p_Context.ChangeState(CStateGettingLevelStatus.Instance);
        return;
      }
      else if (t_Interface.SensorData.IsSet(ESystemWarning.LevelSensorCalibrating))
      {
        //  Update context to transit to calibrating level sensor
        t_Sensor.UpdateLevelMode(ELevelMode.Enabled);
        p_Context.ChangeState(CStateCalibratingLevelSensor.Instance);
        return;
      }
      else
      {
        //  Update context to transit to ready
        p_Context.ChangeState(CStateReady.Instance);
      }
    }
  }

  /// <summary>
  /// Takes the first angle reading and stores it. It then decides whether the level compensator
  /// must be resumed before initialization completes.
  /// </summary>
  internal class CStateInitMeasuringAngle : CStateInitializing
  {
    static private CStateInitMeasuringAngle _Instance;

    static public CStateInitMeasuringAngle Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitMeasuringAngle();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CSensorInterface t_Interface = (CSensorInterface)t_Sensor.GetInterface();
      CActionMeasureAngle t_ActionMeasureAngle = (CActionMeasureAngle)p_Context.GetAction(CActionMeasureAngle.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionMeasureAngle.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          // Translate runs before the error check, so a response the interpreter cannot decode
          // throws into the catch blocks below instead of being logged as a device error.
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);

          CSensorDirection t_SensorDirection;
          if (!t_Response.IsError)
          {
            // On an error response this update is skipped and the angles keep their previous
            // values, but the error code is still forwarded.
            t_SensorDirection = (CSensorDirection)t_Response.Result;
            t_Sensor.UpdateAngles(t_SensorDirection);
          }
          else
          {
            t_Sensor.Logger.Warn(String.Format("measure angle failed with error @E{0:0000}", t_Response.ErrorCode));
          }
          t_ActionMeasureAngle.Done();

          // Any level mode other than Suspend triggers a Resume request first; Suspend goes
          // straight to CStateInitialized.
          if (t_Interface.SensorData.LevelMode != ELevelMode.Suspend)
          {
            CActionSetLevelMode t_ActionSetLevelMode = (CActionSetLevelMode)p_Context.GetAction(CActionSetLevelMode.ActionID);
            t_ActionSetLevelMode.LevelMode = ELevelMode.Resume;

            // The response error code travels in the extra parameter array.
            // CStateInitUnlockingCompensator passes that array on unchanged, so CStateInitialized
            // reads it as p_Parameters[0].
            p_Context.ChangeState(CStateInitUnlockingCompensator.Instance, t_ActionSetLevelMode, new object[] { t_Response.ErrorCode });
          }
          else
          {
            //  Update context to transit to initialized state
            p_Context.ChangeState(CStateInitialized.Instance, new object[] { t_Response.ErrorCode });
          }
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          // Unlike the other states, this timeout message does not include the wait time.
          t_Sensor.Logger.Error("measure angle timed out");
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionMeasureAngle.Done();

        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeMeasureAngle, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error("measure angle failed", t_Exception);
        t_ActionMeasureAngle.Done();

        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeMeasureAngle, t_Exception);
      }
    }
  }

  /// <summary>
  /// Waits for the set-level-mode request, using the LevelMode the previous state stored on the
  /// action, and always continues to CStateInitialized.
  /// </summary>
  internal class CStateInitUnlockingCompensator : CStateInitializing
  {
    static private CStateInitUnlockingCompensator _Instance;

    static public CStateInitUnlockingCompensator Instance
    {
      get
      {
        return _Instance;
      }
    }

    static public void Create()
    {
      _Instance = new CStateInitUnlockingCompensator();
    }

    static public void Delete()
    {
      _Instance = null;
    }

    public override void Do(StateMachineContext p_Context, Object[] p_Parameters)
    {
      CSensorImplementation t_Sensor = (CSensorImplementation)p_Context;
      CActionSetLevelMode t_ActionSetLevelMode = (CActionSetLevelMode)p_Context.GetAction(CActionSetLevelMode.ActionID);
      SyncObject<CMessage> t_ClientSyncObj = (SyncObject<CMessage>)t_ActionSetLevelMode.GetServerSyncObj();

      try
      {
        EInterruptReason t_InterruptReason = p_Context.WaitOnActionDone(t_ClientSyncObj, InterruptReasonMask.WakeMaskDefault, t_Sensor.TcpTimeout);
        if (t_InterruptReason == EInterruptReason.ActionsDone)
        {
          CResponse t_Response = t_Sensor.CommandInterpreter.Translate(t_ClientSyncObj);
          // Only failure is checked and no result value is used; an error is logged and
          // initialization still finishes.
          if (t_Response.IsError)
          {
            t_Sensor.Logger.Warn(String.Format("level mode {0} failed with error @E{1:0000}", t_ActionSetLevelMode.LevelMode.ToString(), t_Response.ErrorCode));
          }
          // Done comes before the transition. The parameters from the angle measurement are passed
          // on as they are, so the error code still reaches CStateInitialized.
          t_ActionSetLevelMode.Done();

          //  Update context to transit to intitialized state
          p_Context.ChangeState(CStateInitialized.Instance, p_Parameters);
        }
        else if (t_InterruptReason == EInterruptReason.Timeout)
        {
          t_Sensor.Logger.Error(String.Format("level mode {0} timed out after {1}ms", t_ActionSetLevelMode.LevelMode.ToString(), t_Sensor.TcpTimeout));
          throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
        }
      }
      catch (CExceptionCommandInterface t_Exception)
      {
        t_ActionSetLevelMode.Done();

        // Reports IdeSetValue, matching the set request this state waits on, where the get-value
        // states report IdeGetValue.
        throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeSetValue, t_Exception);
      }
      catch (Exception t_Exception)
      {
        t_Sensor.Logger.Error(String.Format("level mode {0} failed", t_ActionSetLevelMode.LevelMode.ToString()), t_Exception);
        t_ActionSetLevelMode.Done();

        // As in the other states, Abort runs only for failures that are not command-interface
        // exceptions, after the action has been released.
        t_Sensor.CommandInterpreter.Abort();

        throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeSetValue, t_Exception);
      }
    }
  }
}
