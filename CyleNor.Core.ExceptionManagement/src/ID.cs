namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Ide's of the exceptrion management interface.
    /// </summary>
    public class ID
    {
        public const uint StartDeveloperErrorNumbering = 10000;

        /// <summary>
        /// Id of the exception management unit
        /// </summary>
        public const string Id = "CyleNor.Core.ExceptionManagement";

        /// <summary>
        /// Base identifier of this exception management unit.
        /// </summary>
        public const uint IdeExceptionManagementBase = (uint)EPackages.ExceptionManagement;

        public const uint IdeUnexpected = IdeExceptionManagementBase + 0;

        /// <summary>
        /// Unexpected exception of a unit outside the package.
        /// </summary>
        public const uint IdeNativeException = IdeExceptionManagementBase + 1;

        public const uint IdeTimeout = IdeExceptionManagementBase + 2;

        public const uint IdeDeviceConnectionLost = IdeExceptionManagementBase + 3;

        /// <summary>
        /// Tried to get a resource that is locked.
        /// </summary>
        public const uint IdeAccessDenied = IdeExceptionManagementBase + 4;

        public const uint IdeInvalidState = IdeExceptionManagementBase + 5;
    }
}
