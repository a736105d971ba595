using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
  internal class CStateSecurityLocked : CStateConfiguringSecurity
  {
    private static CStateSecurityLocked _Instance;
    /// <summary>
    /// provide reference to an singleton object representing this state
    /// </summary>
    public static CStateSecurityLocked Instance
    {
      get { return _Instance; }
    }

    /// <summary>
    /// initialize tyhe singleton object
    /// </summary>
    public static void Create()
    {
      _Instance = new CStateSecurityLocked();
    }
    /// <summary>
    /// dispose the singleton object
    /// </summary>
    public static void Delete()
    {
      _Instance = null;
    }

    /// <see cref="IState.GetExternalState()"/>
    public override ESensorState GetExternalState()
    {
      return ESensorState.Locked;
    }
  }
}
