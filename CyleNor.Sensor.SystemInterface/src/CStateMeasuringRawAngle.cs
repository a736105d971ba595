/*
 * Finishes a raw angle measurement command. The singleton state waits for the device reply and
 * passes it to the current command's result. It logs an error reply, releases the action and
 * returns to ready. No cached angle is updated here, unlike the angle measurement state. Timeouts
 * and exceptions release the action and end in cleanup exceptions instead of returning to ready.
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
	/// entered while waiting for a response to the raw angle measuring command
	/// </summary>
	internal class CStateMeasuringRawAngle : CStateMeasuring
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete.
		/// </summary>
		private static CStateMeasuringRawAngle _Instance;

		public static CStateMeasuringRawAngle Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateMeasuringRawAngle();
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

			CActionMeasureRawAngle aMeasureRawAngle =
				(CActionMeasureRawAngle)p_Context.GetAction(CActionMeasureRawAngle.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aMeasureRawAngle.GetServerSyncObj());

			// Taken before the wait; this command receives the reply.
			CCommandSensor iCommand =
				(CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					// Assembled before the error check, so the caller gets error replies too.
					iCommand.AssembleResult(rResponse);

					if (rResponse.IsError == false)
					{
						// A direct cast, so a successful reply whose result is not a raw direction
						// raises an exception that the general catch turns into a
						// cleanup-initialize failure.
						CSensorRawDirection rRawDirection = (CSensorRawDirection)rResponse.Result;
					}
					else
					{
						iImplementation.Logger.Warn(string.Format(
							"measure raw angle failed with error @E{0:0000}",
							rResponse.ErrorCode));
					}

					// Released for success and error replies before the return to ready.
					aMeasureRawAngle.Done();

					p_Context.ChangeState(
						CStateReady.Instance);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"measure raw angle timed out after {0}ms", iImplementation.TcpTimeout));

					// Raised inside the try and wrapped by a catch block below.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aMeasureRawAngle.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeMeasureRawAngle,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged, then the action is released and the interpreter
				// aborted.
				iImplementation.Logger.Error("measure raw angle failed", iException);

				aMeasureRawAngle.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeMeasureRawAngle,
					iException);
			}
		}
		#endregion
	}
}
