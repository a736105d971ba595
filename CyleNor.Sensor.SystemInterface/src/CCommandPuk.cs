using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPuk :
        CCommandSensor
    {
        #region Data Members

        private readonly EPukAction _Action;
        private readonly int _Puk;

        #endregion

        #region Constructor

        public CCommandPuk(
            StateMachineContext p_Context,
            EPukAction p_Action,
            int p_Puk
            )
            : base(p_Context)
        {
            _Action = p_Action;
            _Puk = p_Puk;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.Puk(_Context, _Action, _Puk);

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
