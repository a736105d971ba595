using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetPositionDirection :
        CCommandPosition
    {
        #region Data Members

        private readonly EPositionDirection _Direction;

        #endregion

        #region Public Properties

        public EPositionDirection Direction
        {
            get
            {
                return _Direction;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetPositionDirection(
            StateMachineContext p_Context,
            EPositionAxis p_Axis,
            EPositionDirection p_Direction
            )
            : base(p_Context, p_Axis)
        {
            _Direction = p_Direction;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetPositionDirection(_Context, Axis, Direction);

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
