using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Sensor.SystemInterface
{
  internal class CStateSecurityPinRequired : CStateConfiguringSecurity
  {
    private static CStateSecurityPinRequired _Instance;
    /// <summary>
    /// provide reference to an singleton object representing this state
    /// </summary>
    public static CStateSecurityPinRequired Instance
    {
      get { return _Instance; }
    }

    /// <summary>
    /// initialize tyhe singleton object
    /// </summary>
    public static void Create()
    {
      _Instance = new CStateSecurityPinRequired();
    }
    /// <summary>
    /// dispose the singleton object
    /// </summary>
    public static void Delete()
    {
      _Instance = null;
    }

    /// <see cref="IStateConfigurable.Pin(StateMachineContext, EPinAction, int)"/>
    public override void Pin(StateMachineContext p_Context,
      EPinAction p_Action, int p_Pin)
    {
      if (p_Action == EPinAction.Check && p_Pin > 0 && p_Pin <= 9999)
      {
        var Action = (CActionPin)p_Context.GetAction(CActionPin.ActionID);
        Action.PinAction = p_Action;
        Action.Pin = p_Pin;
        p_Context.ChangeState(CStateSecurityCheckingPin.Instance, Action);
      }
      else
      {
        throw new ArgumentException(
          $"\"pin c <PIN>\" allowed only (instead of \"pin {(char) p_Action} {p_Pin}\")");
      }
    }

    /// <see cref="IState.GetExternalState()"/>
    public override ESensorState GetExternalState()
    {
      return ESensorState.PinRequired;
    }
  }
}
