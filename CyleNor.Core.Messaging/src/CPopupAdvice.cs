/*
 * Popup that describes its content either by an id, with optional substitutions, or by explicit
 * text and an image. The id constructors leave AdviceText and AdviceImage null. The text-and-image
 * constructor leaves AdviceId at 0 and Substitutions null.
 */
using System.Windows.Forms;
using System.Drawing;

namespace CyleNor.Core.Messaging
{
	public class CPopupAdvice : CMessagePopup
	{
		private string _AdviceText;

		private uint _AdviceId;

		private Image _AdviceImage;

		private string[] _Substitutions;

		public uint AdviceId
		{
			get
			{
				return _AdviceId;
			}
			set
			{
				_AdviceId = value;
			}
		}

		public string AdviceText
		{
			get
			{
				return _AdviceText;
			}
			set
			{
				_AdviceText = value;
			}
		}

		public Image AdviceImage
		{
			get
			{
				return _AdviceImage;
			}
			set
			{
				_AdviceImage = value;
			}
		}

		public string[] Substitutions
		{
			get
			{
				return _Substitutions;
			}
			set
			{
				_Substitutions = value;
			}
		}

		public CPopupAdvice(object p_Sender, string p_Caption, uint p_AdviceId)
			: this(p_Sender, null, p_Caption, p_AdviceId)
		{
		}

		/// <summary>
		/// Chains to the id constructor with no parent form, then stores the substitutions;
		/// Substitutions stays null in the other id overloads.
		/// </summary>
		public CPopupAdvice(object p_Sender, string p_Caption, uint p_AdviceId, string[] p_Substitutions)
			: this(p_Sender, null, p_Caption, p_AdviceId)
		{
			_AdviceId = p_AdviceId;
			_Substitutions = p_Substitutions;
		}

		/// <summary>
		/// The caption substitution passed here becomes a one-element array in the base class.
		/// </summary>
		public CPopupAdvice(object p_Sender, Form p_ParentForm, string p_Caption, uint p_AdviceId)
			: base(p_Sender, p_ParentForm, p_Caption, string.Empty, null)
		{
			_AdviceId = p_AdviceId;
		}

		public CPopupAdvice(object p_Sender, Form p_ParentForm, string p_Caption, string[] p_CaptionSubstitutions, string p_AdviceText, Image p_AdviceImage)
			: base(p_Sender, p_ParentForm, p_Caption, p_CaptionSubstitutions, null)
		{
			_AdviceText = p_AdviceText;
			_AdviceImage = p_AdviceImage;
		}
	}
}
