/*
 * Adds the behaviour shared by the PIN/PUK security states. An explicit disconnect stops channel
 * monitoring and hands over to the command-channel disconnect state. System and inclination events
 * are answered with true without being acted on, and StartSensorInit picks the state that follows
 * a successful unlock.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
  /// <summary>
  /// base state for CStateSecurityPinRequired, CStateSecurityPukRequired and
  /// CStateSecurityLocked
  /// </summary>
  internal abstract class CStateConfiguringSecurity : CStateConfiguring
  {
    /// <see cref="IStateConfigurable.Disconnect(StateMachineContext)"/>
    public override void Disconnect(StateMachineContext p_Context)
    {
      var Context = (CSensorImplementation)p_Context;
      Context.StopChannelMonitoring();
      // Channel monitoring is stopped before the state change, so the disconnect state starts with
      // monitoring already off.
      p_Context.ChangeState(CStateDisconnectingCommandChannel.Instance, p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
    }

    /// <see cref="IStateConfigurable.SystemMessage(StateMachineContext, CSensorEventSystemMessage)"/>
    public override bool SystemMessage(StateMachineContext p_Context,
      CSensorEventSystemMessage p_Event)
    {
      return true;
    }

    /// <see cref="IStateConfigurable.InclinationLevelChanged(StateMachineContext, CSensorEventInclinationPlaneChanged)"/>
    public override bool InclinationLevelChanged(StateMachineContext p_Context,
      CSensorEventInclinationPlaneChanged p_Event)
    {
      return true;
    }

    /// <summary>
    /// go to the next state depending on the first time init setting
    /// </summary>
    /// <param name="p_Context"></param>
    protected void StartSensorInit(StateMachineContext p_Context)
    {
      var Context = (CSensorImplementation)p_Context;
      if (Context.SensorInitEnabled)
      {
        // The shared integer set-value action is loaded with MotWhile = 0 before the change, so
        // the motor-polling init state receives it already configured.
        var Action = (CActionSetValue<int>)p_Context.GetAction((uint)EActionIdentifiers.SetIntegerValue);
        Action.DataID = EDataIdentifier.MotWhile;
        Action.Value = 0;
        p_Context.ChangeState(CStateInitSettingMotorPolling.Instance, Action);
      }
      else
      {
        // With sensor init disabled, the machine goes straight to the initialized state without an
        // action.
        p_Context.ChangeState(CStateInitialized.Instance);
      }
    }
  }
}
