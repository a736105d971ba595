/*
 * Defines the menu choosing the scan position mode, rectangular or free, with a cancel item. The
 * constants expose each item key for comparing the user's pick.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.RoomScan
{
	public class CScanPositionPopup : CPopupMenu
	{
		public const string Rectangular = _PopupBase + "list_auto";
        public const string Free = _PopupBase + "list_manual";
        public const string Cancel = _PopupBase + "list_cancel";
		public const string _PopupBase = "popups.4301.";

	    public CScanPositionPopup(object p_Sender, string p_MessageText) : base(p_Sender, p_MessageText)
		{
			// The title key shares the prefix of the items.
			Menu = new CMenu(_PopupBase + "list_scan_position", true);
            Menu.MenuItems.Add(new CMenuCommand(Rectangular, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Free, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
