using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetImageMode :
        CCommandSensor
    {
        #region Data Members

        private readonly EImageMode _ImageMode;

        #endregion

        #region Public Properties

        public EImageMode ImageMode
        {
            get
            {
                return _ImageMode;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetImageMode(
            StateMachineContext p_Context,
            EImageMode p_ImageMode
            )
            : base(p_Context)
        {
            _ImageMode = p_ImageMode;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetImageMode(_Context, _ImageMode);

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
