/*
 * Base for tables that give a package's error messages and its unit id.
 */
namespace CyleNor.Core.ExceptionManagement
{
    public abstract class CErrorMessageTable
    {
        public abstract CErrorMessage[] GetErrorMessages();

        public abstract EPackages GetPackageId();

        public abstract string GetUnitId();
    }
}
