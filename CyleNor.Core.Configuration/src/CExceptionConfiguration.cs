/*
 * Exception type for configuration errors; the unit ID, error number and inner exception go
 * unchanged to ExceptionError.
 */
using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Core.Configuration
{
    public class CExceptionConfiguration : ExceptionError
    {
        public CExceptionConfiguration(string p_UnitID, uint p_ExceptionId, Exception p_InnerException) 
			: base(p_UnitID, p_ExceptionId, p_InnerException) { }
    }
}
