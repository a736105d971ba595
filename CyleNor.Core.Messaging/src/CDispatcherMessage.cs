/*
 * Abstract base of every dispatched message; it only stores the sender object, which can be
 * replaced later.
 */
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public abstract class CDispatcherMessage
	{
		private object _Sender;

		public object Sender
		{
			get
			{
				return _Sender;
			}
			set
			{
				_Sender = value;
			}
		}

		protected CDispatcherMessage(object p_Sender)
		{
			_Sender = p_Sender;
		}
	}
}
