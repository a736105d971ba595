/*
 * Handles the last image step of sensor initialization and chooses where initialization goes next.
 * The singleton state waits for the reply to the set-zoom action, which the brightness state
 * presets to wide. It stores an accepted zoom in the accessible sensor data and releases the
 * action. If the sensor data carries the off-level or level-sensor-initializing warning, level
 * mode is disabled and the machine goes to the initialized state. Otherwise it moves on to an
 * initial angle measurement. Timeouts and exceptions end in cleanup exceptions.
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
	/// entered while initializing sensor with image zoom
	/// </summary>
	internal class CStateInitSettingImageZoom : CStateInitializing
	{
		#region instance
		/// <summary>
		/// Null until Create runs and again after Delete.
		/// </summary>
		private static CStateInitSettingImageZoom _Instance;

		public static CStateInitSettingImageZoom Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateInitSettingImageZoom();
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

			// Fetched before the wait because both the success branch and the level check below
			// read from it.
			CSensorInterface iInterface =
				(CSensorInterface)iImplementation.GetInterface();

			CActionSetImageZoom aSetImageZoom =
				(CActionSetImageZoom)p_Context.GetAction(
				CActionSetImageZoom.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aSetImageZoom.GetServerSyncObj());

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					if (rResponse.IsError == false)
					{
						// Only an accepted reply updates the cached zoom.
						iInterface.AccessibleSensorData.ImageZoom = aSetImageZoom.ImageZoom;
					}
					else
					{
						iImplementation.Logger.Warn(string.Format(
							"image zoom {0} failed with error @E{1:0000}",
							aSetImageZoom.ImageZoom.ToString(), rResponse.ErrorCode));
					}

					aSetImageZoom.Done();

					// The next step depends on the warnings present in the sensor data right now.
					// Off level, or a level sensor still initializing, leads to the initialized
					// state without an angle measurement.
					if ((iInterface.SensorData.IsSet(ESystemWarning.OffLevel)) ||
						(iInterface.SensorData.IsSet(ESystemWarning.OffLevel)) ||
						(iInterface.SensorData.IsSet(ESystemWarning.LevelSensorInitializing)))
					{
						// Level mode is disabled before entering the initialized state, which
						// receives no action.
						iImplementation.UpdateLevelMode(ELevelMode.Disabled);

						p_Context.ChangeState(
							CStateInitialized.Instance);
					}
					else
					{
						// Otherwise the measure-angle action is fetched and passed on as it is.
						p_Context.ChangeState(
							CStateInitMeasuringAngle.Instance,
							p_Context.GetAction(CActionMeasureAngle.ActionID));
					}
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"image zoom {0} timed out after {1}ms",
						aSetImageZoom.ImageZoom.ToString(), iImplementation.TcpTimeout));

					// Raised inside the try, so a catch block below releases the action and wraps
					// it.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aSetImageZoom.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeImageZoom,
					iException);
			}
			catch (System.Exception iException)
			{
				// Any other failure is logged, then the action is released and the interpreter
				// aborted before a cleanup-initialize exception is thrown.
				iImplementation.Logger.Error(string.Format(
					"image zoom {0} failed", aSetImageZoom.ImageZoom.ToString()), iException);

				aSetImageZoom.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeImageZoom,
					iException);
			}
		}
		#endregion
	}
}
