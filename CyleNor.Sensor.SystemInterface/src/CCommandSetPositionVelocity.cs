using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetPositionVelocity :
        CCommandPosition
    {
        #region Data Members

        private readonly int _Velocity;

        #endregion

        #region Public Properties

        public int Velocity
        {
            get
            {
                return _Velocity;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetPositionVelocity(
            StateMachineContext p_Context,
            EPositionAxis p_Axis,
            int p_Velocity
            )
            : base(p_Context, p_Axis)
        {
            _Velocity = p_Velocity;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetPositionVelocity(_Context, Axis, Velocity);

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
