/*
 * Completes a generic get-value request, where the data item is chosen by the action's ID. When
 * the reply arrives within TcpTimeout, it is translated and handed to the pending command, and the
 * action is ended. For a successful reply the value is then stored. Operating hours and serial
 * number go straight into the sensor data, while pin state and tilt sensitivity mode go through
 * the implementation's update methods. Control returns to the previous state through
 * RestoreHistory. Timeouts and failures escalate as a cleanup-stop or a cleanup-initialize.
 */
using System;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	///'CStateGettingValue' is transient! Don't reference it outside of a State Handler!
	internal class CStateGettingValue : CStateProcessing
	{
		/// <summary>
		/// Set by Create and cleared by Delete; Instance is null outside that span.
		/// </summary>
		static CStateGettingValue _Instance = null;

		public static CStateGettingValue Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateGettingValue();
		}
		
		public static void Delete()
		{
			_Instance = null;
		}

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation implementation = (CSensorImplementation)p_Context;
			CActionGetValue action = (CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
			SyncObject<CMessage> syncObj = (SyncObject<CMessage>)action.GetServerSyncObj();
			//this is the CommandContext for the Request that led us into the current state (GetValue)
			CCommandSensor command = (CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason interrupt = p_Context.WaitOnActionDone(syncObj, InterruptReasonMask.WakeMaskDefault, implementation.TcpTimeout);
				if (interrupt == EInterruptReason.ActionsDone)
				{
					CResponse response = implementation.CommandInterpreter.Translate(syncObj);
					command.AssembleResult(response);
					if (response.IsError)
					{
						// action.ID names the failed item; for ID SN and error code 12 the log
						// reads "get value SN failed with error @E0012".
						implementation.Logger.Warn(string.Format("get value {0} failed with error @E{1:0000}", action.ID, response.ErrorCode));
					}
					//Let the action die
					action.Done();
					// Values are stored only for successful replies and only after Done. IDs
					// missing from the switch are still answered to the caller but are not stored
					// anywhere.
					if (!response.IsError)
					{
						CSensorInterface sensor = (CSensorInterface)implementation.GetInterface();
						switch (action.ID)
						{
							case EDataIdentifier.HTime:
								// The casts expect a double for HTime and an int for the other
								// items. A different boxed type throws InvalidCastException, which
								// the catch (Exception) handler below turns into a
								// cleanup-initialize.
								sensor.AccessibleSensorData.OperatingHours = (double)response.Result;
								break;
							case EDataIdentifier.SN:
								sensor.AccessibleSensorData.SerialNumber = (int)response.Result;
								break;
							case EDataIdentifier.PinState:
								implementation.UpdatePinStatus((int)response.Result);
								break;
							case EDataIdentifier.TiltSensitivityMode:
								implementation.UpdateTiltSensitivityMode((ETiltSensorMode)(int)response.Result);
								break;
						}
					}
					//The Value requested has to be available on next request - so don't pin it
					p_Context.RestoreHistory();
				}
				else if (interrupt == EInterruptReason.Timeout)
				{
					// The action's ID is included so the log shows which value timed out.
					implementation.Logger.Error(string.Format("get value {0} timed out after {1}ms!", action.ID, implementation.TcpTimeout));
					throw new ExceptionTimeout("CyleNor.Sensor.SystemInterface", ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface e)
			{
				action.Done();
                throw new ExceptionCleanupStop("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, e /*p_ExceptionContext*/);
			}
			catch (Exception e)
			{
				implementation.Logger.Error("get value failed", e);
				implementation.CommandInterpreter.Abort();
				action.Done();

                throw new ExceptionCleanupInitialize("CyleNor.Sensor.SystemInterface", ID.IdeGetValue, e /*p_ExceptionContext*/);
			}
		}
		
	}
}
