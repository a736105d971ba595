using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// CStateSECalculatingTarget
	/// </summary>
	/// <remarks>
	/// The Attributes of the context (CRoomScanEngine) used in HandleTerminationEdge
	/// are the following.
	/// - Iteration (CIterations): each time a new target is computed, a new iteration is added to the collection. Mostly, it contains the maximal angles for the computation of the next target.
	/// </remarks>
	internal class CStateSECalculatingTarget : CStateSETargeting
	{
		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSECalculatingTarget _Instance = null;


		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSECalculatingTarget Instance
		{
			get
			{
				return _Instance;
			}
		}


		/// <summary>
		/// Creates an instance of CStateSECalculatingTarget.
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSECalculatingTarget();
		}


		/// <summary>
		/// Deletes the instance of CStateSECalculatingTarget.
		/// </summary>
		public static void Delete()
		{
			_Instance = null;
		}


		/// <summary>
		/// Do
		/// </summary>
		/// <param name="p_Context">
		/// The context on which to perform the action
		/// </param>
		/// <param name="p_Parameters">
		/// Parameters are not required when initiating a Termination Search
		/// </param>
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CRoomScanEngineImplementation l_Context = (CRoomScanEngineImplementation)p_Context;

			int l_SizeIterationPoints  = l_Context.IterationPoints.Count;
			l_Context.Logger.Debug("SearchingEdge: CornerType="+l_Context.CornerType);

			CModelPoint l_LastAcceptedPointInModelSpace = null;
			if (l_Context.TemporaryAcceptedIteration == null)
			{
				l_LastAcceptedPointInModelSpace = l_Context.LastValidPoint.ModelPoint;
			}
			else
			{
				l_LastAcceptedPointInModelSpace = l_Context.TemporaryAcceptedIteration.ModelPoint;
			}

			CVector l_NormalOfWall = null;
			if (l_SizeIterationPoints==0)
			{
				l_NormalOfWall = l_Context.TrackedPlane.Normal;
			}
			else
			{
				CVector l_VectorOfLastMovement = new CVector( l_LastAcceptedPointInModelSpace, l_Context.IterationPoints[l_SizeIterationPoints-1].ModelPoint);
				l_NormalOfWall = CVector.CrossProduct(l_Context.Plane.Normal,l_VectorOfLastMovement);
			}
			l_Context.Logger.Debug("CalculateTarget");
			l_Context.Logger.Debug("  Normal="+l_NormalOfWall);
			l_Context.Logger.Debug("  Distance="+l_Context.TargetedDistance.ToString("F3"));
			l_Context.SupposedWall = new CPlane(l_LastAcceptedPointInModelSpace,l_NormalOfWall);

			CVector l_DirectionOfDisplacement = CVector.CrossProduct(l_Context.SupposedWall.Normal,l_Context.Plane.Normal);
			l_Context.CheckDisplacementDirection(l_LastAcceptedPointInModelSpace, l_DirectionOfDisplacement);

			l_DirectionOfDisplacement *= ((1/l_DirectionOfDisplacement.Length) * l_Context.TargetedDistance);
			CModelPoint l_TargetPointInModelSpace = new CModelPoint(l_LastAcceptedPointInModelSpace, l_DirectionOfDisplacement);

			CSensorPoint l_TargetPointInSensorSpace = new CSensorPoint(l_TargetPointInModelSpace, l_Context.CurrentSensorLocation);
			l_Context.SetTarget(l_TargetPointInModelSpace);

			p_Context.ChangeState( CStateSEMoving.Instance, p_Context.GetAction(0));
		}
	}
}
