using System;
using System.Runtime.CompilerServices;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    ///     Processing class, group of states performing a command (initialize or stop).
    /// </summary>
    public abstract class CSimStateProcessing : CSimStateSensor
    {
        /// <summary>
        ///     Common operation performed when cleaning up the Initialize method
        ///     transition after a termination request was received
        ///     at a state level.
        ///     Will go back to Ready state.
        /// </summary>
        /// <param name="context">
        ///    base class of state machine
        ///  </param>
        /// <param name="exceptionContext">
        ///    Exception related to interruption that occured
        ///  </param>
        public override void CleanupInitialize(StateMachineContext context, Exception exceptionContext)
        {
            CSimSensorImplementation l_Context = (CSimSensorImplementation)context;
            l_Context.Logger.Info("CleanupInitialize exception: " + exceptionContext.Message);
            context.ChangeState(CSimStateReady.Instance);
        }

        /// <summary>
        ///     Common operation performed when cleaning up the Stop method
        ///     transition after a termination request was received
        ///     at a state level.
        ///     Will go back to Ready state.
        /// </summary>
        /// <param name="context">
        ///    base class of state machine
        ///  </param>
        /// <param name="exceptionContext">
        ///    Exception related to interruption that occured
        ///  </param>
        public override void CleanupStop(StateMachineContext context, Exception exceptionContext)
        {
            CSimSensorImplementation l_Context = (CSimSensorImplementation)context;
            l_Context.Logger.Info("CleanupStop exception: " + exceptionContext.Message);
            context.ChangeState(CSimStateReady.Instance);
        }
    }
}
