using System;
using System.Drawing;

using CyleNor.Core.Configuration;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

using CyleNor.GeoModel.Common;

using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Targeting.RoomScanEngine
{
	/// <summary>
	/// CStateSERecordingError is the state used when a fatal error occured during
	/// the measurement.
	/// </summary>
	/// <remarks>
	/// There is no possibility to proceed with the measurement, and the search
	/// restarts with the recovery sample distance (CStateSLMoving).
	/// </remarks>
	internal class CStateSERecordingError : CStateSearchingEdge
	{

		/// <exclude/>
		/// <summary>
		/// The singleton instance
		/// </summary>
		private static CStateSERecordingError _Instance = null;

		/// <summary>
		/// The error code of the failed measurement being recorded
		/// </summary>
		private int _ErrorCode = 0;


		/// <summary>
		/// Accessor for the singleton instance
		/// </summary>
		public static CStateSERecordingError Instance
		{
			get
			{
				return _Instance;
			}
		}


		/// <summary>
		/// Creates an instance of CStateSERecordingError.
		/// </summary>
		public static void Create()
		{
			_Instance = new CStateSERecordingError();
		}


		/// <summary>
		/// Deletes the instance of CStateSERecordingError.
		/// </summary>
		public static void Delete()
		{
			_Instance = null;
		}


		/// <summary>
		/// Do
		/// </summary>
		/// <param name="p_Context">The context on which to perform the action</param>
		/// <param name="p_Parameters">The first parameter is the error code
		/// of the failed measurement.</param>
		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CRoomScanEngineImplementation l_Context = (CRoomScanEngineImplementation)p_Context;
			if (p_Parameters != null && p_Parameters.Length > 0)
				_ErrorCode = (int)p_Parameters[0];
			int l_ErrorCode = _ErrorCode;

			Action l_Action = l_Context.GetAction(2);
			SyncObject l_ServerSyncObj = l_Action.GetServerSyncObj();

			try
			{
				EInterruptReason ir = l_Context.WaitOnActionDone(l_ServerSyncObj);
				if ( ir == EInterruptReason.ActionsDone )
				{
					CResponse l_Response = (CResponse)l_ServerSyncObj.Result;

					l_Action.Done();
					CMeasurementError l_MeasurmentError;

					if(!l_Response.IsError)
					{
						CSnapImage l_SnapImage = (CSnapImage)l_Response.Result;
						using (Bitmap l_Image = CConfiguration.Instance.Platform.JpgDecode(l_SnapImage.Data, l_SnapImage.Data.Length))
						{
							CSensorDirection l_SensorDirection = new CSensorDirection(
								l_Context.Sensor.SensorData.AxisData(EPositionAxis.Horizontal).Angle,
								l_Context.Sensor.SensorData.AxisData(EPositionAxis.Vertical).Angle,
								l_Context.Sensor.SensorData.AxisData(EPositionAxis.Horizontal).NiAngle,
								l_Context.Sensor.SensorData.AxisData(EPositionAxis.Vertical).NiAngle,
								l_Context.Sensor.SensorData.LevelMode == ELevelMode.Enabled?5:0);

							l_MeasurmentError = new CMeasurementError(
								900,
								(uint)l_ErrorCode,
								l_Image,
								l_SensorDirection);
						}
					}
					else
					{
						l_MeasurmentError = new CMeasurementError(900,(uint)l_ErrorCode);
					}
					l_Context.StoreError(l_MeasurmentError);

					l_Context.PrepareContext(RECOVERY_SAMPLE_DISTANCE, false, 0);
					p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
				}
			}
			catch
			{
				l_Action.Done();
				CMeasurementError l_MeasurmentError = new CMeasurementError(900,(uint)l_ErrorCode);
				l_Context.StoreError(l_MeasurmentError);

				l_Context.PrepareContext(RECOVERY_SAMPLE_DISTANCE, false, 0);
				p_Context.ChangeState(CStateSLMoving.Instance, p_Context.GetAction(0));
			}
		}


		/// <summary>
		/// SkipPoint
		/// </summary>
		/// <param name="p_Context">The context on which to perform the
		/// action</param>
		public override void SkipPoint(StateMachineContext p_Context)
		{
			CRoomScanEngineImplementation l_Context =
				(CRoomScanEngineImplementation)p_Context;

			// Notify the client in case the client attempts to skip during the snap
			l_Context.GetCurrentCommandContext().GetClientSyncObj().SignalCompletion();

			p_Context.ChangeState(this);
		}
	}
}
