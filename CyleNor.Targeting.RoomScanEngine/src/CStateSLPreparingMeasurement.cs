using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State of the Room Scan Engine for preparing the search of the scan plane.
	/// </summary>
	internal class CStateSLPreparingMeasurement : CStateSearchingScanPlane
	{
		#region Singleton

		private static CStateSLPreparingMeasurement _Instance;
		public static CStateSLPreparingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLPreparingMeasurement();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			//we search the plane by distance
			rsContext.TargetedDistance = rsContext.DesiredDistance * rsContext.SkipCount;

			//remove any old points
			rsContext.IterationPoints.Clear();

			//remove temporary accepted iteration
			rsContext.TemporaryAcceptedIteration = null;

			//move to next state
			p_Context.ChangeState(CStateSLCalculatingTarget.Instance);
		}
	}
}
