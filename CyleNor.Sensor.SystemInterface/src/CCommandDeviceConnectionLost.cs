/*
 * Handles a lost device connection. Execute stops the sensor's timer and queues the level-changed
 * sync object and the stop sync objects for both axes to be signalled. It then throws
 * ExceptionCleanupInitialize instead of returning.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CCommandDeviceConnectionLost : CCommandSensor
	{
		public CCommandDeviceConnectionLost(StateMachineContext p_Context)
			: base(p_Context)
		{ }

		public override bool Execute(SubsystemState p_CurrentState)
		{
			// stop monitoring thread
			CSensorImplementation _Impl = (CSensorImplementation) _Context;
			_Impl.StopTimer();

			// get SyncObjects to unlock all other threads
			CSensorStateMachineEngine _StatMach = (CSensorStateMachineEngine) _Impl.GetStateMachineEngine();
			_StatMach.AddLevelChangedSyncObjToSignal(ref _SyncObjArray);
			_StatMach.AddStopSyncObjsToSignal(EPositionAxis.Both, ref _SyncObjArray);

			// Execute never returns normally, so every sync object that should be signalled has to
			// be added to _SyncObjArray before this throw.
			throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeTcpConnectionLost);
		}
	}
}
