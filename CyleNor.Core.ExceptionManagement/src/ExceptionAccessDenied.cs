using System;

namespace CyleNor.Core.ExceptionManagement
{
    /// <summary>
    /// Exception is thrown if a resource was requested that has been locked
    /// alreadyby someone else.
    /// </summary>
    public class ExceptionAccessDenied : ExceptionError
    {
        public ExceptionAccessDenied() : base(ID.Id, ID.IdeAccessDenied, null) { }
    }
}
