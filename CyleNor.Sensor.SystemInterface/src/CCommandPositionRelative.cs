/*
 * Starts a relative move of one axis by _Angle, interpreted according to _AngleType. It uses the
 * same asynchronous pattern as CCommandPositionAbsolute: retain the client sync object, call
 * CStateSensor.PositionRelative, then return false.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPositionRelative :
        CCommandPosition
    {
        #region Data Members

        private readonly double _Angle;
        private readonly EPositionAngle _AngleType;

        #endregion

        #region Constructor

        public CCommandPositionRelative(
            StateMachineContext p_Context,
            EPositionAxis p_Axis,
            double p_Angle,
            EPositionAngle p_AngleType
            )
            : base(p_Context, p_Axis)
        {
            _Angle = p_Angle;
            _AngleType = p_AngleType;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            // Retaining comes first, so the sync object is already held when the state method
            // runs. Returning false leaves it set for later signalling instead of clearing it on
            // return.
            sensorSubsystem.RetainClientSyncObj(this);
            stateSensor.PositionRelative(_Context, Axis, _Angle, _AngleType);

            return false;       // We allow asynchronous completion: but in the meantime, the client wants to wait (uselessly).
        }

        #endregion

        #endregion
    }

    #endregion
}
