/*
 * Abstract base for error exceptions. Both constructors pass the unit id, the exception id and an
 * optional inner exception to ExceptionCore, which logs the exception on construction.
 */
using System;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Defines the baseclass for error exceptions.
    /// </summary>
    public abstract class ExceptionError : ExceptionCore
    {
        protected ExceptionError(string p_UnitID, uint p_ExceptionID)
            : this(p_UnitID, p_ExceptionID, null) { }

        protected ExceptionError(string p_UnitID, uint p_ExceptionID, Exception p_InnerException)
            : base(p_UnitID, p_ExceptionID, p_InnerException) { }
    }
}
