/*
 * Error exception for a subsystem that was not found, with no inner exception.
 */
namespace CyleNor.Core.ExceptionManagement
{
    public class ExceptionSubsystemNotFound : ExceptionError
    {
        public ExceptionSubsystemNotFound(string p_UnitID, uint p_ExceptionID) : base(p_UnitID, p_ExceptionID) { }
    }
}
