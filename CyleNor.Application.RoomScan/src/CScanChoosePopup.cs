/*
 * Defines the menu asking whether to scan horizontally or vertically, with a cancel item. The
 * public constants are the item keys a caller compares with the chosen entry.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.RoomScan
{
	public class CScanChoosePopup : CPopupMenu
	{
		public const string Horizontal = _PopupBase + "list_horizontal";
        public const string Vertical = _PopupBase + "list_vertical";
        public const string Cancel = _PopupBase + "list_cancel";
		public const string _PopupBase = "popups.4300.";

	    public CScanChoosePopup(object p_Sender, string p_MessageText) : base(p_Sender, p_MessageText)
		{
			// The menu's title key shares the same prefix as its items, and the items appear in
			// the order they are added.
			Menu = new CMenu(_PopupBase + "list_choose_scan", true);
            Menu.MenuItems.Add(new CMenuCommand(Horizontal, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Vertical, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
