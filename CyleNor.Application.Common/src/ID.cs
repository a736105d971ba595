/*
 * Defines the unit id and the numeric error codes of the application package; each code counts up
 * from the numeric value of EPackages.Application.
 */
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Common {

    public class ID {

        public const string Id = "CyleNor.Application.Common";

        public const uint IdeApplicationBase = (uint)CyleNor.Core.ExceptionManagement.EPackages.Application;

        public const uint IdeUnexpected = ID.IdeApplicationBase + 0;
        public const uint IdeNativeException = IdeUnexpected + 1;
        public const uint IdeTimeout = IdeNativeException + 1;
        public const uint IdeSystemStartupFailed = IdeTimeout + 1;
        public const uint IdeConnectFailed = IdeSystemStartupFailed + 1;
        public const uint IdeBadBase = IdeConnectFailed + 1;
        public const uint IdeSensorCommandFailed = IdeBadBase + 1;
        /// <summary>
        /// This step is 10 rather than 1, so this code is IdeApplicationBase + 16 while the others
        /// run from + 0 to + 6.
        /// </summary>
        public const uint IdeNotImplemented = IdeSensorCommandFailed + 10;
    }
}
