using System;


namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Exception type for unexpected errors that could not be typed.
    /// </summary>
    public class ExceptionNative : ExceptionError
    {
        public ExceptionNative(string p_UnitID, uint p_ExceptionID, Exception p_InnerException) : base(p_UnitID, p_ExceptionID, p_InnerException) { }
    }
}
