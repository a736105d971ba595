/*
 * Represents the sensor being off level while processing. The singleton state reports OffLevel
 * externally and waits for events showing that level was regained. An inclination event with an
 * identical plane, or a system message after which the off-level warning is clear, moves it to the
 * state that fetches the level status. Any other such event is logged, and the state is
 * re-entered. Disconnecting from here stops monitoring, then either disables the live image first
 * or goes straight to closing the command channel.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	/// <summary>
	/// processing state.
	/// entered when sensor went to not level
	/// </summary>
	internal class CStateOffLevel : CStateProcessing
	{
		#region instance
		/// <summary>
		/// Null until Create runs and after Delete.
		/// </summary>
		private static CStateOffLevel _Instance;

		public static CStateOffLevel Instance
		{
			get { return _Instance; }
		}

		public static void Create()
		{
			_Instance = new CStateOffLevel();
		}

		public static void Delete()
		{
			_Instance = null;
		}
		#endregion

		#region implementation

		public override void Disconnect(StateMachineContext p_Context)
		{
			CSensorImplementation iImplementation = (CSensorImplementation)p_Context;

			// Both monitors are stopped before any transition, on either branch.
			iImplementation.StopDataMonitoring();
			iImplementation.StopChannelMonitoring();

			// When the UDP client is running, it is stopped and the image-mode action, set to live
			// image disabled, goes to the terminating-processing state. Otherwise the command
			// channel is disconnected directly.
			if (iImplementation.IsUdpClientRunning() == true)
			{
				iImplementation.StopUdpClient();

				CActionSetImageMode aSetImageModeOff =
					(CActionSetImageMode)p_Context.GetAction(CActionSetImageMode.ActionID);
				aSetImageModeOff.ImageMode = EImageMode.LiveImageDisabled;
				p_Context.ChangeState(
					CStateTerminatingProcessing.Instance, aSetImageModeOff);
			}
			else
			{
				p_Context.ChangeState(
					CStateDisconnectingCommandChannel.Instance,
					p_Context.GetAction(CActionDisconnectCommandChannel.ActionID));
			}
		}

		public override bool InclinationLevelChanged(StateMachineContext p_Context,
			CSensorEventInclinationPlaneChanged p_Event)
		{
			CSensorImplementation iImplementation =
				(CSensorImplementation)p_Context;

			CSensorInterface iInterface =
				(CSensorInterface)iImplementation.GetInterface();

			// The event is stored before its state is checked, so the cached plane state is
			// updated on both branches.
			iImplementation.UpdateInclinationPlaneState(p_Event);

			// Only an identical plane counts as level regained; every other plane state keeps the
			// sensor off level.
			if (p_Event.State == EInclinationPlaneState.Identical)
			{
  				p_Context.ChangeState(
   					CStateGettingLevelStatus.Instance);
      		}
			else
			{
				iImplementation.Logger.Warn(string.Format(
					"unhandled level event (state={0}) processed in state StateOffLevel",
					p_Event.State.ToString()));
				// Passing this re-enters the current state instead of leaving it.
				p_Context.ChangeState(this);
			}

			// Returns false on both branches.
			return (false);
		}

		public override bool SystemMessage(StateMachineContext p_Context,
			CSensorEventSystemMessage p_Event)
		{
			CSensorImplementation iImplementation =
				(CSensorImplementation)p_Context;

			CSensorInterface iInterface =
				(CSensorInterface)iImplementation.GetInterface();

			// The message updates the sensor data first, and the off-level check below reads the
			// result.
			iImplementation.UpdateSystemMessage(p_Event);

			// The transition depends on whether the off-level warning is still set after the
			// update, not on the message type or bit.
			if (iInterface.SensorData.IsSet(ESystemWarning.OffLevel) == false)
			{
   				p_Context.ChangeState(
					CStateGettingLevelStatus.Instance);

			}
			else
			{
				iImplementation.Logger.Warn(string.Format(
					"unhandled system event (state={0} type={1} bit={2}) processed in state StateOffLevel",
					p_Event.MessageSet.ToString(), p_Event.MessageType.ToString(), p_Event.BitNumber));
				// Re-enters this state, so the sensor stays off level until a later event clears
				// the warning.
				p_Context.ChangeState(this);
			}

			return (false);
		}

		/// <summary>
		/// Lets outside callers see OffLevel whenever the machine is in this state.
		/// </summary>
		public override ESensorState GetExternalState()
		{
			return (ESensorState.OffLevel);
		}
		#endregion
	}
}
