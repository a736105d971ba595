/*
 * Message telling receivers that licensing changed and giving one of four reasons. The reason is
 * fixed at construction but can be reassigned later through the property.
 */
using System.Runtime.CompilerServices;

namespace CyleNor.Core.Messaging
{
	public class CMessageLicensingChanged : CDispatcherMessage
	{
		public enum EChangedReason
		{
			LicenseAdded,
			SensorConnected,
			DemoEnded,
			DemoStarted
		}

		private EChangedReason _LicensesChangedReason;

		public EChangedReason LicensesChangedReason
		{
			get
			{
				return _LicensesChangedReason;
			}
			set
			{
				_LicensesChangedReason = value;
			}
		}

		public CMessageLicensingChanged(object p_Sender, EChangedReason p_LicensesChangedReason)
			: base(p_Sender)
		{
			_LicensesChangedReason = p_LicensesChangedReason;
		}
	}
}
