/*
 * Defines the menu for the vertical scan direction, up or down, plus a cancel item. The public
 * constants are the item keys a caller matches.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.RoomScan
{
	public class CScanDirectionVPopup : CPopupMenu
	{
		public const string Up = _PopupBase + "list_up";
        public const string Down = _PopupBase + "list_down";
        public const string Cancel = _PopupBase + "list_cancel";
		public const string _PopupBase = "popups.4303.";

	    public CScanDirectionVPopup(object p_Sender, string p_MessageText) : base(p_Sender, p_MessageText)
		{
			// The title key shares the prefix of the items.
			Menu = new CMenu(_PopupBase + "list_direction_vertical", true);
            Menu.MenuItems.Add(new CMenuCommand(Up, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Down, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
