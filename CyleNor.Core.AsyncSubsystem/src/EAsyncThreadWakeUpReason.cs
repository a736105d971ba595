/// Wake up reasons for the internal impelementation thread
namespace CyleNor.Core.AsyncSubsystem
{
    public enum EAsyncThreadWakeUpReason
    {
        WakeUpTerminateThread,
        WakeUpCommandNormal,
        WakeUpCommandAboveNormal,
        WakeUpCommandHigh,
        WakeUpImplEvent,
        WakeUpTimeout,
        WakeUpLastItem
    };
}
