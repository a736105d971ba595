/*
 * Application-level exception that adds nothing to ExceptionError; both constructors pass the id
 * and error code, and optionally an inner exception, straight to the base.
 */
using System;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Common {

    public class CExceptionApplication : CyleNor.Core.ExceptionManagement.ExceptionError {

        public CExceptionApplication(string p_Id, uint p_ExceptionId) : base(p_Id, p_ExceptionId) {
        }

        public CExceptionApplication(string p_Id, uint p_ExceptionId, Exception p_InnerException)
            : base(p_Id, p_ExceptionId, p_InnerException) {
        }
    }
}
