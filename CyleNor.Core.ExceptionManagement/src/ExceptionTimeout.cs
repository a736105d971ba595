using System;


namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Exception type for timeout errors.
    /// </summary>
    public class ExceptionTimeout : ExceptionError
    {
        public ExceptionTimeout(string p_UnitID, uint p_ExceptionID) : base(p_UnitID, p_ExceptionID) { }
    }
}
