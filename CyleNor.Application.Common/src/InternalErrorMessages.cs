/*
 * Fixed error message texts. Because the members are const, their values are copied into the
 * calling code when it is compiled, so changing one here requires recompiling every user of it.
 */
namespace CyleNor.Application.Common {
    /// <summary>
    /// this class defines the table of possible error messages.
    /// </summary>
    public class InternalErrorMessages {

        public const string Unexpected = "Unexpected error";
        public const string Native = "Native exception error";
        public const string Timeout = "Timeout error";
        public const string SystemStartupFailed = "System startup failure";
        public const string ConnectFailed = "Connection failed";
        public const string BadBase = "Bad base";
        public const string SensorCommandFailed = "Sensor command failed";
        public const string NotImplemented = "Not implemented";
    }
}
