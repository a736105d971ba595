/*
 * Exception for an invalid state. The one-argument form pairs the caller's unit id with the
 * exception management unit's IdeInvalidState ide.
 */
namespace CyleNor.Core.ExceptionManagement
{
    public class ExceptionInvalidState : ExceptionCore
    {
        public ExceptionInvalidState(string p_UnitID)
            : base(p_UnitID, ID.IdeInvalidState)
        { }

        public ExceptionInvalidState(string p_UnitID, uint p_ExceptionID)
            : base(p_UnitID, p_ExceptionID)
        { }
    }
}
