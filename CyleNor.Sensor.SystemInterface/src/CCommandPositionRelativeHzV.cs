/*
 * Relative move on both axes together, with one EPositionAngle type shared by the horizontal and
 * vertical angles. It derives from CCommandSensor rather than CCommandPosition, so no single axis
 * is recorded. It calls the PositionRelative overload that takes both angles.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPositionRelativeHzV :
        CCommandSensor
    {
        #region Data Members

        private readonly double _HzAngle;
        private readonly double _VAngle;
        private readonly EPositionAngle _AngleType;

        #endregion

        #region Constructor

        public CCommandPositionRelativeHzV(
            StateMachineContext p_Context,
            double p_HzAngle,
            double p_VAngle,
            EPositionAngle p_AngleType
            )
            : base(p_Context)
        {
            _HzAngle = p_HzAngle;
            _VAngle = p_VAngle;
            _AngleType = p_AngleType;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        /// <summary>
        /// Both casts must succeed before the sync object is retained. Returning false leaves the
        /// client's sync object set after Execute, so completion has to be signalled elsewhere once
        /// the move is done.
        /// </summary>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            sensorSubsystem.RetainClientSyncObj(this);
            stateSensor.PositionRelative(_Context, _HzAngle, _VAngle, _AngleType);

            return false;       // We allow asynchronous completion: but in the meantime, the client wants to wait (uselessly).
        }

        #endregion

        #endregion
    }

    #endregion
}
