/*
 * Writes a value of type T to the sensor data item named by an EDataIdentifier. The identifier and
 * value are stored at construction. Execute passes both, with the context, to
 * CStateSensor.SetValue and returns true.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    /// <summary>
    /// T is unconstrained, so it may be a value or a reference type. For a reference type only the
    /// reference is stored, and a null value is passed on as is.
    /// </summary>
    internal class CCommandSetValue<T> :
        CCommandSensor
    {
        #region Data Members

        private readonly EDataIdentifier _Id;
        private readonly T _Value;

        #endregion

        #region Public Properties

        public EDataIdentifier ID
        {
            get
            {
                return _Id;
            }
        }

        public T Value
        {
            get
            {
                return _Value;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetValue(
            StateMachineContext p_Context,
            EDataIdentifier p_Id,
            T p_Value
            )
            : base(p_Context)
        {
            _Id = p_Id;
            _Value = p_Value;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.SetValue(_Context, ID, Value);

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
