using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Common {
    /// <summary>
    /// Handles exceptions thrown if a function is not yet implemented
    /// </summary>
    public class CExceptionNotImplemented : ExceptionError {

        private string _FunctionDescription;

        /// <summary>
        /// function description appended as details.
        /// </summary>
        public string FunctionDescription {

            get {
                return _FunctionDescription;
            }
            set {
                _FunctionDescription = value;
            }
        }

        /// <summary>
        /// constructor.
        /// </summary>
        /// <param name="p_ID">exception id.</param>
        /// <param name="p_ExceptionID">error code.</param>
        /// <param name="p_FunctionDescription">function description.</param>
        public CExceptionNotImplemented(string p_ID, uint p_ExceptionID, string p_FunctionDescription)
            : base(p_ID, p_ExceptionID) {

            _FunctionDescription = p_FunctionDescription;
        }
    }
}
