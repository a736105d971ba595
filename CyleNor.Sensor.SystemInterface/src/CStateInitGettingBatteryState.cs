/*
 * One step of the startup sequence: reads the battery state and stores it directly in the sensor
 * data, with no command to answer. When the reply arrives within TcpTimeout, a successful result
 * is written to BatteryState and an error reply is only logged. The action is then ended, and the
 * sequence goes on by configuring the set-laser-mode action with the laser Off and entering
 * CStateInitSettingLaserMode. An error reply therefore does not stop the sequence; a timeout or an
 * exception does, escalating as a cleanup-stop or a cleanup-initialize.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateInitGettingBatteryState' is transient! Don't reference it outside of a State Handler!
	internal class CStateInitGettingBatteryState : CStateInitializing
	{
		/// <summary>
		/// Set by Create and cleared by Delete; Instance returns null outside that span.
		/// </summary>
		static CStateInitGettingBatteryState _Instance = null;

		public static CStateInitGettingBatteryState Instance
		{
			get { return _Instance; }
		}
		
		public static void Create()
		{
			_Instance = new CStateInitGettingBatteryState();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CActionGetBatteryState action = (CActionGetBatteryState)p_Context.GetAction(CActionGetBatteryState.ActionID);
			SyncObject<CMessage> syncObj = (SyncObject<CMessage>)action.GetServerSyncObj();

			try
			{
				EInterruptReason interrupt = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, implementation.TcpTimeout);
				if (interrupt == EInterruptReason.ActionsDone)
				{
					CResponse response = implementation.CommandInterpreter.Translate(syncObj);
					if (!response.IsError)
					{
						CSensorInterface sensor = (CSensorInterface)implementation.GetInterface();
						CSensorBatteryState state = (CSensorBatteryState)response.Result;

						// The value is assigned directly instead of through UpdateBatteryState, so
						// no change event is involved during startup.
						sensor.AccessibleSensorData.BatteryState = state;
					}
					else
					{
						implementation.Logger.Warn(string.Format("get battery failed with error @E{0:0000}", response.ErrorCode));
					}
					//Let the action die
					action.Done();
					
					//And go on with created command context, no response is needed
					CActionSetLaserMode nextAction = (CActionSetLaserMode)p_Context.GetAction(CActionSetLaserMode.ActionID);
					// The set-laser-mode action is fetched from the context and configured with
					// Off before it is passed as the next state's parameter.
					nextAction.LaserMode = ELaserMode.Off;
					p_Context.ChangeState(CStateInitSettingLaserMode.Instance, nextAction);
				}
				else if (interrupt == EInterruptReason.Timeout)
				{
					implementation.Logger.Error(string.Format("get battery timed out after {0}ms", implementation.TcpTimeout));
					// Thrown inside the try, so one of the handlers below ends the action and
					// rethrows it wrapped.
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface e)
			{
				action.Done();

                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetBattery, e /*p_ExceptionContext*/);
			}
			catch (Exception e)
			{
				implementation.Logger.Error("get battery failed", e);
				action.Done();
				implementation.CommandInterpreter.Abort();

                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetBattery, e /*p_ExceptionContext*/);
			}
		}
	}
}
