/*
 * Message carrying the sender and an integer warning level that the receiver can read or change.
 */
namespace CyleNor.Core.Messaging
{
	public class CMessageDemoTimeWarning : CDispatcherMessage
	{
		private int _WarningLevel;

		public int WarningLevel
		{
			get
			{
				return _WarningLevel;
			}
			set
			{
				_WarningLevel = value;
			}
		}

		public CMessageDemoTimeWarning(object p_Sender, int p_WarningLevel)
			: base(p_Sender)
		{
			_WarningLevel = p_WarningLevel;
		}
	}
}
