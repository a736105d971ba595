using System;

using CyleNor.Core.Configuration;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// CStateSECheckingMeasurement
	/// </summary>
	/// <remarks>
	/// The Attributes of the context (CRoomScanEngine) used in HandleTerminationEdge
	/// are the following.
	/// - Iteration (CIterations): for each iteration the initial accepted point (the point measured in CStateSELMeasureAcceptedPoint) and the termination point are stored. Mostly, it contains the maximal angles for the computation of the next target.
	/// </remarks>
	internal class CStateSECheckingMeasurement : CStateSETargeting
	{
		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSECheckingMeasurement _Instance = null;

		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSECheckingMeasurement Instance
		{
			get
			{
				return _Instance;
			}
		}

		/// <summary>
		/// Creates an instance of CStateSECheckingMeasurement.
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSECheckingMeasurement();
		}

		/// <summary>
		/// Deletes the instance of CStateSECheckingMeasurement.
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
		/// <param name="p_Parameters">Parameters are not required when initiating
		/// a KeyPointSearch.</param>
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CRoomScanEngineImplementation l_Context = (CRoomScanEngineImplementation)p_Context;

			int l_SizeIterationPoints  = l_Context.IterationPoints.Count;
			CModelPoint l_LastAcceptedPointInModelSpace = null;
			if (l_Context.TemporaryAcceptedIteration == null)
			{
				//Compare with the last valid point for the first measured point
				l_LastAcceptedPointInModelSpace = l_Context.LastValidPoint.ModelPoint;
			}
			else
			{
				l_LastAcceptedPointInModelSpace = l_Context.TemporaryAcceptedIteration.ModelPoint;
			}

			//Calculate the deviation from target
			l_Context.IterationPoints[l_SizeIterationPoints-1].DistanceFromLastPoint = new CVector(l_LastAcceptedPointInModelSpace, l_Context.IterationPoints[l_SizeIterationPoints-1].ModelPoint).Length;
			double l_DeviationFromTargetDistance = l_Context.IterationPoints[l_SizeIterationPoints-1].DistanceFromLastPoint - l_Context.TargetedDistance;

			double l_DistanceToPlane = l_Context.Plane.GetDistance(l_Context.IterationPoints[l_SizeIterationPoints-1].ModelPoint);

			l_Context.IterationPoints[l_SizeIterationPoints-1].DistanceFromPlane = l_DistanceToPlane;

			l_Context.Logger.Debug("Deviation from target distance="+l_DeviationFromTargetDistance.ToString("F3"));
			l_Context.Logger.Debug("Deviation from plane="+l_DistanceToPlane.ToString("F3"));

			//Precondition for the right target point
			double l_TargetPrecisionInM = CConfiguration.Instance.SystemSettings.AutoscanMaxDeviation;

			//Can we swift to the recovery mode?
			bool l_Recovery = (l_Context.TargetedDistance <= 0.005);

			bool l_RecomputeTarget = false;
			if ((Math.Abs(l_DistanceToPlane)<=l_TargetPrecisionInM)&&(Math.Abs(l_DeviationFromTargetDistance)<=l_TargetPrecisionInM))
			{
				CVector l_VectorOfLastMovement = new CVector( l_LastAcceptedPointInModelSpace, l_Context.IterationPoints[l_SizeIterationPoints-1].ModelPoint);
				CVector l_ComponentDeviatedFromWall = CVector.CrossProduct(l_Context.Plane.Normal,l_VectorOfLastMovement);
				//Check if we come closer to the previous measured corner
				ECornerType l_CornerType = l_Context.GetCornerType(l_ComponentDeviatedFromWall, l_LastAcceptedPointInModelSpace);
				if(l_CornerType==ECornerType.None)
				{
					l_Context.TemporaryAcceptedIteration = l_Context.IterationPoints[l_SizeIterationPoints-1];
					l_Recovery = (l_Context.TargetedDistance <= 0.005);
					l_RecomputeTarget = !l_Recovery;
				}
				else
				{
					l_Context.CornerType = l_CornerType;
					l_RecomputeTarget = true;
				}
			}
			else if((Math.Abs(l_DistanceToPlane)<=l_TargetPrecisionInM)||(l_Context.CornerType==ECornerType.InnerShadow&&l_SizeIterationPoints>3)||(l_Context.CornerType==ECornerType.OuterShadow&&l_SizeIterationPoints>3))
			{
				l_RecomputeTarget = true;
			}
			else if (l_SizeIterationPoints>4)
			{
				l_RecomputeTarget = true;
			}

			if (l_Recovery)
			{
				if (l_Context.TemporaryAcceptedIteration != null)
				{
					p_Context.ChangeState(CStateSEAcceptingMeasurement.Instance);
				}
				else
				{
					l_Context.PrepareContext(RECOVERY_SAMPLE_DISTANCE,false,0);
					p_Context.ChangeState(
						CStateSLMoving.Instance,
						p_Context.GetAction(0));
				}
			}
			else if(l_RecomputeTarget)
			{
				if((l_Context.TargetedDistance <= 0.005) && (l_SizeIterationPoints > l_Context.MaxIterations))
				{
					p_Context.ChangeState(CStateSERecordingError.Instance,
						p_Context.GetAction(2),
						new object[] { 0 }
						);
				}
				else
				{
					l_Context.TargetedDistance = l_Context.TargetedDistance/2.0;
					l_Context.IterationPoints.Clear();
					p_Context.ChangeState(CStateSECalculatingTarget.Instance);
				}
			}
			else
			{
				if(l_SizeIterationPoints>l_Context.MaxIterations)
				{
					p_Context.ChangeState(CStateSERecordingError.Instance,
						p_Context.GetAction(2),
						new object[] { 0 }
						);
				}
				else
				{
					p_Context.ChangeState(CStateSECalculatingTarget.Instance);
				}
			}
		}
	}
}
