/*
 * Requests an image snap at a chosen EImageResolution and merges the responses that come back.
 * Execute forwards the resolution to CStateSensor.ImageSnap. AssembleResult hands the response to
 * the base class while Response is null; for any later response, it copies that response's
 * direction into the image already held.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;

using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandImageSnap :
        CCommandSensor
    {
        #region Data Members

        private readonly EImageResolution _ImageResolution;

        #endregion

        #region Public Properties

        public EImageResolution ImageResolution
        {
            get
            {
                return _ImageResolution;
            }
        }

        #endregion

        #region Constructor

        public CCommandImageSnap(
            StateMachineContext p_Context,
            EImageResolution p_Resolution
            )
            : base(p_Context)
        {
            _ImageResolution = p_Resolution;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.ImageSnap(_Context, _ImageResolution);

            // return false to have the synchronous/asynchronous SyncObj remain set
            // return true to clear the synchronous/asynchronous SyncObj.
            // N.B. It should only be allowed to remain set if other component waits until the command completes; 

            return true;
        }

        /// <summary>
        /// Once Response is set, the stored result must be a CSnapImage and the incoming result a
        /// CSensorDirection, or the casts throw. Example: the first response, arriving while
        /// Response is null, goes to the base class. A second response holding a direction then
        /// replaces snapImageResponse.Direction while leaving the stored image in place.
        /// </summary>
        public override void AssembleResult(CResponse p_Response)
        {
            if (Response != null)
            {
                CSnapImage snapImageResponse = (CSnapImage)Response.Result;
                CSensorDirection newDirection = (CSensorDirection)p_Response.Result;

                snapImageResponse.Direction = newDirection;
            }
            else
            {
                base.AssembleResult(p_Response);
            }
        }

        #endregion

        #endregion
    }

    #endregion
}
