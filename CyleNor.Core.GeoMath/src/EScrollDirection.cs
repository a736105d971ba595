/*
 * Names four scroll directions; the default value is Up, not Undefined.
 */
namespace CyleNor.Core.GeoMath
{
    public enum EScrollDirection
    {
        Up,
        Down,
        Left,
        Right,
        Undefined
    }
}
