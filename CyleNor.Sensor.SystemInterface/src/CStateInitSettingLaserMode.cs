/*
 * Handles the laser-mode step of sensor initialization, which leads into the image settings chain.
 * The singleton state waits for the device's reply to the set-laser-mode action and applies an
 * accepted mode through UpdateLaserMode. It then stops a running UDP client and moves to the
 * image-mode state with live image disabled. From there the chain goes on through brightness and
 * zoom. A device error is only logged; timeouts and exceptions release the action and end in
 * cleanup exceptions.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	/// initializing state plus.
	/// entered while initializing sensor with laser mode
	/// </summary>
	internal class CStateInitSettingLaserMode : CStateInitializing
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete; transitions into this state read it.
		/// </summary>
		private static CStateInitSettingLaserMode _Instance;

		public static CStateInitSettingLaserMode Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateInitSettingLaserMode();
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

			CActionSetLaserMode aSetLaserMode =
				(CActionSetLaserMode)p_Context.GetAction(
				CActionSetLaserMode.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aSetLaserMode.GetServerSyncObj());

			try
			{
				// Waits up to TcpTimeout; interrupt reasons other than completion or timeout leave
				// the state unchanged.
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					if (rResponse.IsError == false)
					{
						// Only an accepted reply changes the implementation's laser mode.
						iImplementation.UpdateLaserMode(aSetLaserMode.LaserMode);
					}
					else
					{
						iImplementation.Logger.Warn(string.Format(
							"laser mode {0} failed with error @E{1:0000}",
							aSetLaserMode.LaserMode.ToString(), rResponse.ErrorCode));
					}

					// Released on success and on error replies before the UDP check and the next
					// action.
					aSetLaserMode.Done();

					// The UDP client is stopped only when it is running, and this happens before
					// the live image is set to disabled.
					if (iImplementation.IsUdpClientRunning() == true)
					{
						iImplementation.StopUdpClient();
					}

					CActionSetImageMode aSetImageMode =
						(CActionSetImageMode)p_Context.GetAction(CActionSetImageMode.ActionID);
					// The image-mode value is fixed here, so the next state always sends live
					// image disabled.
					aSetImageMode.ImageMode = EImageMode.LiveImageDisabled;
					p_Context.ChangeState(
						CStateInitSettingImageMode.Instance, aSetImageMode);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"laser mode {0} timed out after {1}ms",
						aSetLaserMode.LaserMode.ToString(), iImplementation.TcpTimeout));

					// Caught by one of the blocks below, which release the action and wrap the
					// exception.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aSetLaserMode.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeLaserMode,
					iException);
			}
			catch (System.Exception iException)
			{
				// Any other failure is logged, the action released and the interpreter aborted
				// before a cleanup-initialize exception is thrown.
				iImplementation.Logger.Error(string.Format(
					"laser mode {0} failed", aSetLaserMode.LaserMode.ToString()), iException);

				aSetLaserMode.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeLaserMode,
					iException);
			}
		}
		#endregion
	}
}
