/*
 * Abstract positioning-state subtype with no members; only derived classes can construct it.
 */
namespace CyleNor.Sensor.SystemInterface
{
    internal abstract class CStatePCPositionContinuous : CStatePositioning
    {
        protected CStatePCPositionContinuous()
        {
        }
    }
}
