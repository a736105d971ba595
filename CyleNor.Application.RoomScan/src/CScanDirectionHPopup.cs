/*
 * Defines the menu for the horizontal scan direction, left or right, plus a cancel item. The
 * public constants are the item keys for matching the user's answer.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.RoomScan
{
	public class CScanDirectionHPopup : CPopupMenu
	{
		public const string Left = _PopupBase + "list_left";
        public const string Right = _PopupBase + "list_right";
        public const string Cancel = _PopupBase + "list_cancel";
		public const string _PopupBase = "popups.4302.";

	    public CScanDirectionHPopup(object p_Sender, string p_MessageText) : base(p_Sender, p_MessageText)
		{
			// The title key uses the same prefix as the items.
			Menu = new CMenu(_PopupBase + "list_direction_horizontal", true);
            Menu.MenuItems.Add(new CMenuCommand(Left, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Right, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
