/*
 * Requests the value named by an EDataIdentifier from the current sensor state. The identifier is
 * fixed at construction and exposed as ID. Execute passes it with the context to
 * CStateSensor.GetValue and returns true, retaining no sync object.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandGetValue :
        CCommandSensor
    {
        #region Data Members

        private readonly EDataIdentifier _Id;

        #endregion

        #region Public Properties

        public EDataIdentifier ID
        {
            get
            {
                return _Id;
            }
        }

        #endregion

        #region Constructor

        public CCommandGetValue(
            StateMachineContext p_Context,
            EDataIdentifier p_Id
            )
            : base(p_Context)
        {
            _Id = p_Id;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        /// <summary>
        /// Casting fails with InvalidCastException if the state machine is in a state that is not a
        /// CStateSensor.
        /// </summary>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.GetValue(_Context, ID);

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
