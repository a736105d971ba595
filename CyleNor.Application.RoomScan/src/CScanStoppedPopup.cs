/*
 * Defines the menu shown when a scan stops. It offers skipping the rest, continuing, cancelling
 * the scan and, when allowed, changing the interval. The constants are the item keys used to read
 * the answer.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.RoomScan
{
    public class CScanStoppedPopup : CPopupMenu
	{
        public const string ChangeInterval = _PopupBase + "list_change_interval";
        public const string SkipRest = _PopupBase + "list_skip_rest";
        public const string Continue = _PopupBase + "list_continue";
        public const string CancelScan = _PopupBase + "list_cancel_scan";
		public const string _PopupBase = "popups.4304.";

		public CScanStoppedPopup(object p_Sender, string p_MessageText, bool p_CanChangeInterval)
            : base(p_Sender, p_MessageText)
		{
            Menu = new CMenu(_PopupBase + "list_scan_break", true);
            // The interval item is added only when the caller allows it; otherwise the menu has
            // three items.
            if (p_CanChangeInterval)
            {
                Menu.MenuItems.Add(new CMenuCommand(ChangeInterval, null, true));
            }
            Menu.MenuItems.Add(new CMenuCommand(SkipRest, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Continue, null, true));
            Menu.MenuItems.Add(new CMenuCommand(CancelScan, null, true));
		}
	}
}
