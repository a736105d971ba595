using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandResetUserCalibration :
        CCommandSensor
    {
        #region Data Members

        private readonly ESensorSubsystem _Subsystem;

        #endregion

        #region Constructor

        public CCommandResetUserCalibration(
            StateMachineContext p_Context,
            ESensorSubsystem p_Subsystem
            )
            : base(p_Context)
        {
            _Subsystem = p_Subsystem;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.ResetUserCalibration(_Context, _Subsystem);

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
