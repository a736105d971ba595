namespace CyleNor.Core.AsyncSubsystem
{
	/// The interface your subsystem has to implement
    /// There must be a class implementing the ISubsystemInterface interface in your subsystem
    /// and a factory able to create subsystem interface instances, to delegate the lifecylce methods
    /// to your subsystem.
	public interface ISubsystemInterface
	{
        /// Subsystem standard lifecycle methods

		// Startup
		void InitInstance();
		void ExitInstance();

        // Instance info
        string GetCurrentState();
        string GetSubsystemID();
        string GetInstanceInfo();
        void SetInstanceInfo(string instanceInfo);

        // Lifecycle
        SyncObject Startup();
        SyncObject Shutdown();
        SyncObject Initialize();
        SyncObject UnInitialize();
        SyncObject Start();
		SyncObject Stop();
        SyncObject Suspend();
        SyncObject Resume();

        SyncObject Cancel();
        SyncObject Abort();

        // debugging
        void NextStep();
        void SetStepWiseMode(bool enabled);
    }
}
