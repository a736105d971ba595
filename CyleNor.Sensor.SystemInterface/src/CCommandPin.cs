using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPin :
        CCommandSensor
    {
        #region Data Members

        private readonly EPinAction _Action;
        private readonly int _Pin;

        #endregion

        #region Constructor

        public CCommandPin(
            StateMachineContext p_Context,
            EPinAction p_Action,
            int p_Pin
            )
            : base(p_Context)
        {
            _Action = p_Action;
            _Pin = p_Pin;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.Pin(_Context, _Action, _Pin);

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
