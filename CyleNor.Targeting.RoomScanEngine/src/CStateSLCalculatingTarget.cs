using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// State of the Room Scan Engine for searching scan plane.
	/// </summary>
	internal class CStateSLCalculatingTarget : CStateSearchingScanPlane
	{
		#region Singleton

		private static CStateSLCalculatingTarget _Instance;
		public static CStateSLCalculatingTarget Instance
		{
			get
			{
				return _Instance;
			}
		}

		public static void Create()
		{
			_Instance = new CStateSLCalculatingTarget();
		}

		public static void Delete()
		{
			_Instance = null;
		}

		#endregion

		public override void Do(CyleNor.Core.AsyncSubsystem.StateMachineContext p_Context, object[] p_Parameters)
		{
			var rsContext = (CRoomScanEngineImplementation)p_Context;

			var iterationIndex = rsContext.IterationPoints.Count;
			rsContext.Logger.Debug("SearchingScanPlane iteration=" + iterationIndex);

			if (iterationIndex > 0)
			{
				//Get point projection from plane
				var modelPoint = rsContext.IterationPoints[iterationIndex - 1].ModelPoint;

				CModelPoint targetPoint;
				//when instrument's error moves the measurement further from the plane the point is  
				//calculated using the line-plane intersection to maintain desired distance from instrument
				if ((iterationIndex > 1) && (Math.Abs(rsContext.IterationPoints[iterationIndex - 1].DistanceFromPlane -
				                                      rsContext.IterationPoints[iterationIndex - 2].DistanceFromPlane) < 1e-3))
				{
					//line from instrument to the point
					var line = new CVector(rsContext.CurrentSensorLocation.Location, modelPoint);

					var normal = CVector.CrossProduct(line, rsContext.Plane.Normal);
					normal = CVector.CrossProduct(normal, line);
					normal *= (-1) / normal.Length;

					var vector = new CVector(modelPoint, rsContext.Plane.GetPointProjection(modelPoint));
					var a = vector.Length; //distance from intersection to target plane
					var delta = a * a / CVector.ScalarProduct(normal, vector);

					normal *= delta;

					targetPoint = new CModelPoint(modelPoint, normal);
				}
				else
				{
					targetPoint = rsContext.Plane.GetPointProjection(modelPoint);
				}

				rsContext.SetTarget(targetPoint);
			}
			else
			{
				//no iteration yet: prepare the movement over the skipped points
				rsContext.PrepareContext(rsContext.DesiredDistance * rsContext.SkipCount, false, rsContext.SkipCount);
			}

			//In all cases head to the moving sub-state
			p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction((uint)EActionIdentifiers.PositionSensor));
		}
	}
}
