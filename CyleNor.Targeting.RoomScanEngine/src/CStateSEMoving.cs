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
	/// CStateSEMoving
	/// </summary>
	internal class CStateSEMoving : CStateSETargeting
	{
		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSEMoving _Instance = null;


		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSEMoving Instance
		{
			get
			{
				return _Instance;
			}
		}


		/// <summary>
		/// Creates an instance of CStateSEMoving.
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSEMoving();
		}


		/// <summary>
		/// Deletes the instance of CStateSEMoving.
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

			Action l_Action = p_Context.GetAction(0);
			SyncObject l_ServerSyncObj = l_Action.GetServerSyncObj();
			EInterruptReason l_Reason = p_Context.WaitOnActionDone(l_ServerSyncObj);

			if (l_Reason == EInterruptReason.ActionsDone)
			{
				CResponse l_Response = (CResponse)l_ServerSyncObj.Result;
				l_Action.Done();

				if(!l_Response.IsError)
				{
					p_Context.ChangeState(CStateSEMeasuring.Instance, p_Context.GetAction(1));
				}
				else
				{
					p_Context.ChangeState(CStateSERecordingError.Instance, p_Context.GetAction(2), new object[] { l_Response.ErrorCode });
				}
			}
		}


		/// <summary>
		/// StopScan
		/// </summary>
		/// <param name="p_Context">The context in which to perform the action</param>
		/// <remarks>
		/// This action stops a room scan execution which has been previously
		/// initiated.
		/// Therefore changes to CStateMovingStopped.
		/// </remarks>
		public override void StopScan(StateMachineContext p_Context)
		{
			p_Context.ChangeState( CStateMovingStopped.Instance);
		}


		/// <summary>
		/// SkipPoint Implementation
		/// </summary>
		public override void SkipPoint(StateMachineContext p_Context)
		{
			p_Context.ChangeState(CStateSEMovingSkipped.Instance);
		}
	}
}
