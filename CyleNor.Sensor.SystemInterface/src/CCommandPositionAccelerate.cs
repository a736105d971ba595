using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPositionAccelerate :
        CCommandPosition
    {
        #region Data Members

        private readonly EPositionDirection _Direction;
        private readonly int _Velocity;

        #endregion

        #region Public Properties

        public EPositionDirection Direction
        {
            get
            {
                return _Direction;
            }
        }

        public int Velocity
        {
            get
            {
                return _Velocity;
            }
        }

        #endregion

        #region Constructor

        public CCommandPositionAccelerate(
            StateMachineContext p_Context,
            EPositionAxis p_Axis,
            int p_Velocity,
            EPositionDirection p_Direction
            )
            : base(p_Context, p_Axis)
        {
            _Velocity = p_Velocity;
            _Direction = p_Direction;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.PositionAccelerate(_Context, Axis, Velocity, Direction);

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
