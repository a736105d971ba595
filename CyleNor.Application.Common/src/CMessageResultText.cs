/*
 * Carries a text reply as a message result, read-only after construction.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Common {

	public class CMessageResultText : CMessageResult {

		private string _Text;

		public string Text {
			get { return _Text; }
		}

		public CMessageResultText(string p_Text) {
			_Text = p_Text;
		}
	}
}
