using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetLaserMode :
        CCommandSensor
    {
        #region Data Members

        private readonly ELaserMode _LaserMode;

        #endregion

        #region Public Properties

        public ELaserMode LaserMode
        {
            get
            {
                return _LaserMode;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetLaserMode(
            StateMachineContext p_Context,
            ELaserMode p_LaserMode
            )
            : base(p_Context)
        {
            _LaserMode = p_LaserMode;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetLaserMode(_Context, _LaserMode);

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
