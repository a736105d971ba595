/*
 * Queues a tilt axis calculation built from two readings, each a raw horizontal and a vertical
 * angle, plus the two collimation values Coll20 and CollTk. The constructor stores all six as
 * readonly fields and Execute forwards them to CStateSensor.CalcTiltAxis.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Sensor.SystemInterface
{
    #region Public Assessors (Class)

    internal class CCommandCalcTiltAxis :
        CCommandSensor
    {
        #region Data Members

        private readonly double _Coll20;
        private readonly double _CollTk;
        private readonly double _RawHz;
        private readonly double _RawHz2;
        private readonly double _V;
        private readonly double _V2;

        #endregion

        #region Public Properties

        public double RawHz
        {
            get
            {
                return _RawHz;
            }
        }

        public double V
        {
            get
            {
                return _V;
            }
        }

        public double RawHz2
        {
            get
            {
                return _RawHz2;
            }
        }

        public double V2
        {
            get
            {
                return _V2;
            }
        }

        public double Coll20
        {
            get
            {
                return _Coll20;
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

        /// <summary>
        /// Parameter order matters: the constructor takes RawHz, V, RawHz2, V2, Coll20, CollTk, and
        /// Execute passes them on in the same order. Swapping two doubles at a call site still
        /// compiles but feeds the wrong values.
        /// </summary>
        public CCommandCalcTiltAxis
            (
                StateMachineContext p_Context,
                double p_RawHz,
                double p_V,
                double p_RawHz2,
                double p_V2,
                double p_Coll20,
                double p_CollTk
            )
            : base(p_Context)
        {
            _RawHz = p_RawHz;
            _V = p_V;
            _RawHz2 = p_RawHz2;
            _V2 = p_V2;
            _Coll20 = p_Coll20;
            _CollTk = p_CollTk;
        }

        #endregion

        #region Base Class Member Overrides

        #region CCommand Member Overrides

        /// <summary>
        /// The cast requires the current state to be a CStateSensor; any other state throws.
        /// Returning true marks completion here.
        /// </summary>
        public override bool Execute(SubsystemState p_CurrentState)
        {
            CStateSensor stateSensor = (CStateSensor)p_CurrentState;

            stateSensor.CalcTiltAxis(_Context, RawHz, V, RawHz2, V2, Coll20, CollTk);

            return true;
        }

        #endregion

        #endregion
    }

    #endregion
}
