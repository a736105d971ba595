/*
 * Queues a height index calculation. The two raw vertical readings and VIndTk are fixed at
 * construction and passed, in that order after the context, to CStateSensor.CalcHeightIndex when
 * the state machine executes the command.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandCalcHeightIndex :
        CCommandSensor
    {
        #region Data Members

        private readonly double _RawV;
        private readonly double _RawV2;
        private readonly double _VIndTk;

        #endregion

        #region Public Properties

        public double RawV
        {
            get
            {
                return _RawV;
            }
        }

        public double RawV2
        {
            get
            {
                return _RawV2;
            }
        }

        public double VIndTk
        {
            get
            {
                return _VIndTk;
            }
        }

        #endregion

        #region Constructor

        public CCommandCalcHeightIndex
            (
                StateMachineContext p_Context,
                double p_RawV,
                double p_RawV2,
                double p_VIndTk
            )
            : base(p_Context)
        {
            _RawV = p_RawV;
            _RawV2 = p_RawV2;
            _VIndTk = p_VIndTk;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        /// <summary>
        /// Execute only forwards. The getters return the readonly fields, so the values used here
        /// are exactly those given to the constructor. It returns true, unlike the positioning
        /// commands, which retain a sync object and return false.
        /// </summary>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.CalcHeightIndex(_Context, RawV, RawV2, VIndTk);

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
