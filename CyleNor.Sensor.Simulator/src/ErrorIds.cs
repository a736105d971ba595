/*
 * Holds the "@E" error prefix and two codes that together form strings such as "@E0102".
 */
namespace CyleNor.Sensor.Simulator
{
    public class ErrorIds
    {
        public const string PREFIX = "@E";
        public const string CCO_VRANGE = "0102";
        public const string CCO_FACE = "0103";
     }
}
