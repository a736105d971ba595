using System;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Exception type for cleanup error. 
    /// 
    /// An exception that has been thrown while the IPL released its resources
    /// is one of this class.
    /// </summary>
    public abstract class ExceptionCleanup : ExceptionCore
    {
        protected ExceptionCleanup(string p_UnitID, uint p_ExceptionID)
            : base(p_UnitID, p_ExceptionID)
        { }

        protected ExceptionCleanup(string p_UnitID, uint p_ExceptionID, Exception p_NestedException) : base(p_UnitID, p_ExceptionID, p_NestedException)
        { }
    }
}
