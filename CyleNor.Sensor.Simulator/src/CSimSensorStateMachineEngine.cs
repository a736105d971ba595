using System.Diagnostics.CodeAnalysis;

using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Sensor.Simulator
{
	public class CSimSensorStateMachineEngine : CyleNor.Core.AsyncSubsystem.StateMachineEngine
	{
		/// <summary>
		/// Creates a new state machine engine with subsystem specific states and actions.
		/// </summary>
		public CSimSensorStateMachineEngine(StateMachineContext context) : base(context) { }

		#region Base class overrides

		protected override State BuildStateMachine()
		{
			// create all singleton instances
			CSimStateReady.Create();
			CSimStateExecutingCommand.Create();
			CSimStateEventPending.Create();
			CSimStateExecutingCommandEventPending.Create();
			CSimStateExecutingCommandSendingEvent.Create();
			CSimStateExecutingCommandActionPending.Create();
			CSimStateSendingEvent.Create();
			return CSimStateReady.Instance;
		}

		/// <summary>
		/// Creates all actions. Should be overridden to create subsystem specific actions.
		/// </summary>
		/// <returns></returns>
		protected override Action[] CreateActions()
		{
			Action[] actions =
				{
					new CSimActionExecuteCommand(_Context),
					new CSimActionSendEvent(_Context)
				};
			return actions;
		}

		public override void DeleteStateMachine()
		{
			CSimStateReady.Delete();
			CSimStateExecutingCommand.Delete();
			CSimStateEventPending.Delete();
			CSimStateExecutingCommandEventPending.Delete();
			CSimStateExecutingCommandSendingEvent.Delete();
			CSimStateExecutingCommandActionPending.Delete();
			CSimStateSendingEvent.Delete();

			// signal completion
			_StepSyncObj.SignalCompletion();
			_StepSyncObj.Synchronize();
		}

		/// <summary>
		/// React on a state change.
		/// </summary>
		/// <param name="state"></param>
		/// <param name="parameters"></param>
		protected override void OnStateChange(State state, object[] parameters)
		{
			// update the sensor state
			CSimSensorImplementation _impl = (CSimSensorImplementation)_Context;
			CSimSensorInterface _simSensorIface = (CSimSensorInterface)_impl.GetInterface();
			CSimStateSensor _simState = (CSimStateSensor)state;
			_simSensorIface.AccessibleSensorData.State = _simState.GetExternalState();
		}

		#endregion
	}
}
