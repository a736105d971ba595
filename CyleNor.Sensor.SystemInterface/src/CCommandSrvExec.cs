using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSrvExec :
        CCommandSensor
    {
        #region Data Members

        private readonly string _Command;

        #endregion

        #region Public Properties

        public string Command
        {
            get
            {
                return _Command;
            }
        }

        #endregion

        #region Constructor

        public CCommandSrvExec(
            StateMachineContext p_Context,
            string p_Command
            )
            : base(p_Context)
        {
            _Command = p_Command;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SrvExec(_Context, Command);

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
