using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    public class CExceptionGsiCommandFailed : ExceptionError
    {
        private readonly CGsiCommand _currentCommand;
        public CGsiCommand CurrentCommand
        {
            get { return _currentCommand; }
        }

        /// <summary>
        /// ***********************************************************<br/>
        /// type: Unit Constructor<br/>
        /// caption: CExceptionGsiCommandFailed<br/>
        /// <br/>
        /// effects: Creates a new object of type CExceptionGsiCommandFailed<br/>
        /// <br/>
        /// scope: internal<br/>
        /// *************************************************************<br/>
        /// </summary>
        /// <param name="exceptionId">Exception identifier</param>
        public CExceptionGsiCommandFailed(uint exceptionId, CGsiCommand currentCommand)
            : base(ID.Id, exceptionId)
        {
            _currentCommand = currentCommand;
        }
    }
}
