/*
 * Wraps each room-scan request (start room scan, start surface scan, skip point, stop scan, change
 * sample distance) as a Command that the state machine executes against whatever state is current.
 * Execute casts that state to CStateRoomScanEngine and forwards to the matching state method along
 * with the context captured at construction, so the current state decides how the request is
 * handled. Every Execute returns true whatever the state does.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.RoomScanEngine
{
	internal class CCommandStartRoomScan : Command
	{
		public CCommandStartRoomScan(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context): base( p_Context) { }

		public override bool Execute(CyleNor.Core.AsyncSubsystem.SubsystemState p_CurrentState)
		{
			// Throws InvalidCastException if the current state is not a CStateRoomScanEngine; all
			// five commands depend on this.
			CStateRoomScanEngine s = (CStateRoomScanEngine)p_CurrentState;
			s.StartRoomScan(_Context);
			return true;
		}
	}

	internal class CCommandStartSurfaceScan : Command
	{
        public CCommandStartSurfaceScan(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(p_Context) { }

		public override bool Execute(CyleNor.Core.AsyncSubsystem.SubsystemState p_CurrentState)
		{
			CStateRoomScanEngine s = (CStateRoomScanEngine)p_CurrentState;
			s.StartSurfaceScan(_Context);
			return true;
		}
	}

	internal class CCommandSkipPoint : Command
	{
		public CCommandSkipPoint(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context): base(p_Context) { }

		public override bool Execute(CyleNor.Core.AsyncSubsystem.SubsystemState p_CurrentState)
		{
			CStateRoomScanEngine s = (CStateRoomScanEngine)p_CurrentState;
			s.SkipPoint(_Context);
			return true;
		}
	}

    internal class CCommandStopScan : Command
	{
		public CCommandStopScan(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context): base(p_Context) { }

		public override bool Execute(CyleNor.Core.AsyncSubsystem.SubsystemState p_CurrentState)
		{
			CStateRoomScanEngine s = (CStateRoomScanEngine)p_CurrentState;
			s.StopScan(_Context);
			return true;
		}
	}

    internal class CCommandChangeSampleDistance : Command
	{
		/// <summary>
		/// Set once at construction and passed unchanged on every execution, so the value given
		/// when the command was created is the one applied.
		/// </summary>
		private readonly double _SampleDistance;

		public CCommandChangeSampleDistance(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, double p_SampleDistance) : base(p_Context) 
		{
			_SampleDistance = p_SampleDistance;
		}

		public override bool Execute(CyleNor.Core.AsyncSubsystem.SubsystemState p_CurrentState)
		{
			CStateRoomScanEngine s = (CStateRoomScanEngine)p_CurrentState;
			s.ChangeSampleDistance(_Context, _SampleDistance);

			return true;
		}
	}
}
