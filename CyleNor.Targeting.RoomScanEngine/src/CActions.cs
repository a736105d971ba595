/*
 * Defines five state-machine actions, numbered by distinct ActionIDs 0 to 4, that the room-scan
 * engine runs as asynchronous steps. Four of them cast the shared context to
 * CRoomScanEngineImplementation and return the SyncObject of the call they start on the engine's
 * Sensor or PointFinder, so completion is tracked through that object rather than by the action.
 * Values flow from the engine into those calls: target angles for positioning, and sensor
 * location, desired distance, speed flag and projection parameters for the point search. The
 * image-snap action instead returns a SyncObject it creates itself.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.RoomScanEngine
{
	internal class CActionPositionSensor : Action
	{
		public const uint ActionID = 0;

		public CActionPositionSensor(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(ActionID, p_Context) { }

		protected override CyleNor.Core.AsyncSubsystem.SyncObject ExecuteAction()
		{
			// The cast throws InvalidCastException if the action was built with a context of any
			// other type; the other engine-using actions here share this requirement.
			CRoomScanEngineImplementation t_Engine = (CRoomScanEngineImplementation) _Context;

			// Target is read when the action executes, not when it is constructed, so the
			// horizontal and vertical angles set on the engine just before the run are the ones
			// used.
			SyncObject so = t_Engine.Sensor.PositionAbsolute(t_Engine.Target.Hz, t_Engine.Target.V);
			return so;
		}
	}

	internal class CActionMeasurePolar : Action
	{
		public const uint ActionID = 1;

		public CActionMeasurePolar(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(ActionID, p_Context) { }

		protected override CyleNor.Core.AsyncSubsystem.SyncObject ExecuteAction()
		{
			CRoomScanEngineImplementation t_Engine = (CRoomScanEngineImplementation) _Context;
			SyncObject so = t_Engine.Sensor.MeasurePolar();
			return so;
		}
	}

	internal class CActionImageSnap : Action
	{
		public const uint ActionID = 2;

		public CActionImageSnap(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(ActionID, p_Context) { }

		protected override CyleNor.Core.AsyncSubsystem.SyncObject ExecuteAction()
		{
			// Returns a SyncObject created with true without touching the engine or sensor, so
			// this step starts no device call.
			return new SyncObject(true);
		}
	}

	internal class CActionFindProjectionPoint: Action
	{
		public const uint ActionID = 3;

		public CActionFindProjectionPoint(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(ActionID, p_Context) { }

		protected override CyleNor.Core.AsyncSubsystem.SyncObject ExecuteAction()
		{
			CRoomScanEngineImplementation t_Engine = (CRoomScanEngineImplementation) _Context;
            CSensorLocation t_SensorLocation = t_Engine.MeasurementFile.CurrentSensorLocation;
			double t_DesiredDistance = t_Engine.DesiredDistance;
			bool t_SurfaceSpeedScan = t_Engine.SurfaceSpeedScan;
			CModelPoint t_CPModel;
			CProjection t_ProjPara;
			// Fills the projection parameters and model point through out arguments; it has to run
			// before FindSurfaceScanPoint, which receives both.
			t_Engine.GetPointFinderParameter(out t_ProjPara, out t_CPModel);

			
			SyncObject so = t_Engine.PointFinder.FindSurfaceScanPoint(t_CPModel, t_ProjPara, t_SensorLocation, t_DesiredDistance, t_SurfaceSpeedScan);
			return so;
		}
	}

	internal class CActionStopFindProjectionPoint: Action
	{
		public const uint ActionID = 4;

		public CActionStopFindProjectionPoint(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context) : base(ActionID, p_Context) { }

		protected override CyleNor.Core.AsyncSubsystem.SyncObject ExecuteAction()
		{
			CRoomScanEngineImplementation t_Engine = (CRoomScanEngineImplementation) _Context;
			// Ends a search started through the same PointFinder by the find-projection-point
			// action, handing back that call's SyncObject.
			SyncObject so = t_Engine.PointFinder.StopFind();
			return so;
		}
	}

}
