using System;

using CyleNor.Core.Configuration;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.GeoModel.Common;

using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// CStateSEMeasuring
	/// </summary>
	/// <remarks>
	/// The Attributes of the context (CRoomScanEngine) used in HandleTerminationEdge
	/// are the following.
	/// - Iteration (CIterations): for each iteration the initial accepted point (the point measured in CStateSELMeasureAcceptedPoint) and the termination point are stored. Mostly, it contains the maximal angles for the computation of the next target.
	/// It is similar to KeyPointSearch.CStateDEFeedback and RoomScan.CStateLMFeedback
	/// </remarks>
	internal class CStateSEMeasuring : CStateSETargeting
	{
		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSEMeasuring _Instance = null;


		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSEMeasuring Instance
		{
			get
			{
				return _Instance;
			}
		}


		/// <summary>
		/// Creates an instance of CStateSEMeasuring.
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSEMeasuring();
		}


		/// <summary>
		/// Deletes the instance of CStateSEMeasuring.
		/// </summary>
		public static void Delete()
		{
			_Instance = null;
		}


		/// <summary>
		/// Do
		/// </summary>
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CRoomScanEngineImplementation l_Context = (CRoomScanEngineImplementation)p_Context;

			Action l_Action = p_Context.GetAction(1);
			SyncObject l_ServerSyncObj = l_Action.GetServerSyncObj();
			EInterruptReason l_Reason = p_Context.WaitOnActionDone(l_ServerSyncObj);

			if (l_Reason == EInterruptReason.ActionsDone)
			{
				CResponse l_Response = (CResponse)l_ServerSyncObj.Result;
				l_Action.Done();

				if(!l_Response.IsError)
				{
					// store the accepted point in the list
					l_Context.IterationPoints.Add(
						new CIterationPoint(
							(CSensorPoint) l_Response.Result, // The terminated point
							l_Context.CurrentSensorLocation));

					p_Context.ChangeState(CStateSECheckingMeasurement.Instance);
				}
				else
				{
					p_Context.ChangeState(CStateSERecordingError.Instance,
						p_Context.GetAction(2),
						new object[] { l_Response.ErrorCode }
						);
				}
			} //wait action done
		}


		/// <summary>
		/// StopScan
		/// </summary>
		/// <param name="p_Context">The context in which to perform the action</param>
		/// <remarks>
		/// This action stops a room scan execution which has been previously
		/// initiated.
		/// Therefore changes to CStateMeasuringStopped.
		/// </remarks>
		public override void StopScan(StateMachineContext p_Context)
		{
			p_Context.ChangeState( CStateMeasuringStopped.Instance);
		}


		/// <summary>
		/// SkipPoint Implementation
		/// </summary>
		public override void SkipPoint(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateSEMeasuringSkipped.Instance);
		}
	}
}
