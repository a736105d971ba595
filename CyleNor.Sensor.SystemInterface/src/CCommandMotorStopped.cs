using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandMotorStopped :
        CCommandPosition
    {
        #region Data Members

        private readonly CSensorEventMotorStopped _Event;

        #endregion

        #region Public Properties

        public CSensorEventMotorStopped Event
        {
            get
            {
                return _Event;
            }
        }

        #endregion

        #region Constructor

        public CCommandMotorStopped(
            StateMachineContext p_Context,
            CSensorEventMotorStopped p_Event
            )
            : base(p_Context, p_Event.Axis)
        {
            _Event = p_Event;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CSensorStateMachineEngine engine = (CSensorStateMachineEngine)sensorSubsystem.GetStateMachineEngine();

            // Obtain command pending synchronous motor stop completion signalling...
            // which may have completed asynchronously 

            engine.GetStopSyncObjsToSignal(_Event.Axis, ref _SyncObjArray);

            // Perform the motor stopped event...
            // leading to a state change (maybe)

            bool bRet = stateSensor.MotorStopped(_Context, _Event);

            // Pure events are not referenced at the interface level
            // This leads to signalling the SyncObj by the interface manager to be automatic

            return bRet;
        }

        #endregion

        #endregion
    }

    #endregion
}
