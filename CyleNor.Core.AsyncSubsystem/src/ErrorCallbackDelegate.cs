/// <summary>
/// !!! BEWARE: Error callback procedures must not throw an exception. If they do,
/// !!! the work item queue supervision will fail and the calling thread is deadlocked!
/// </summary>
/// <param name="p_Name">The name of the work item causing the exception</param>
/// <param name="p_Exception">The exception itself</param>
namespace CyleNor.Core.AsyncSubsystem
{
    public delegate void ErrorCallbackDelegate(string p_Name, System.Exception p_Exception);
}
