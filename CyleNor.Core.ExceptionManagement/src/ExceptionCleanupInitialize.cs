using System;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Used to wrap exceptions that are thrown during initialization phase.
    /// </summary>
    public class ExceptionCleanupInitialize : ExceptionCleanup
    {
        public ExceptionCleanupInitialize(string p_UnitID, uint p_ExceptionID) : base(p_UnitID, p_ExceptionID) { }

        public ExceptionCleanupInitialize(string p_UnitID, uint p_ExceptionID, Exception p_NestedException) : base(p_UnitID, p_ExceptionID, p_NestedException) { }
    }
}
