using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Event pending state, waiting a timeout expiration
    /// </summary>
    public class CSimStateEventPending : CSimStateProcessing
    {
        private static CSimStateEventPending _instance = null;
        // --------------------------------------------------------------------
        /// <summary>
        /// Instance pointer, singleton pattern
        /// </summary>
        // --------------------------------------------------------------------
        public static CSimStateEventPending Instance
        {
            get
            {
                return _instance;
            }
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Creation of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Create()
        {
            _instance = new CSimStateEventPending();
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Deletion of instance, this function is called once by the framwework
        /// </summary>
        // --------------------------------------------------------------------
        public static void Delete()
        {
            _instance = null;
        }
        // --------------------------------------------------------------------
        /// <summary>
        /// Set the correct state external value
        /// </summary>
        /// <returns>
        ///     converted sensor state to external interface
        /// </returns>
        // --------------------------------------------------------------------
        public override ESensorState GetExternalState()
        {
            return ESensorState.Busy;
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Process Timeout event, 
        /// </summary>
        /// <param name="context">
        ///   Description
        /// </param>
        // --------------------------------------------------------------------
        public override void ProcessTimer(StateMachineContext context)
        {
            CSimSensorImplementation l_Context = (CSimSensorImplementation)context;
            l_Context.StopTimer();
            context.ChangeState(CSimStateSendingEvent.Instance, context.GetAction(1));
        }

        // --------------------------------------------------------------------
        /// <summary>
        /// Default handler to execute a command (when measurements are replayed)
        /// Change current task to "task processing command" and move to corresponding state 
        /// "eventpending executing command"
        /// </summary>
        /// <param name="context">Description</param>
        // --------------------------------------------------------------------
        public override void ExecuteCommand(StateMachineContext context)
        {
            context.ChangeState(CSimStateExecutingCommandEventPending.Instance, context.GetAction(0));

        }
    };
};
