/*
 * Holds the text for each internal error, with constant names that parallel the ids in ID, e.g.
 * Timeout beside IdeTimeout (15001).
 */
namespace CyleNor.Sensor.Simulator
{
    public class InternalErrorMessages
    {
        //Internal Error Messages
        public const string Unexpected = "enuxpected error";
        public const string Timeout = "timeout occured";
        public const string CommandUnsupported = "command unsupported";
        public const string InvalidParameterCount = "invalid number of command parameter(s)";
        public const string InvalidParameter = "invalid command parameter";
        /// <summary>
        /// Named SocketDispose, while the parallel id is IdeSocketDisposed (15005).
        /// </summary>
        public const string SocketDispose = "socket already disposed";
    }
}
