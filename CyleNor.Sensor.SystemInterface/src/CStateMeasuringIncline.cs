/*
 * Finishes an incline measurement command. The singleton state waits for the device reply and
 * passes it to the current command's result without reading the payload. It logs an error reply,
 * releases the action and returns to ready. Unlike the angle measurement, no cached sensor value
 * is updated here. Timeouts and exceptions release the action and end in cleanup exceptions.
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
	/// entered while waiting for a response to the incline measuring command
	/// </summary>
	internal class CStateMeasuringIncline : CStateMeasuring
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete.
		/// </summary>
		private static CStateMeasuringIncline _Instance;

		public static CStateMeasuringIncline Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateMeasuringIncline();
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

			CActionMeasureIncline aMeasureIncline =
				(CActionMeasureIncline)p_Context.GetAction(CActionMeasureIncline.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aMeasureIncline.GetServerSyncObj());

			// The command context is taken before the wait and receives the reply once it arrives.
			CCommandSensor iCommand =
				(CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					// Assembled before the error check, so error replies reach the caller too.
					iCommand.AssembleResult(rResponse);

					if (rResponse.IsError == true)
					{
						iImplementation.Logger.Warn(string.Format(
							"measure inclinde failed with error @E{0:0000}",
							rResponse.ErrorCode));
					}

					// Released for success and error replies before returning to ready.
					aMeasureIncline.Done();

					p_Context.ChangeState(
						CStateReady.Instance);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"measure incline timed out after {0}ms", iImplementation.TcpTimeout));

					// Raised inside the try, so a catch block below releases the action and wraps
					// it.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aMeasureIncline.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeMeasureIncline,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged, then the action is released and the interpreter
				// aborted.
				iImplementation.Logger.Error("measure incline failed", iException);

				aMeasureIncline.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeMeasureIncline,
					iException);
			}
		}
		#endregion
	}
}
