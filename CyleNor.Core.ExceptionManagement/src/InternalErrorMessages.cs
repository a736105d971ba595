namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Hold values of the error messages of the exception management interface.
    /// </summary>
    public class InternalErrorMessages
    {
        public const string Timeout = "Timeout occured";
        public const string DeviceConnectionLost = "Device connection lost";
        public const string InvalidState = "Invalid state";
    }
}
