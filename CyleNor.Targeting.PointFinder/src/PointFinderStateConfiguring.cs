/*
 * Holds the configuring-phase states; Created is a singleton whose Instance is null until Create
 * runs and again after Delete, and its Startup moves straight to Ready without other work.
 */
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// Implements the PointFinder state "Configuring".
    /// </summary>
    abstract class CStateConfiguring : CStatePointFinder
    {
    }

    /// <summary>
    /// Implements the PointFinder state "Created".
    /// </summary>
    class CStateCreated : CStateConfiguring
    {
        private static CStateCreated _Instance;

        public static CStateCreated Instance
        {
            get { return _Instance; }
        }

        public static void Create()
        {
            _Instance = new CStateCreated();
        }

        public static void Delete()
        {
            _Instance = null;
        }

        /// <summary>
        /// Startup needs CStateReady.Create to have run already, or the state change receives null.
        /// </summary>
        public override void Startup(StateMachineContext p_Context)
        {
            p_Context.ChangeState(CStateReady.Instance);
        }
    }
}
