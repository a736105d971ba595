using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Configuration;
using CyleNor.Core.Tools;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    ///     Abstract sensor state.
    /// </summary>
    public abstract class CSimStateSensor : SubsystemState
    {
        /// <summary>
        ///     Default handler to execute a command, to be overriden only when expecting it.
        ///     This general handler will raise an exception when receiving this event while not expected.
        /// </summary>
        /// <param name="p_Context">Description</param>
        public virtual void ExecuteCommand(StateMachineContext p_Context)
        {
            throw new ExceptionInvalidState(p_Context.GetContextID());
        }

        /// <summary>
        ///     return ESensorState value corresponding to the Simulator state
        /// </summary>
        /// <returns>SimState converted to the sensor state supported by all sensors states</returns>
        public abstract ESensorState GetExternalState();
    }
}
