using CyleNor.Core.AsyncSubsystem;
using Action = CyleNor.Core.AsyncSubsystem.Action;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Action that sends the next queued event on the event channel.
    /// </summary>
    public class CSimActionSendEvent : Action
    {
        private string _eventSent;

        /// <summary>
        /// The event sent by the last execution.
        /// </summary>
        public string EventSent
        {
            get { return _eventSent; }
        }

        public CSimActionSendEvent(StateMachineContext context)
            : base((uint)ESimActionIdentifiers.SendEvent, context)
        {
        }

        protected override SyncObject ExecuteAction()
        {
            CSimSensorImplementation simSensorImpl = (CSimSensorImplementation)_Context;
            _eventSent = simSensorImpl.Events.Dequeue();

            if (simSensorImpl.IsEventInterfaceEnabled())
            {
                return simSensorImpl.EventGenerator.SendEvent(_eventSent);
            }

            // no event channel: the event is dropped
            simSensorImpl.Logger.Warn("no event channel, event dropped: " + _eventSent);
            SyncObject dropped = new SyncObject();
            dropped.SignalCompletion();
            return dropped;
        }
    }
}
