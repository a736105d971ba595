/// Available queues, the item queues for activities are lower or equal.
/// Command queues must always come first, most important first.
namespace CyleNor.Core.AsyncSubsystem
{
    public enum EAsyncCallQueue
    {
        QueueHigh,
        QueueAboveNormal,
        QueueNormal,
        QueueLastItem
    };
}
