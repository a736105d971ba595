/*
 * Common behaviour for the configuring states. When the device connection is lost, or an error
 * forces cleanup during initialise or stop, it stops channel monitoring, removes both connections
 * and then moves the machine to the uninitialising-platform state. Battery and value requests are
 * accepted but ignored while configuring, and the state reports itself as disconnected to the
 * outside.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
  /// <summary>
  /// base state for CStateConfiguringSecurity and CStateSecurityGettingPinStatus
  /// </summary>
  internal abstract class CStateConfiguring : CStateSensor
  {
    /// <see cref="IDeviceConnectionStateModel.DeviceConnectionLost(StateMachineContext)"/>
    public override void DeviceConnectionLost(StateMachineContext p_Context)
    {
      // A lost connection needs no logging here and goes straight to the teardown that
      // CleanupInitialize and CleanupStop also use.
      this._DoDisconnect(p_Context);
    }

    /// <see cref="IStateConfigurable.CleanupInitialize(StateMachineContext, Exception)"/>
    public override void CleanupInitialize(StateMachineContext p_Context,
      Exception p_ExceptionContext)
    {
      // The context is cast to the sensor implementation to reach its logger; the warning names
      // the current state and attaches the exception that triggered the cleanup.
      var Context = (CSensorImplementation)p_Context;
      Context.Logger.Warn(
        $"handling CleanupInitialize in state {p_Context.GetStateMachineEngine().GetCurrentState()} due to error", p_ExceptionContext);
      this._DoDisconnect(p_Context);
    }

    /// <see cref="IStateConfigurable.CleanupStop(StateMachineContext, Exception)"/>
    public override void CleanupStop(StateMachineContext p_Context,
      Exception p_ExceptionContext)
    {
      var Context = (CSensorImplementation)p_Context;
      Context.Logger.Warn(
        $"handling CleanupStop in state {p_Context.GetStateMachineEngine().GetCurrentState()} due to error", p_ExceptionContext);
      // Same teardown as CleanupInitialize; only the log text differs.
      this._DoDisconnect(p_Context);
    }

    /// <see cref="ISensor.GetBatteryState(StateMachineContext)"/>
    public override void GetBatteryState(StateMachineContext p_Context)
    {
    }

    /// <see cref="ISensor.GetValue(StateMachineContext, EDataIdentifier)"/>
    public override void GetValue(StateMachineContext p_Context, EDataIdentifier p_Id)
    {
    }

    /// <see cref="ISensor.GetExternalState()"/>
    public override ESensorState GetExternalState()
    {
      return ESensorState.Disconnected;
    }

    /// <summary>
    /// disconnect, ignore all errors
    /// </summary>
    /// <param name="p_Context"></param>
    private void _DoDisconnect(StateMachineContext p_Context)
    {
      var Context = (CSensorImplementation)p_Context;
      try
      {
        // Monitoring is stopped before the command and event connections are removed. If any step
        // throws, the remaining steps in the try are skipped and the error is only logged.
        Context.StopChannelMonitoring();
        Context.Connector.RemoveConnection(Context.CommandChannel);
        Context.Connector.RemoveConnection(Context.EventChannel);
      }
      catch (Exception Error)
      {
        Context.Logger.Error("failed to remove connection", Error);
      }
      finally
      {
        // The finally block makes the change to the uninitialising-platform state happen even when
        // teardown fails, and hands that state the matching action taken from the context.
        p_Context.ChangeState(CStateUninitialisingPlatform.Instance, p_Context.GetAction(CActionUninitialisePlatform.ActionID));
      }
    }
  }
}
