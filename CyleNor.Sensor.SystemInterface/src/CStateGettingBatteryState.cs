/*
 * Waits for the sensor's reply to a battery-state request, stores the result, answers the pending
 * command and returns to the state that was active before. Do blocks on the action's server sync
 * object for up to TcpTimeout. A finished action leads to translation, an update of the battery
 * state and RestoreHistory; a timeout raises ExceptionTimeout. Command-interface failures end the
 * action and escalate as a cleanup-stop. Any other failure also aborts the command interpreter and
 * escalates as a cleanup-initialize.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateGettingBatteryState' is transient! Don't reference it outside of a State Handler!
	internal class CStateGettingBatteryState : CStateProcessing
	{
		/// <summary>
		/// Set by Create and cleared by Delete, so Instance returns null outside that span.
		/// </summary>
		static CStateGettingBatteryState _Instance = null;

		public static CStateGettingBatteryState Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateGettingBatteryState();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			// The optional first parameter is the event that triggered this read. It is null when
			// no parameters are passed and is handed on unchanged to UpdateBatteryState.
			CSensorEventBatteryStateChanged changeEvent = (p_Parameters != null ? ((CSensorEventBatteryStateChanged)p_Parameters[0]) : null);
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CyleNor.Core.AsyncSubsystem.Action action = p_Context.GetAction(CActionGetBatteryState.ActionID);
			SyncObject<CMessage> syncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			//this is the CommandContext for the Request that led us into the current state (GetBatteryState)
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				// Only ActionsDone and Timeout are acted on. Any other interrupt reason leaves Do
				// without a state change, without ending the action and without an exception.
				EInterruptReason interrupt = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, implementation.TcpTimeout);
				if (interrupt == EInterruptReason.ActionsDone)
				{
					CResponse response = implementation.CommandInterpreter.Translate(syncObj);
					if (!response.IsError)
					{
						implementation.UpdateBatteryState((CSensorBatteryState)response.Result, changeEvent);
					}
					else
					{
						implementation.Logger.Warn(string.Format("get battery failed with error @E{0:0000}", response.ErrorCode));
					}
					// The result is assembled for error replies as well as successful ones, so the
					// caller gets an answer once the reply has arrived; the warning above only
					// adds a log line.
					command.AssembleResult(response);
					//And let the action die
					action.Done();
					
					// RestoreHistory goes back to the previous state instead of a fixed one such
					// as CStateReady.
					p_Context.RestoreHistory();
				}
				else if (interrupt == EInterruptReason.Timeout)
				{
					implementation.Logger.Error(string.Format("get battery timed out after {0}ms!", implementation.TcpTimeout));
					// This is thrown inside the try, so the catch (Exception) handler below
					// catches it unless the command-interface handler already does. The action is
					// ended either way, and the timeout is rethrown wrapped as the inner
					// exception.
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
				implementation.CommandInterpreter.Abort();
				action.Done();

                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetBattery, e /*p_ExceptionContext*/);
			}
		}
	}
}
