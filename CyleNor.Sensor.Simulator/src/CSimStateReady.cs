using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Sensor.Simulator
{
	public class CSimStateReady : CSimStateProcessing
	{
		private static CSimStateReady _instance;

		public static CSimStateReady Instance => _instance;

		public static void Create()
		{
			_instance = new CSimStateReady();
		}

		public static void Delete()
		{
			_instance = null;
		}

		public override void ExecuteCommand(StateMachineContext context)
		{
			// reset positions and delays
			CSimSensorImplementation _impl = (CSimSensorImplementation)context;
			_impl.SetEventDelays(EPositionAxis.Both, -1);

			// reset the events
			_impl.Events.Clear();
			_impl.DesiredAngles.Clear();
			
			// and move to the next state
			context.ChangeState(CSimStateExecutingCommand.Instance, context.GetAction((uint)ESimActionIdentifiers.ExecuteCommand));
		}

		/// <summary>
		/// Definition of the external sensor state.
		/// </summary>
		/// <returns>External sensor state.</returns>
		public override ESensorState GetExternalState()
		{
			return ESensorState.Ready;
		}
	}
}
