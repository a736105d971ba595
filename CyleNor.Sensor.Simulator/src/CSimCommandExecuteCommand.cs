using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Command asking the simulated sensor to execute the sensor command pending on its command channel.
    /// </summary>
    public class CSimCommandExecuteCommand : Command
    {
        public CSimCommandExecuteCommand(StateMachineContext context)
            : base(context)
        {
        }

        public override bool Execute(SubsystemState currentState)
        {
            CSimStateSensor simState = (CSimStateSensor)currentState;
            simState.ExecuteCommand(_Context);
            return true;
        }
    }
}
