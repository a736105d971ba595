/*
 * Queues a collimation calculation on the sensor state machine. The constructor captures the two
 * raw horizontal readings, the raw vertical reading and the CollTk value. Execute later hands
 * them, with the context, to the current CStateSensor. The fields are readonly, so the command
 * carries a fixed snapshot from construction to execution.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandCalcCollimation :
        CCommandSensor
    {
        #region Data Members

        private readonly double _CollTk;
        private readonly double _RawHz;
        private readonly double _RawHz2;
        private readonly double _RawV;

        #endregion

        #region Public Properties

        public double RawHz
        {
            get
            {
                return _RawHz;
            }
        }

        public double RawV
        {
            get
            {
                return _RawV;
            }
        }

        public double RawHz2
        {
            get
            {
                return _RawHz2;
            }
        }

        public double CollTk
        {
            get
            {
                return _CollTk;
            }
        }

        #endregion

        #region Constructor

        public CCommandCalcCollimation
            (
                StateMachineContext p_Context,
                double p_RawHz,
                double p_RawV,
                double p_RawHz2,
                double p_CollTk
            )
            : base(p_Context)
        {
            _RawHz = p_RawHz;
            _RawV = p_RawV;
            _RawHz2 = p_RawHz2;
            _CollTk = p_CollTk;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        /// <summary>
        /// The state passed in must be a CStateSensor; any other state type makes the cast throw
        /// InvalidCastException. Returning true reports the command as finished within Execute,
        /// with no sync object retained.
        /// </summary>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.CalcCollimation(_Context, RawHz, RawV, RawHz2, CollTk);

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
