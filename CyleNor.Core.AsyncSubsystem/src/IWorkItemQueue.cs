/*
 * Contract for both work item queues: callers queue named callbacks, ask which item is running,
 * and can flush or shut the queue down.
 */
using System.Threading;

/// Interface for ordering threads
namespace CyleNor.Core.AsyncSubsystem
{
    public interface IWorkItemQueue
    {
        bool IsWorkItemRunning { get; }
        string RunningItemName { get; }

        void QueueWorkItem(string p_Name, WaitCallback p_Callback, object p_Parameter);
        void Flush();
        void Shutdown();
    }
}
