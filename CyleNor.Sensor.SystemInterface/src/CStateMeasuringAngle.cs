/*
 * Finishes an angle measurement command. The singleton state waits for the device reply and
 * updates the implementation's cached angles from an accepted direction. It then hands the reply
 * to the current command so the caller gets a result, releases the action and returns to the ready
 * state. Error replies are still assembled into the command result, so callers see the error.
 * Timeouts and exceptions release the action and end in cleanup exceptions instead of returning to
 * ready.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	/// processing state.
	/// entered while waiting for a response to the angle measuring command
	/// </summary>
	internal class CStateMeasuringAngle : CStateMeasuring
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete.
		/// </summary>
		private static CStateMeasuringAngle _Instance;

		public static CStateMeasuringAngle Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateMeasuringAngle();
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

			CActionMeasureAngle aMeasureAngle =
				(CActionMeasureAngle)p_Context.GetAction(CActionMeasureAngle.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aMeasureAngle.GetServerSyncObj());

			// Taken before waiting; it is the command whose result this reply completes.
			CCommandSensor iCommand =
				(CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					if (rResponse.IsError == false)
					{
						// A direct cast, so a successful reply carrying another result type raises
						// an exception that the general catch turns into a cleanup-initialize
						// failure.
						CSensorDirection rDirection = (CSensorDirection)rResponse.Result;

						iImplementation.UpdateAngles(rDirection);
					}
					else
					{
						iImplementation.Logger.Warn(string.Format(
							"measure angle failed with error @E{0:0000}",
							rResponse.ErrorCode));
					}

					// Called for both success and error replies, after the cached angles are
					// updated.
					iCommand.AssembleResult(rResponse);

					aMeasureAngle.Done();

					// The return to ready happens only after Done, so the action is free before
					// another command arrives.
					p_Context.ChangeState(
						CStateReady.Instance);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"measure angle timed out after {0}ms", iImplementation.TcpTimeout));

					// Raised inside the try and wrapped by one of the catch blocks below.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aMeasureAngle.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeMeasureAngle,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged, the action released and the interpreter aborted
				// before rethrowing as cleanup-initialize.
				iImplementation.Logger.Error("measure angle failed", iException);

				aMeasureAngle.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeMeasureAngle,
					iException);
			}
		}
		#endregion
	}
}
