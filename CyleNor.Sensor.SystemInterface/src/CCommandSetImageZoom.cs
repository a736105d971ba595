using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetImageZoom :
        CCommandSensor
    {
        #region Data Members

        private readonly EImageZoom _ImageZoom;

        #endregion

        #region Public Properties

        public EImageZoom ImageZoom
        {
            get
            {
                return _ImageZoom;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetImageZoom(
            StateMachineContext p_Context,
            EImageZoom p_ImageZoom
            )
            : base(p_Context)
        {
            _ImageZoom = p_ImageZoom;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetImageZoom(_Context, _ImageZoom);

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
