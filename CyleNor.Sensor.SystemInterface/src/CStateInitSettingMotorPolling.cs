/*
 * Handles the motor-polling step of sensor initialization. The singleton state waits for the
 * device's reply to the generic integer set-value action. An error reply is logged with its data
 * ID and value, but initialization keeps going. The state then releases the action and moves to
 * reading the serial number. Unlike the image steps, a successful reply updates no cached value.
 * Timeouts and exceptions release the action and end in cleanup exceptions.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	/// initializing state.
	/// entered while initializing sensor with motor polling time
	/// </summary>
	internal class CStateInitSettingMotorPolling : CStateInitializing
	{
		#region instance
		/// <summary>
		/// Null until Create runs and again after Delete.
		/// </summary>
		private static CStateInitSettingMotorPolling _Instance;

		public static CStateInitSettingMotorPolling Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateInitSettingMotorPolling();
		}

		public static void Delete()
		{
			_Instance = null;
		}
		#endregion

		#region implementation

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation iImplementation =
				(CSensorImplementation)p_Context;

			// Looked up by the shared integer set-value identifier, so its DataID and Value are
			// whatever the preceding state set; here they appear only in log text.
			CActionSetValue<int> aSetMotorPolling =
				(CActionSetValue<int>)p_Context.GetAction(
				(uint)EActionIdentifiers.SetIntegerValue);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aSetMotorPolling.GetServerSyncObj());

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					// An error reply is logged at error level, unlike the warnings used in the
					// image steps, and the state transition still follows.
					if (rResponse.IsError == true)
					{
						iImplementation.Logger.Error(string.Format(
							"set value {0}:{1} failed with error @E{2:0000}",
							aSetMotorPolling.DataID, aSetMotorPolling.Value, rResponse.ErrorCode));
					}

					aSetMotorPolling.Done();

					CActionGetValue aGetValue =
						(CActionGetValue)p_Context.GetAction(CActionGetValue.ActionID);
					// The get-value action is reused for the serial number by setting its ID
					// before handing it to the next state.
					aGetValue.ID = EDataIdentifier.SN;
					p_Context.ChangeState(
						CStateInitGettingSerialNumber.Instance, aGetValue);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"set value {0}:{1} timed out after {2}ms",
						aSetMotorPolling.DataID, aSetMotorPolling.Value, iImplementation.TcpTimeout));

					// Raised inside the try, so a catch block below releases the action and wraps
					// it.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aSetMotorPolling.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeSetValue,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged with the data ID and value, then the action is
				// released and the interpreter aborted.
				iImplementation.Logger.Error(string.Format(
					"set value {0}:{1} failed",
					aSetMotorPolling.DataID, aSetMotorPolling.Value), iException);

				aSetMotorPolling.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeSetValue,
					iException);
			}
		}
		#endregion
	}
}
