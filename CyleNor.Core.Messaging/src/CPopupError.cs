/*
 * Popup identified by an error id, with optional extra text. The dispatcher's SendErrorMessage
 * builds it with the caption "Error". The public constructor always passes no parent form.
 */
using System.Windows.Forms;

namespace CyleNor.Core.Messaging
{
	public class CPopupError : CMessagePopup
	{
		private uint _ErrorID;

		private string _AdditionalText;

		public uint ErrorID
		{
			get
			{
				return _ErrorID;
			}
			set
			{
				_ErrorID = value;
			}
		}

		public string AdditionalText
		{
			get
			{
				return _AdditionalText;
			}
			set
			{
				_AdditionalText = value;
			}
		}

		public CPopupError(object p_Sender, string p_Caption, uint p_ErrorID, string p_AdditionalText)
			: this(p_Sender, null, p_Caption, p_ErrorID, p_AdditionalText)
		{
		}

		private CPopupError(object p_Sender, Form p_ParentForm, string p_Caption, uint p_ErrorID, string p_AdditionalText)
			: base(p_Sender, p_ParentForm, p_Caption, string.Empty, null)
		{
			_ErrorID = p_ErrorID;
			_AdditionalText = p_AdditionalText;
		}
	}
}
