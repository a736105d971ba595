using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetImageBrightness :
        CCommandSensor
    {
        #region Data Members

        private readonly EImageBrightness _ImageBrightness;

        #endregion

        #region Public Properties

        public EImageBrightness ImageBrightness
        {
            get
            {
                return _ImageBrightness;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetImageBrightness(
            StateMachineContext p_Context,
            EImageBrightness p_ImageBrightness
            )
            : base(p_Context)
        {
            _ImageBrightness = p_ImageBrightness;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetImageBrightness(_Context, _ImageBrightness);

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
