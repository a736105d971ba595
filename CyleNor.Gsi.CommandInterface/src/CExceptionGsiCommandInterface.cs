using System;
using System.Text;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    public class  CExceptionGsiCommandInterface : ExceptionError
    {
        private readonly string _input;
        private readonly int _location;

        public string Input
        {
            get { return _input; }
        }

        public int Location
        {
            get { return _location; }
        }


        /// <summary>
        /// ***********************************************************<br/>
        /// type: Unit Constructor<br/>
        /// caption: CExceptionGsiCommandInterface<br/>
        /// <br/>
        /// effects: Creates a new object of type CExceptionGsiCommandInterface<br/>
        /// <br/>
        /// scope: internal<br/>
        /// *************************************************************<br/>
        /// </summary>
        /// <param name="exceptionId">Exception identifier</param>
        public CExceptionGsiCommandInterface(uint exceptionId, string input, int location)
            : base(ID.Id, exceptionId)
        {
           _input = input;
           _location = location;
            
           var locationPrefix = new StringBuilder(_location + 2);

           for (var i = 0; i < _location; i++)
           {
              locationPrefix.Append(" ");
           }

           Logger.Error(String.Format("error in: {0}", _input));
           //                                                 ^
           //                                               *<---- adding another blank to be aligned with '^'
           Logger.Error(String.Format("          {0}^", locationPrefix));
        }
    }
}
