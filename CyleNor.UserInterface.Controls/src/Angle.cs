/*
 * Holds two angle constants, 45 and 225 degrees, exactly half a turn apart.
 */
namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Angle limits in degrees.
    /// </summary>
    internal struct Angle
    {
        public const float Up = 45f;
        public const float Down = 225f;
    }
}
