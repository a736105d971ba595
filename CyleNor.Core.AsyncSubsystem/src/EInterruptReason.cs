/// EInterruptReason defines the possible interrupt reasons for delayed async
/// call completion delivery.
namespace CyleNor.Core.AsyncSubsystem
{
    public enum EInterruptReason
    {
        ActionsDone,
        CommandAboveNormal,
        CommandHigh,
        Timeout
    };
}
