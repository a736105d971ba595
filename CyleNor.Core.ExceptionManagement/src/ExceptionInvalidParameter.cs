using System;


namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Exception type for invalid parameter errors. The exception base class does not offers
    /// an overloaded function with an inner exception parameter to prevent that this
    /// exception type is derived.
    /// </summary>
    public class ExceptionInvalidParameter : ExceptionError
    {
        public ExceptionInvalidParameter(string p_UnitID, uint p_ExceptionID) : base(p_UnitID, p_ExceptionID) { }

        protected ExceptionInvalidParameter(string p_UnitID, uint p_ExceptionID, Exception p_InnerException) : base(p_UnitID, p_ExceptionID, p_InnerException) { }
    }
}
