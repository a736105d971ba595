/*
 * Defines the module id string and the numeric internal error ids, numbered upward from a base of
 * 15000.
 */
namespace CyleNor.Sensor.Simulator
{
    public class ID
    {
        /// <summary>
        ///   Module id.
        /// </summary>
        public const string Id = "CyleNor.Sensor.Simulator";
        private const uint _Base = 15u * 1000u; // = 15.000 = 0x3A98

        //Internal Error Ids
        public const uint IdeSimulatorBase = (uint)(_Base + 0);
        /// <summary>
        /// Shares 15000 with IdeSimulatorBase, so these two values are equal; the remaining ids run
        /// from 15001 to 15005.
        /// </summary>
        public const uint IdeUnexpected = (uint)(_Base + 0);
        public const uint IdeTimeout = (uint)(_Base + 1);
        public const uint IdeCommandUnsupported = (uint)(_Base + 2);
        public const uint IdeInvalidParameterCount = (uint)(_Base + 3);
        public const uint IdeInvalidParameter = (uint)(_Base + 4);
        public const uint IdeSocketDisposed = (uint)(_Base + 5);
    }
}
