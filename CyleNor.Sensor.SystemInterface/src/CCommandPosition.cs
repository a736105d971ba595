/*
 * Abstract base for commands that act on one positioning axis. The axis is fixed by the protected
 * constructor and read through Axis, for example by CCommandPositionStop to retain a stop sync
 * object for that axis.
 */
using CyleNor.Core.AsyncSubsystem;

using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
    #region Internal Assessors (Class)

    internal abstract class CCommandPosition :
        CCommandSensor
    {
        #region Public Properties

        public EPositionAxis Axis
        {
            get
            {
                return _Axis;
            }
        }

        #endregion

        #region Data Members

        private readonly EPositionAxis _Axis;

        #endregion

        #region Protected Constructor

        protected CCommandPosition(
            StateMachineContext p_Context,
            EPositionAxis p_Axis
            )
            : base(p_Context)
        {
            _Axis = p_Axis;
        }

        #endregion
    }

    #endregion
}
