/*
 * Registers the simulator's six error messages with the error handling framework through one
 * lazily created table. It pairs the simulator's own ID constants with the simulator's
 * InternalErrorMessages texts. It also reports the package and unit under which those ids are
 * looked up.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Sensor.Simulator
{
    /// <summary>
    /// Class CInternalErrorMessageTable.
    /// </summary>
    public class CInternalErrorMessageTable : CErrorMessageTable
    {
        /// <summary>
        /// The _instance
        /// </summary>
        private static CInternalErrorMessageTable _instance;

        /// <summary>
        /// The lock makes concurrent first calls create a single instance; because _instance is
        /// assigned only once, reading it after the lock still returns that same instance.
        /// </summary>
        public static CInternalErrorMessageTable Instance
        {
            get
            {
                lock (typeof(CInternalErrorMessageTable))
                {
                    if (_instance == null)
                    {
                        _instance = new CInternalErrorMessageTable();
                    }
                }

                return _instance;
            }
        }

        public override CErrorMessage[] GetErrorMessages()
        {
            // Builds six entries in a new array on each call; ID and InternalErrorMessages here
            // resolve to the simulator's own classes, not to the command interface ones.
            CErrorMessage[] errorMessages =
            {
                new CErrorMessage( /* 15.000 */
                    ID.IdeUnexpected, InternalErrorMessages.Unexpected),
                new CErrorMessage( /* 15.001 */
                    ID.IdeTimeout, InternalErrorMessages.Timeout),
                new CErrorMessage( /* 15.002 */
                    ID.IdeCommandUnsupported, InternalErrorMessages.CommandUnsupported),
                new CErrorMessage( /* 15.003 */
                    ID.IdeInvalidParameterCount, InternalErrorMessages.InvalidParameterCount),
                new CErrorMessage( /* 15.004 */
                    ID.IdeInvalidParameter, InternalErrorMessages.InvalidParameter),
                new CErrorMessage( /* 15.005 */
                    ID.IdeSocketDisposed, InternalErrorMessages.SocketDispose)
            };

            return errorMessages;
        }

        /// <summary>
        /// Gets the package identifier.
        /// </summary>
        /// <returns>EPackages.</returns>
        public override EPackages GetPackageId()
        {
            // The package id is the simulator's base error number converted numerically to
            // EPackages.
            return (EPackages)ID.IdeSimulatorBase;
        }

        public override string GetUnitId()
        {
            // The unit id is taken from the simulator's ID class.
            return ID.Id;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="CInternalErrorMessageTable" /> class from
        /// being created.
        /// </summary>
        private CInternalErrorMessageTable()
        {
        }
    }
}
