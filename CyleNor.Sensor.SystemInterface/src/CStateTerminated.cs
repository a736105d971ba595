/*
 * Defines the terminated state as a singleton configuring state that adds nothing beyond its
 * Create and Delete lifecycle.
 */
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Sensor.SystemInterface
{
    /// <summary>
    /// CStateTerminated
    /// </summary>
    internal class CStateTerminated : CStateConfiguring
    {
        /// <summary>
        /// Instance returns null before Create runs and after Delete.
        /// </summary>
        static CStateTerminated _Instance = null;
        public static CStateTerminated Instance
        {
            get
            {
                return CStateTerminated._Instance;
            }
        }

        public static void Create()
        {
            _Instance = new CStateTerminated();
        }

        public static void Delete()
        {
            _Instance = null;
        }
    }
} /* NameSpace */
