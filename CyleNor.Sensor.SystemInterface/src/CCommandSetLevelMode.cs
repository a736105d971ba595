/*
 * Sets the level mode on the sensor after retaining a sync object suited to that mode. The return
 * value of CStateSensor.SetLevelMode is passed back unchanged.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandSetLevelMode :
        CCommandSensor
    {
        #region Data Members

        private readonly ELevelMode _LevelMode;

        #endregion

        #region Public Properties

        public ELevelMode LevelMode
        {
            get
            {
                return _LevelMode;
            }
        }

        #endregion

        #region Constructor

        public CCommandSetLevelMode(
            StateMachineContext p_Context,
            ELevelMode p_LevelMode
            )
            : base(p_Context)
        {
            _LevelMode = p_LevelMode;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        public override bool Execute(SubsystemState p_CurrentState)
        {
            CSensorImplementation sensorSubsystem = (CSensorImplementation)_Context;
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            // Calibrate retains a calibration sync object; Enabled, Immediate and Disabled retain
            // a level-changed one; any other ELevelMode value retains nothing. Example:
            // ELevelMode.Immediate goes to RetainLevelChangedSyncObj, and only then does
            // SetLevelMode run.
            if (this._LevelMode == ELevelMode.Calibrate)
            {
                sensorSubsystem.RetainCalibrationSyncObj(this);
            }
            else if (
                this._LevelMode == ELevelMode.Enabled ||
                this._LevelMode == ELevelMode.Immediate ||
                this._LevelMode == ELevelMode.Disabled
                )
            {
                sensorSubsystem.RetainLevelChangedSyncObj(this);
            }

            bool bRet = stateSensor.SetLevelMode(_Context, _LevelMode);

            return bRet;
        }

        #endregion

        #endregion
    }

    #endregion
}
