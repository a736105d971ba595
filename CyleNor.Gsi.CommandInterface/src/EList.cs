/*
 * Action identifiers and event delegate types shared by the command interface.
 */
namespace CyleNor.Gsi.CommandInterface
{
    internal enum EActionIdentifiers
    {
        DelegateCommand = 0,
        /// <summary>
        /// States pass this value to GetAction to fetch the CActionSendResponse.
        /// </summary>
        SendResponse = 1,
    }

    public enum ECodeType
    {
        Ok = 0,
        Warning = 1,
        Error = 2
    }

    public delegate void GsiCommandReceivedHandler(CGsiCommandInterface sender, CGsiCommand command);

    /// <summary>
    /// Signature of CGsiReceiver.MessageReceived, which is raised with each parsed command.
    /// </summary>
    public delegate void GsiMessageReceivedHandler(CGsiReceiver sender, CGsiCommand command);
}
