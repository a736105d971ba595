using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Sensor.CommandInterface;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Action that receives one command from the command channel, executes it on the simulated
    /// sensor and sends the response back.
    /// </summary>
    public class CSimActionExecuteCommand : Action
    {
        public CSimActionExecuteCommand(StateMachineContext context)
            : base((uint)ESimActionIdentifiers.ExecuteCommand, context)
        {
        }

        protected override SyncObject ExecuteAction()
        {
            CSimSensorImplementation simSensorImpl = (CSimSensorImplementation)_Context;

            // the interpreter lives for this one command only: its receiver must not stay
            // attached to the listener between two commands
            CCommandInterpreter interpreter = new CCommandInterpreter(simSensorImpl.Logger, simSensorImpl.CommandChannel,
                (CTcpListener)simSensorImpl.ConnectionManager, new CSimCommandFactory());
            try
            {
                return interpreter.ExecMessageReceived(_Context);
            }
            finally
            {
                interpreter.Dispose();
            }
        }
    }
}
