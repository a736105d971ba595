/*
 * Handles the image-mode step of sensor initialization. The singleton state waits for the device's
 * reply to the set-image-mode action, which the laser-mode state presets to live image disabled.
 * Next it passes the brightness action, preset to normal, to the brightness state. An accepted
 * value is applied through UpdateImageMode; a device error is only logged, and initialization
 * continues. Timeouts and exceptions release the action and surface as cleanup exceptions rather
 * than a transition.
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
	/// entered while initializing sensor with image mode
	/// </summary>
	internal class CStateInitSettingImageMode : CStateInitializing
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete; transitions into this state read it.
		/// </summary>
		private static CStateInitSettingImageMode _Instance;

		public static CStateInitSettingImageMode Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateInitSettingImageMode();
		}

		public static void Delete()
		{
			_Instance = null;
		}
		#endregion

		#region implementation
		/// <summary>
		/// Private, so the only instance comes from Create.
		/// </summary>
		private CStateInitSettingImageMode() : base()
		{
		}

		public override void Do(StateMachineContext p_Context, object[] p_Parameters)
		{
			CSensorImplementation iImplementation =
				(CSensorImplementation)p_Context;

			CActionSetImageMode aSetImageMode =
				(CActionSetImageMode)p_Context.GetAction(
				CActionSetImageMode.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aSetImageMode.GetServerSyncObj());

			try
			{
				// Waits up to TcpTimeout for the reply; reasons other than completion or timeout
				// fall through without Done or a state change.
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					if (rResponse.IsError == false)
					{
						// Only an accepted reply changes the implementation's image mode.
						iImplementation.UpdateImageMode(aSetImageMode.ImageMode);
					}
					else
					{
						iImplementation.Logger.Warn(string.Format(
							"image mode {0} failed with error @E{1:0000}",
							aSetImageMode.ImageMode.ToString(), rResponse.ErrorCode));
					}

					// Released before the next action is fetched, whether or not the device
					// reported an error.
					aSetImageMode.Done();

					CActionSetImageBrightness aSetImageBrightness =
						(CActionSetImageBrightness)p_Context.GetAction(
						CActionSetImageBrightness.ActionID);
					// The brightness value is fixed here, before the transition, so the next state
					// sends normal brightness.
					aSetImageBrightness.ImageBrightness = EImageBrightness.Normal;
					p_Context.ChangeState(CStateInitSettingImageBrightness.Instance,
						aSetImageBrightness);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"image mode {0} timed out after {1}ms",
						aSetImageMode.ImageMode.ToString(), iImplementation.TcpTimeout));

					// Caught below like any other exception raised in the try.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aSetImageMode.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeImageMode,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged, release the action and abort the interpreter before
				// rethrowing as cleanup-initialize.
				iImplementation.Logger.Error(string.Format(
					"image mode {0} failed", aSetImageMode.ImageMode.ToString()), iException);

				aSetImageMode.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeImageMode,
					iException);
			}
		}
		#endregion
	}
}
