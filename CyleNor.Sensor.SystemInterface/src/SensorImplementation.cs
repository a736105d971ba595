/*
 * Runs one sensor as an asynchronous state machine. It is built from singleton state objects, and
 * most of them do their work in Do. Such a state looks up one action by ID, waits on that action's
 * server sync object, and turns the outcome into a command result or an exception. It then
 * releases the action with Done and switches the context to the next state. Connecting goes from
 * Disconnected through platform initialisation to the command channel, the event channel and then
 * pinging. Disconnecting goes from the command channel to the event channel to platform
 * uninitialisation, and it continues even when a step fails. A state's static Create must run
 * before its Instance is used, because Instance stays null until then.
 */
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using System;

namespace CyleNor.Sensor.SystemInterface
{
/// <summary>
/// Sensor State: Accelerating From Change Face
/// </summary>
internal class CStateCFAccelerating : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateCFAccelerating _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateCFAccelerating Instance
    {
        // Returns null until Create has run and again after Delete, so transitions such as
        // ChangeState(CStateCFAccelerating.Instance) depend on Create having been called first.
        get { return CStateCFAccelerating._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Replaces any earlier instance. The class keeps no instance fields, so all per-run data
        // lives in the context and its actions rather than in the state object.
        CStateCFAccelerating._Instance = new CStateCFAccelerating();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        // After this, Instance returns null, and any later transition that goes through Instance
        // would hand null to ChangeState.
        CStateCFAccelerating._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        // The context passed in is the sensor implementation itself. The cast gives access to its
        // logger, its TcpTimeout, its command interpreter and its axis state.
        CSensorImplementation Impl = (CSensorImplementation) p_Context;

        // The change-face action is looked up by its ID. Its server sync object is what the wait
        // below watches and what the interpreter later translates into a response.
        CActionChangeFace Action = (CActionChangeFace) p_Context.GetAction(CActionChangeFace.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        // The command currently being processed receives the translated response through
        // AssembleResult and, on error, is completed below.
        CCommandSensor Cmd = (CCommandSensor)p_Context.GetCurrentCommandContext();

        try
        {
            // Blocks until the action completes, TcpTimeout milliseconds pass, or another reason
            // in the default wake mask interrupts. Any reason other than ActionsDone or Timeout
            // matches neither branch, so Do returns without calling Done and without changing
            // state.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, Impl.TcpTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                // Translate turns the reply message into a CResponse with IsError and ErrorCode.
                // Any exception from it is handled by the catch blocks below.
                CResponse Response = Impl.CommandInterpreter.Translate(syncObj);
                // The result is assembled before branching on IsError, so the command holds the
                // response whether or not the sensor reported an error.
                Cmd.AssembleResult(Response);

                // The action is released as soon as its reply has been consumed, before the next
                // state is chosen.
                Action.Done();

                if (Response.IsError == false)
                {
                    // On success the vertical axis is marked Moving and processing continues in
                    // CStateMoving. No completion is signalled for the command at this point.
                    Impl.UpdateAxisState(EPositionAxis.Vertical, EAxisState.Moving);
                    p_Context.ChangeState(CStateMoving.Instance);
                }
                else
                {
                    // The error code is padded to four digits, so ErrorCode 42 is logged as
                    // "@E0042".
                    Impl.Logger.Warn(
                        String.Format("change face failed with error @E{0:0000}", Response.ErrorCode)
                        );
                    // On error the command is completed here, because the machine drops straight
                    // back to Ready instead of continuing the motion.
                    Cmd.SignalCompletion();
                    p_Context.ChangeState(CStateReady.Instance);
                }
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("change face timed out after {0}ms", Impl.TcpTimeout));
                // This exception is raised inside the try, so it is caught by one of the handlers
                // below rather than leaving Do directly.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (CExceptionCommandInterface x)
        {
            // A command-interface exception releases the action and escalates as a cleanup-stop.
            // The command interpreter is not aborted in this path.
            Impl.Logger.Error("bad response from sensor", x);
            Action.Done();
            throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeChangeFace, x);
        }
        catch (Exception x)
        {
            // Every other failure releases the action, aborts the command interpreter and
            // escalates as a cleanup-initialize that wraps the original exception. This includes
            // the timeout raised above unless it is a CExceptionCommandInterface.
            Impl.Logger.Error("change face failed", x);
            Action.Done();
            Impl.CommandInterpreter.Abort();
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeChangeFace, x);
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Connecting CommandChannel
/// </summary>
internal class CStateConnectingCommandChannel : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateConnectingCommandChannel _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateConnectingCommandChannel Instance
    {
        // Null before Create and after Delete.
        get { return CStateConnectingCommandChannel._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must run before the command-channel connect is started through Instance.
        CStateConnectingCommandChannel._Instance = new CStateConnectingCommandChannel();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateConnectingCommandChannel._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        // The context cast provides the timeout, the logger, the connector and the channel handles
        // used below.
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        // The connect action carries the requested NetworkAccess, which is forwarded to the
        // event-channel step on success.
        CActionConnectCommandChannel Action = (CActionConnectCommandChannel) p_Context.GetAction(CActionConnectCommandChannel.ActionID);

        try
        {
            // One timeout value is read once and reused for the log message, the wait and the
            // timeout report, so all three agree.
            int iTimeout = Impl.TcpTimeout;

            Impl.Logger.Info(String.Format("... waiting for response for {0}ms", iTimeout));
            SyncObject syncObj = Action.GetServerSyncObj();
            // Returns ActionsDone when the connect completes and Timeout after iTimeout
            // milliseconds. Any other reason falls through, leaving the state unchanged.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                Impl.Logger.Info("... succeeded");

                // The action is released before handing over. Its NetworkAccess is still read from
                // it in the next step.
                Action.Done();

                // The network access chosen at Connect travels along the chain: it is copied from
                // the command-channel action to the event-channel action, and that action is
                // passed with the transition.
                CActionConnectEventChannel Action2 = (CActionConnectEventChannel) p_Context.GetAction(CActionConnectEventChannel.ActionID);
                Action2.NetworkAccess = Action.NetworkAccess;
                p_Context.ChangeState(CStateConnectingEventChannel.Instance, Action2);
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("... timed out after {0}ms", iTimeout));
                // Caught by the general handler below together with every other failure.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeConnect);
            }
        }
        catch (Exception x)
        {
            // Any failure, a timeout included, logs at Info level, releases the action, and aborts
            // the connect of the command channel only. It then escalates as a cleanup-initialize.
            Impl.Logger.Info("... failed", x);
            Action.Done();
            Impl.Connector.AbortConnect(Impl.CommandChannel);
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeConnect, x);
        }
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.GetExternalState"/>
    /// </summary>
    public override ESensorState GetExternalState()
    {
        // Both channel-connecting states report Connecting, so from outside the two steps cannot
        // be told apart.
        return ESensorState.Connecting;
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Connecting EventChannel
/// </summary>
internal class CStateConnectingEventChannel : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateConnectingEventChannel _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateConnectingEventChannel Instance
    {
        // Null before Create and after Delete.
        get { return CStateConnectingEventChannel._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must run before the transition from the command-channel state uses Instance.
        CStateConnectingEventChannel._Instance = new CStateConnectingEventChannel();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateConnectingEventChannel._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        // This is the action that the previous state passed along with NetworkAccess already
        // copied onto it.
        CActionConnectEventChannel Action = (CActionConnectEventChannel) p_Context.GetAction(CActionConnectEventChannel.ActionID);

        try
        {
            // The wait uses the same TcpTimeout as the command-channel step, not a separate
            // event-channel value.
            int iTimeout = Impl.TcpTimeout;

            Impl.Logger.Info(String.Format("... waiting for response for {0}ms", iTimeout));
            SyncObject syncObj = Action.GetServerSyncObj();
            // Only ActionsDone and Timeout are handled. Any other reason returns without Done or a
            // transition.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                Impl.Logger.Info("... succeeded");

                // Once both channels are up, the network access is published in the sensor data
                // exposed through the interface. Disconnected.Connect reset that data at the start
                // of the connect.
                CSensorInterface SI = (CSensorInterface) Impl.GetInterface();
                SI.AccessibleSensorData.NetworkAccess = Action.NetworkAccess;
                // Done comes after NetworkAccess has been copied out of the action.
                Action.Done();

                // Channel monitoring is started only after the event channel has connected
                // successfully.
                Impl.StartChannelMonitoring();

                // The ping action is passed along with the transition into
                // CStatePingingEventChannel.
                p_Context.ChangeState(CStatePingingEventChannel.Instance, p_Context.GetAction(CActionPingEventChannel.ActionID));
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("... timed out after {0}ms", iTimeout));
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeConnect);
            }
        }
        catch (Exception x)
        {
            Impl.Logger.Info("... failed", x);
            Action.Done();
            // Only the event channel's connect is aborted here. Nothing in this handler touches
            // the command channel that was connected in the previous step.
            Impl.Connector.AbortConnect(Impl.EventChannel);
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeConnect, x);
        }
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.GetExternalState"/>
    /// </summary>
    public override ESensorState GetExternalState()
    {
        // Reported as Connecting, the same external state as the command-channel step.
        return ESensorState.Connecting;
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Created
/// </summary>
internal class CStateCreated : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateCreated _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateCreated Instance
    {
        // Null before Create and after Delete.
        get { return CStateCreated._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Creates the starting state of the machine.
        CStateCreated._Instance = new CStateCreated();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateCreated._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Startup"/>
    /// </summary>
    public override void Startup(StateMachineContext p_Context)
    {
        // Startup moves straight to Disconnected without any I/O, so CStateDisconnected.Create
        // must already have run by this point.
        p_Context.ChangeState(CStateDisconnected.Instance);
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Disconnected
/// </summary>
internal class CStateDisconnected : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateDisconnected _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateDisconnected Instance
    {
        // Null before Create and after Delete. Several other states and Created.Startup transition
        // through this property.
        get { return CStateDisconnected._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before CStateCreated.Startup runs.
        CStateDisconnected._Instance = new CStateDisconnected();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateDisconnected._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Connect"/>
    /// </summary>
    public override void Connect(StateMachineContext p_Context, ENetworkAccess p_NetworkAccess)
    {
        // Connect runs outside Do and only prepares the first connect step. No network wait
        // happens here.
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        CSensorInterface SI = (CSensorInterface) Impl.GetInterface();
        // Clears sensor data left from an earlier connection. NetworkAccess is filled in again
        // only once the event channel connects.
        SI.AccessibleSensorData.Reset();

        CActionInitialisePlatform Action = (CActionInitialisePlatform) p_Context.GetAction(CActionInitialisePlatform.ActionID);

        // The requested network access is set on the platform-initialisation action, and the same
        // value is also passed below as a transition parameter.
        Action.NetworkAccess = p_NetworkAccess;
        // ChangeState receives the target state, the action to run and a parameter array, which
        // here holds the single ENetworkAccess value.
        p_Context.ChangeState(CStateInitialisingPlatform.Instance, Action, new object[] { p_NetworkAccess });
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Shutdown"/>
    /// </summary>
    public override void Shutdown(StateMachineContext p_Context)
    {
        // Shutdown from Disconnected goes straight to Terminated, without any channel teardown.
        p_Context.ChangeState(CStateTerminated.Instance);
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Disconnect"/>
    /// </summary>
    public override void Disconnect(StateMachineContext p_Context)
    {
        // Disconnect while already disconnected re-enters this same state instead of running the
        // disconnect chain.
        p_Context.ChangeState(this);
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.CleanupInitialize"/>
    /// </summary>
    public override void CleanupInitialize(StateMachineContext p_Context, Exception p_ExceptionContext)
    {
        // reconnect not allowed
        // -> no state change
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.CleanupStop"/>
    /// </summary>
    public override void CleanupStop(StateMachineContext p_Context, Exception p_ExceptionContext)
    {
        // disconnect not meaningfull, is already disconnected
        // -> no state change
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Disconnecting CommandChannel
/// </summary>
internal class CStateDisconnectingCommandChannel : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateDisconnectingCommandChannel _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateDisconnectingCommandChannel Instance
    {
        // Null before Create and after Delete.
        get { return CStateDisconnectingCommandChannel._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before a disconnect sequence is started through Instance.
        CStateDisconnectingCommandChannel._Instance = new CStateDisconnectingCommandChannel();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateDisconnectingCommandChannel._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        // The disconnect action is looked up by its ID. Its sync object signals when the command
        // channel has been closed.
        CActionDisconnectCommandChannel Action = (CActionDisconnectCommandChannel) p_Context.GetAction(CActionDisconnectCommandChannel.ActionID);

        try
        {
            // Read once, so the wait and the timeout log report the same number of milliseconds.
            int iTimeout = Impl.TcpTimeout;

            SyncObject syncObj = Action.GetServerSyncObj();
            // ActionsDone means the disconnect finished, and Timeout means iTimeout milliseconds
            // passed. Other reasons return without Done or a transition.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                // On success the channel is logged, and the chain moves on to the event channel
                // with its disconnect action.
                Impl.Logger.Info(String.Format("disconnected {0}", Impl.CommandChannel));
                Action.Done();

                p_Context.ChangeState(CStateDisconnectingEventChannel.Instance, p_Context.GetAction(CActionDisconnectEventChannel.ActionID));
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("disconnect of {0} timed out after {1}ms", Impl.CommandChannel, iTimeout));
                // The timeout is raised inside the try, so it is handled by the catch below like
                // any other failure.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (Exception x)
        {
            // Failures are not rethrown. The action is released, the disconnect is aborted, and
            // the chain continues anyway, so a failing command channel does not stop the event
            // channel from being torn down.
            Impl.Logger.Error(String.Format("disconnect of {0} failed!", Impl.CommandChannel), x);
            Action.Done();
            // AbortDisconnect returns a flag, and a false result is logged as "skipped" rather
            // than as an error.
            bool bSucceeded = Impl.Connector.AbortDisconnect(Impl.CommandChannel);
            Impl.Logger.Warn(
                String.Format("abort disconnect of {0} {1}", Impl.CommandChannel, bSucceeded ? "succeeded" : "skipped")
                );
            // The same transition as the success path, so teardown always proceeds to the event
            // channel once an exception has been caught.
            p_Context.ChangeState(CStateDisconnectingEventChannel.Instance, p_Context.GetAction(CActionDisconnectEventChannel.ActionID));
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Disconnecting EventChannel
/// </summary>
internal class CStateDisconnectingEventChannel : CStateConfiguring
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateDisconnectingEventChannel _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateDisconnectingEventChannel Instance
    {
        // Null before Create and after Delete.
        get { return CStateDisconnectingEventChannel._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before the command-channel disconnect transitions here.
        CStateDisconnectingEventChannel._Instance = new CStateDisconnectingEventChannel();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateDisconnectingEventChannel._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        // The action handed over by the command-channel disconnect step.
        CActionDisconnectEventChannel Action = (CActionDisconnectEventChannel) p_Context.GetAction(CActionDisconnectEventChannel.ActionID);

        try
        {
            int iTimeout = Impl.TcpTimeout;

            SyncObject syncObj = Action.GetServerSyncObj();
            // Uses the same TcpTimeout as the command-channel disconnect. Unmatched reasons return
            // without a transition.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                Impl.Logger.Info(String.Format("disconnected {0}", Impl.EventChannel));
                Action.Done();

                // After the event channel closes, the platform is uninitialised using its own
                // action.
                p_Context.ChangeState(CStateUninitialisingPlatform.Instance, p_Context.GetAction(CActionUninitialisePlatform.ActionID));
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("disconnect of {0} timed out after {1}ms", Impl.EventChannel, iTimeout));
                // Handled by the catch below, which continues the teardown instead of propagating.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (Exception x)
        {
            // As in the command-channel step, a failure is logged, the disconnect is aborted and
            // teardown still moves on to platform uninitialisation.
            Impl.Logger.Error(String.Format("disconnect of {0} failed!", Impl.EventChannel), x);
            Action.Done();
            // The flag only selects the wording of the log message below and does not change the
            // next state.
            bool bSucceeded = Impl.Connector.AbortDisconnect(Impl.EventChannel);
            Impl.Logger.Warn(
                String.Format("abort disconnect of {0} {1}", Impl.EventChannel, bSucceeded ? "succeeded" : "skipped")
                );
            // The same transition as on success, so the platform is uninitialised even when this
            // channel failed to close cleanly.
            p_Context.ChangeState(CStateUninitialisingPlatform.Instance, p_Context.GetAction(CActionUninitialisePlatform.ActionID));
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Executing srv command
/// </summary>
internal class CStateExecutingSrv : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateExecutingSrv _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateExecutingSrv Instance
    {
        // Null before Create and after Delete.
        get { return CStateExecutingSrv._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before a service command is dispatched through Instance.
        CStateExecutingSrv._Instance = new CStateExecutingSrv();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateExecutingSrv._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;

        // The service-command action also holds the command text, which is quoted in the log
        // messages.
        CActionSrvExec Action = (CActionSrvExec) p_Context.GetAction(CActionSrvExec.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        CCommandSensor Cmd = (CCommandSensor)p_Context.GetCurrentCommandContext();

        try
        {
            // Waits up to TcpTimeout milliseconds. Reasons other than ActionsDone and Timeout
            // return without a transition.
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, Impl.TcpTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                // Unlike the other processing states, the reply is not passed through the
                // interpreter. The raw message payload is wrapped as a SrvExec response, so no
                // IsError check happens here.
                CResponse Response = new CResponse(ECommand.SrvExec, syncObj.Result.Payload);
                Cmd.AssembleResult(Response);

                Action.Done();
                // A completed service command always returns the machine to Ready.
                p_Context.ChangeState(CStateReady.Instance);
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("service command \"{0}\" timed out after {1}ms", Action.Command, Impl.TcpTimeout));
                // Raised inside the try, so the handlers below convert it.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (CExceptionCommandInterface x)
        {
            // A command-interface exception releases the action and becomes a cleanup-stop without
            // logging here and without aborting the interpreter.
            Action.Done();
            throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeSrvExec, x);
        }
        catch (Exception x)
        {
            // Any other failure, a timeout included unless it matches the first catch, is logged.
            // The action is then released, the interpreter aborted and a cleanup-initialize
            // raised.
            Impl.Logger.Error(String.Format("service command \"{0}\" failed", Action.Command));
            Action.Done();
            Impl.CommandInterpreter.Abort();
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeSrvExec, x);
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Getting Face
/// </summary>
internal class CStateGettingFace : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateGettingFace _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateGettingFace Instance
    {
        // Null before Create and after Delete.
        get { return CStateGettingFace._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before a get-face command is dispatched through Instance.
        CStateGettingFace._Instance = new CStateGettingFace();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateGettingFace._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;

        CActionGetFace Action = (CActionGetFace) p_Context.GetAction(CActionGetFace.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        CCommandSensor Cmd = (CCommandSensor)p_Context.GetCurrentCommandContext();

        // This wait uses the overload without a mask or timeout, and there is no try block, so
        // exceptions from Translate or AssembleResult propagate from Do unconverted.
        EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj);
        // Any reason other than ActionsDone returns without calling Done and without changing
        // state.
        if (eReason == EInterruptReason.ActionsDone)
        {
            // Error responses are assembled like successful ones, with no logging or separate
            // branch.
            CResponse Response = Impl.CommandInterpreter.Translate(syncObj);
            Cmd.AssembleResult(Response);

            Action.Done();
            // Returns to Ready whether or not the sensor reported an error.
            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Getting Image Center
/// </summary>
internal class CStateGettingImageCenter : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateGettingImageCenter _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateGettingImageCenter Instance
    {
        // Null before Create and after Delete.
        get { return CStateGettingImageCenter._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before an image-center command is dispatched through Instance.
        CStateGettingImageCenter._Instance = new CStateGettingImageCenter();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateGettingImageCenter._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;

        CActionImageCenter Action = (CActionImageCenter) p_Context.GetAction(CActionImageCenter.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        // Impl and p_Context are the same object, so this is the same command context that other
        // states obtain through p_Context.
        CCommandSensor Cmd = (CCommandSensor)Impl.GetCurrentCommandContext();

        // The default wait overload, with no timeout argument and no exception conversion in this
        // state.
        EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj);
        if (eReason == EInterruptReason.ActionsDone)
        {
            CResponse Response = Impl.CommandInterpreter.Translate(syncObj);
            // An error reply is only logged here. It is still assembled into the command result,
            // and the state returns to Ready just as on success.
            if (Response.IsError == true)
            {
                // ErrorCode is padded to four digits, so 7 appears as "@E0007".
                Impl.Logger.Warn(String.Format("\"ic\" failed with error @E{0:0000}", Response.ErrorCode));
            }
            Cmd.AssembleResult(Response);

            Action.Done();
            p_Context.ChangeState(CStateReady.Instance);
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Getting Image Level
/// </summary>
internal class CStateGettingImageLevel : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateGettingImageLevel _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateGettingImageLevel Instance
    {
        // Null before Create and after Delete.
        get { return CStateGettingImageLevel._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before an image-level command is dispatched through Instance.
        CStateGettingImageLevel._Instance = new CStateGettingImageLevel();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateGettingImageLevel._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;

        CActionImageLevel Action = (CActionImageLevel) p_Context.GetAction(CActionImageLevel.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        CCommandSensor Cmd = (CCommandSensor)p_Context.GetCurrentCommandContext();

        try
        {
            // Image level gets three times the TCP timeout, so a TcpTimeout of 2000 ms gives a
            // 6000 ms wait.
            int iTimeout = Impl.TcpTimeout * 3;

            EInterruptReason eEvent = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eEvent == EInterruptReason.ActionsDone)
            {
                // The translated response carries a CSnapImage as its Result when the sensor
                // reports no error.
                CResponse Response = Impl.CommandInterpreter.Translate(syncObj);
                if (Response.IsError == false)
                {
                    // The snap image object is not handed to the command. A substitute response
                    // with the same command and error code carries only the image's Data.
                    CSnapImage Image = Response.Result as CSnapImage;
                    CResponse SubstituteResponse = new CResponse(Response.Command, Response.ErrorCode);
                    SubstituteResponse.Result = Image.Data;
                    Cmd.AssembleResult(SubstituteResponse);
                }
                else
                {
                    // The resolution is cast to char to appear in the "il" command text of the log
                    // message.
                    Impl.Logger.Warn(
                        String.Format("\"il {0}\" failed with error @E{1:0000}", (char)Action.ImageResolution, Response.ErrorCode)
                        );
                    // On error the translated response is assembled unchanged, so the caller sees
                    // the sensor's error code.
                    Cmd.AssembleResult(Response);
                }

                // Done and the return to Ready follow both the success and the error branch.
                Action.Done();
                p_Context.ChangeState(CStateReady.Instance);
            }
            else if (eEvent == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("\"il {0}\" timed out after {1}ms", (char)Action.ImageResolution, iTimeout));
                // Raised inside the try, so it is converted by the handlers below.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (CExceptionCommandInterface x)
        {
            // A command-interface exception releases the action and escalates as a cleanup-stop,
            // without aborting the interpreter.
            Action.Done();
            throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeImageLevel, x);
        }
        catch (Exception x)
        {
            // Other failures are logged with the resolution, then the action is released, the
            // interpreter aborted and a cleanup-initialize raised.
            Impl.Logger.Error(String.Format("\"il {0}\" failed", (char)Action.ImageResolution));
            Action.Done();
            Impl.CommandInterpreter.Abort();
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeImageLevel, x);
        }
    }

    #endregion Operations


}


/// <summary>
/// Sensor State: Getting Image Snap
/// </summary>
internal class CStateGettingImageSnap : CStateProcessing
{
    #region Attributes

    /// <summary>
    /// Singleton implementation
    /// </summary>
    private static CStateGettingImageSnap _Instance;

    #endregion Attributes


    #region Properties

    /// <summary>
    /// Singleton implementation
    /// </summary>
    public static CStateGettingImageSnap Instance
    {
        // Null before Create and after Delete.
        get { return CStateGettingImageSnap._Instance; }
    }

    #endregion Properties


    #region Operations

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Create"/>
    /// </summary>
    public static void Create()
    {
        // Must exist before an image-snap command is dispatched through Instance.
        CStateGettingImageSnap._Instance = new CStateGettingImageSnap();
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Delete"/>
    /// </summary>
    public static void Delete()
    {
        CStateGettingImageSnap._Instance = null;
    }

    /// <summary>
    /// <see cref="CyleNor.Core.AsyncSubsystem.State.Do"/>
    /// </summary>
    public override void Do(StateMachineContext p_Context, params object[] p_Parameters)
    {
        CSensorImplementation Impl = (CSensorImplementation) p_Context;
        CActionImageSnap Action = (CActionImageSnap) p_Context.GetAction(CActionImageSnap.ActionID);
        SyncObject<CMessage> syncObj = (SyncObject<CMessage>)Action.GetServerSyncObj();
        CCommandSensor Cmd = (CCommandSensor)Impl.GetCurrentCommandContext();

        try
        {
            // The wait scales with the requested resolution: with a factor of 4 and a TcpTimeout
            // of 2000 ms, the wait is 8000 ms.
            int iTimeout = Impl.TcpTimeout * Definitions.GetTimeoutFactor(Action.ImageResolution);
            EInterruptReason eReason = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, iTimeout);
            if (eReason == EInterruptReason.ActionsDone)
            {
                CResponse Response = Impl.CommandInterpreter.Translate(syncObj);
                // The result is assembled before IsError is checked, so the command holds the
                // response in both outcomes.
                Cmd.AssembleResult(Response);

                // The snap action is released before either transition.
                Action.Done();
                if (Response.IsError == false)
                {
                    // A successful snap does not return to Ready. It continues into angle
                    // measurement, passing the measure-angle action along.
                    p_Context.ChangeState(CStateMeasuringAngle.Instance, p_Context.GetAction(CActionMeasureAngle.ActionID));
                }
                else
                {
                    // ToString gives the resolution's enum name for this log, unlike the char cast
                    // used in the image-level state.
                    Impl.Logger.Warn(
                        String.Format("image snap {0} failed with error @E{1:0000}", Action.ImageResolution.ToString(), Response.ErrorCode)
                        );
                    // An error reply ends the snap and returns the machine to Ready without
                    // measuring the angle.
                    p_Context.ChangeState(CStateReady.Instance);
                }
            }
            else if (eReason == EInterruptReason.Timeout)
            {
                Impl.Logger.Error(String.Format("image snap {0} timed out after {1}ms", Action.ImageResolution.ToString(), iTimeout));
                // Reports the scaled timeout actually waited, not the base TcpTimeout.
                throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
            }
        }
        catch (CExceptionCommandInterface x)
        {
            // A command-interface exception releases the action and escalates as a cleanup-stop.
            Action.Done();
            throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeImageSnap, x);
        }
        catch (Exception x)
        {
            // Any other failure, a timeout included unless it matches the first catch, is logged.
            // The action is then released, the interpreter aborted and a cleanup-initialize
            // raised.
            Impl.Logger.Error(String.Format("image snap {0} failed", Action.ImageResolution.ToString()));
            Action.Done();
            Impl.CommandInterpreter.Abort();
            throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeImageSnap, x);
        }
    }

    #endregion Operations


}


}
