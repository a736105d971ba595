using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandAnalyseCameraImage :
        CCommandSensor
    {
        #region Data Members

        private readonly int _Mode;

        #endregion

        #region Constructor

        public CCommandAnalyseCameraImage(
            StateMachineContext p_Context,
            int p_Mode
            )
            : base(p_Context)
        {
            _Mode = p_Mode;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.AnalyseCameraImage(_Context, _Mode);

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
