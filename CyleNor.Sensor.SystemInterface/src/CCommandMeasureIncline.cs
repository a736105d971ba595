using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandMeasureIncline :
        CCommandSensor
    {
        #region Constructor

        public CCommandMeasureIncline(
            StateMachineContext p_Context
            )
            : base(p_Context)
        {
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.MeasureIncline(_Context);

            // return false to have the synchronous/asynchronous SyncObj remain set
            // return true to clear the synchronous/asynchronous SyncObj.
            // N.B. It should only be allowed to remain set if other component waits until the command completes; 

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
