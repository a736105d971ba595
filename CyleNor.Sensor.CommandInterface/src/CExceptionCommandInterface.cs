/*
 * Exception for lexical and syntax failures in command strings; building one logs the input and,
 * on a second line, a caret under the character at Location.
 */
using System.Globalization;
using System.Text;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Sensor.CommandInterface
{
	public class CExceptionCommandInterface : ExceptionError
	{
		private string _Input;

		private int _Location;

		public string Input
		{
			get
			{
				return _Input;
			}
		}

		public int Location
		{
			get
			{
				return _Location;
			}
		}

		public CExceptionCommandInterface(uint exceptionID, string input, int location)
			: base("CyleNor.Sensor.CommandInterface", exceptionID)
		{
			_Input = input;
			_Location = location;
			StringBuilder sb = new StringBuilder(_Location + 2);
			for (int i = 0; i < _Location; i++)
			{
				sb.Append(" ");
			}
			base.Logger.Error(string.Format(CultureInfo.InvariantCulture, "error in: {0}", _Input));
			// The ten leading spaces match the width of "error in: ", so the caret lands under
			// Input[Location]; with Location 3 it sits below the fourth character.
			base.Logger.Error(string.Format(CultureInfo.InvariantCulture, "          {0}^", sb.ToString()));
		}
	}
}
