/*
 * Completes the image-brightness step of sensor initialization. The singleton state waits for the
 * device's reply to the set-brightness action, which the image-mode state presets to normal. It
 * records an accepted value in the accessible sensor data and then hands the zoom action, preset
 * to wide, to the zoom-setting state. A device error only logs a warning, and initialization still
 * moves on. A timeout or an exception ends in a cleanup exception instead of a transition.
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
	/// entered while initializing sensor with image brightness
	/// </summary>
	internal class CStateInitSettingImageBrightness : CStateInitializing
	{
		#region instance
		/// <summary>
		/// Single shared instance. It stays null until Create runs and again after Delete, so
		/// Create must precede any transition into this state.
		/// </summary>
		private static CStateInitSettingImageBrightness _Instance;

		public static CStateInitSettingImageBrightness Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateInitSettingImageBrightness();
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

			CActionSetImageBrightness aSetImageBrightness =
				(CActionSetImageBrightness)p_Context.GetAction(
				CActionSetImageBrightness.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aSetImageBrightness.GetServerSyncObj());

			try
			{
				// Blocks until the action's sync object reports completion or TcpTimeout runs out;
				// the log text treats it as milliseconds. Any other interrupt reason leaves Do
				// without calling Done or changing state.
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					if (rResponse.IsError == false)
					{
						CSensorInterface iInterface =
							(CSensorInterface)iImplementation.GetInterface();

						// The cached brightness changes only when the device accepted the command,
						// so an error reply leaves the previous value in place.
						iInterface.AccessibleSensorData.ImageBrightness =
							aSetImageBrightness.ImageBrightness;
					}
					else
					{
						// The error code is padded to four digits, so 7 prints as @E0007.
						iImplementation.Logger.Warn(string.Format(
							"image brightness {0} failed with error @E{1:0000}",
							aSetImageBrightness.ImageBrightness.ToString(), rResponse.ErrorCode));
					}

					// Done runs for success and error replies alike, before the next action is
					// prepared.
					aSetImageBrightness.Done();

					CActionSetImageZoom aSetImageZoom =
						(CActionSetImageZoom)p_Context.GetAction(CActionSetImageZoom.ActionID);
					aSetImageZoom.ImageZoom = EImageZoom.Wide;
					p_Context.ChangeState(
						CStateInitSettingImageZoom.Instance, aSetImageZoom);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"image brightness {0} timed out after {1}ms",
						aSetImageBrightness.ImageBrightness.ToString(), iImplementation.TcpTimeout));

					// Raised inside the try, so one of the catch blocks below releases the action
					// and wraps it.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures release the action and escalate as a cleanup stop,
				// without logging or aborting the interpreter.
				aSetImageBrightness.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeImageBrightness,
					iException);
			}
			catch (System.Exception iException)
			{
				// Every other failure is logged, the action is released and the interpreter is
				// aborted before it is rethrown as a cleanup-initialize exception.
				iImplementation.Logger.Error(string.Format(
					"image brightness {0} failed", aSetImageBrightness.ImageBrightness.ToString()), iException);

				aSetImageBrightness.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeImageBrightness,
					iException);
			}
		}
		#endregion
	}
}
