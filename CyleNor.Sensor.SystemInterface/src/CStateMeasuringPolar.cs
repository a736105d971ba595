/*
 * Finishes a polar measurement command. The singleton state waits for the device reply and stamps
 * the sensor's serial number onto a returned point. It then passes the reply to the current
 * command's result, logs an error reply, releases the action and returns to ready. The serial
 * number comes from the accessible sensor data held by the interface. Timeouts and exceptions
 * release the action and end in cleanup exceptions instead of a transition.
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
	/// entered while waiting for a response to the polar measuring command
	/// </summary>
	internal class CStateMeasuringPolar : CStateMeasuring
	{
		#region instance
		/// <summary>
		/// Null until Create runs and again after Delete.
		/// </summary>
		private static CStateMeasuringPolar _Instance;

		public static CStateMeasuringPolar Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateMeasuringPolar();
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

			// Needed only for the serial number stamped onto the measured point.
			CSensorInterface iInterface =
				(CSensorInterface)iImplementation.GetInterface();

			CActionMeasurePolar aMeasurePolar =
				(CActionMeasurePolar)p_Context.GetAction(CActionMeasurePolar.ActionID);

			SyncObject<CMessage> iSyncObject =
				(SyncObject<CMessage>)(aMeasurePolar.GetServerSyncObj());

			CCommandSensor iCommand =
				(CCommandSensor)p_Context.GetCurrentCommandContext();

			try
			{
				EInterruptReason iInterrupt = p_Context.WaitOnActionDone(iSyncObject,
					InterruptReasonMask.WakeMaskDefault, iImplementation.TcpTimeout);

				if (iInterrupt == EInterruptReason.ActionsDone)
				{
					CResponse rResponse = iImplementation.CommandInterpreter.Translate(iSyncObject);

					// The as cast yields null when the result is not a sensor point, and then the
					// stamping is skipped.
					CSensorPoint iPoint = (rResponse.Result as CSensorPoint);
					if (iPoint != null)
					{
						// Stamped before AssembleResult so that the point handed to the caller
						// already carries the serial number.
						iPoint.SensorSerialNumber = iInterface.AccessibleSensorData.SerialNumber;
					}
					iCommand.AssembleResult(rResponse);

					// The log comes after assembly, so error replies reach the caller whether or
					// not logging succeeds.
					if (rResponse.IsError == true)
					{
						iImplementation.Logger.Warn(string.Format(
							"measure polar failed with error @E{0:0000}",
							rResponse.ErrorCode));
					}

					// Released for every completed reply before returning to ready.
					aMeasurePolar.Done();

					p_Context.ChangeState(
						CStateReady.Instance);
				}
				else if (iInterrupt == EInterruptReason.Timeout)
				{
					iImplementation.Logger.Error(string.Format(
						"measure polar timed out after {0}ms", iImplementation.TcpTimeout));

					// Raised inside the try and wrapped by one of the catch blocks below.
					throw new ExceptionTimeout(ID.Id, ID.IdeTimeout);
				}
			}
			catch (CExceptionCommandInterface iException)
			{
				// Command-interface failures escalate as a cleanup stop without logging or an
				// interpreter abort.
				aMeasurePolar.Done();

				throw new ExceptionCleanupStop(ID.Id,
					ID.IdeMeasurePolar,
					iException);
			}
			catch (System.Exception iException)
			{
				// Other failures are logged, the action released and the interpreter aborted
				// before a cleanup-initialize exception.
				iImplementation.Logger.Error("measure polar failed", iException);

				aMeasurePolar.Done();

				iImplementation.CommandInterpreter.Abort();

				throw new ExceptionCleanupInitialize(ID.Id,
					ID.IdeMeasurePolar,
					iException);
			}
		}
		#endregion
	}
}
