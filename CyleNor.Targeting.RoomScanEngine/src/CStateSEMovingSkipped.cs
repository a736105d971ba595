using System;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;

using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// CStateSEMovingSkipped is the state used when the current measurement
	/// has been skipped during the motor movement.
	/// </summary>
	internal class CStateSEMovingSkipped : CStateSearchingEdge
	{

		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSEMovingSkipped _Instance = null;

		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSEMovingSkipped Instance
		{
			get
			{
				return _Instance;
			}
		}


		/// <summary>
		/// Create
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSEMovingSkipped();
		}


		/// <summary>
		/// Delete
		/// </summary>
		public static void Delete()
		{
			_Instance = null;
		}


		/// <summary>
		/// Do
		/// </summary>
		public override void Do(StateMachineContext p_Context,
			object[] p_Parameters)
		{
			CRoomScanEngineImplementation l_Context =
				(CRoomScanEngineImplementation)p_Context;

			Action l_Action = p_Context.GetAction(0);
			SyncObject l_ServerSyncObj = l_Action.GetServerSyncObj();
			EInterruptReason l_Reason = p_Context.WaitOnActionDone(l_ServerSyncObj);

			if (l_Reason == EInterruptReason.ActionsDone)
			{
				l_Action.Done();
				l_Context.SignalPointSkipped();

				l_Context.PrepareContext(l_Context.DesiredDistance, false,1);

				p_Context.ChangeState(CStateSLMoving.Instance,
					p_Context.GetAction(0));
			}
		}
	}
}
