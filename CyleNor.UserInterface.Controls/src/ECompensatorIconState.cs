/*
 * Enumerates four compensator icon states with explicit values 0 to 3, so cast or stored numbers
 * keep their meaning.
 */
namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// States shown by the compensator icon.
    /// </summary>
    public enum ECompensatorIconState
    {
        CompensatorInRange = 0,
        CompensatorOffRange = 1,
        CompensatorOff = 2,
        SensorDisconnected = 3,
    }
}
