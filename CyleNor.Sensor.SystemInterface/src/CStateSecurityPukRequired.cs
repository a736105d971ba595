using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;
using System;

namespace CyleNor.Sensor.SystemInterface
{
  internal class CStateSecurityPukRequired : CStateConfiguringSecurity
  {
    private static CStateSecurityPukRequired _Instance;
    /// <summary>
    /// provide reference to an singleton object representing this state
    /// </summary>
    public static CStateSecurityPukRequired Instance
    {
      get { return _Instance; }
    }

    /// <summary>
    /// initialize the singleton object
    /// </summary>
    public static void Create()
    {
      _Instance = new CStateSecurityPukRequired();
    }
    /// <summary>
    /// dispose the singleton object
    /// </summary>
    public static void Delete()
    {
      _Instance = null;
    }

    /// <see cref="IStateConfigurable.Puk(StateMachineContext, EPukAction, int)"/>
    public override void Puk(StateMachineContext p_Context, EPukAction p_Action, int p_Puk)
    {
      if (p_Action == EPukAction.Check && p_Puk >= 1000000 && p_Puk <= 99999999)
      {
        var Action = (CActionPuk)p_Context.GetAction(CActionPuk.ActionID);
        Action.PukAction = p_Action;
        Action.Puk = p_Puk;
        p_Context.ChangeState(CStateSecurityCheckingPuk.Instance, Action);
      }
      else
      {
        throw new ArgumentException(
          $"\"puk c <PUK>\" allowed only (instead of \"puk {(char) p_Action} {p_Puk}\")");
      }
    }

    /// <see cref="IState.GetExternalState()"/>
    public override ESensorState GetExternalState()
    {
      return ESensorState.PukRequired;
    }
  }
}
