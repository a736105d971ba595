/*
 * Popup identified by a flash id, with an empty caption. The constructors' id parameter is stored
 * as FlashId.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public class CPopupFlash : CMessagePopup
	{
		private uint _FlashId;

		public uint FlashId
		{
			get
			{
				return _FlashId;
			}
			set
			{
				_FlashId = value;
			}
		}

		public CPopupFlash(object p_Sender, uint p_AdviceId)
			: this(p_Sender, null, p_AdviceId)
		{
		}

		public CPopupFlash(object p_Sender, Form p_ParentForm, uint p_AdviceId)
			: base(p_Sender, p_ParentForm, string.Empty, string.Empty, null)
		{
			_FlashId = p_AdviceId;
		}
	}
}
