/*
 * Stops motion on one axis. Execute first retains this command as a stop sync object for that
 * axis, which CCommandMotorStopped later gathers through GetStopSyncObjsToSignal for the stopped
 * axis. It then passes back the result of CStateSensor.PositionStop unchanged.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandPositionStop :
        CCommandPosition
    {
        #region Constructor

        public CCommandPositionStop(
            StateMachineContext p_Context,
            EPositionAxis p_Axis
            )
            : base(p_Context, p_Axis)
        {
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            sensorSubsystem.RetainStopSyncObj(Axis, this);

            bool bRet = stateSensor.PositionStop(_Context, Axis);

            return bRet;
        }

        #endregion

        #endregion
    }

    #endregion
}
