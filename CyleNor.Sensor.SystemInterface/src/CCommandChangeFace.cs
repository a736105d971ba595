/*
 * Asks the current sensor state to change face and lets the command finish asynchronously. Execute
 * retains the client's sync object on the sensor implementation before calling the state. It then
 * returns false, so that object stays set until it is signalled elsewhere.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandChangeFace :
        CCommandSensor
    {
        #region Constructor

        public CCommandChangeFace(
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
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            sensorSubsystem.RetainClientSyncObj(this);
            stateSensor.ChangeFace(_Context);

            return false;       // We allow asynchronous completion: but in the meantime, the client wants to wait (uselessly).
        }

        #endregion

        #endregion
    }

    #endregion
}
