/*
 * Builds a popup menu listing a clear command for each item kind the caller enables by flag, with
 * Cancel always added as the last entry.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Disto {
	public class CClearPopup : CPopupMenu {
		
		/// <summary>
		/// Each command id is the shared prefix joined to a key, so ClearPoint becomes
		/// "popups.4100.list_clear_point".
		/// </summary>
		public const string ClearPoint	= _PopupBase + "list_clear_point";
		public const string ClearLine	= _PopupBase + "list_clear_line";
		public const string ClearCircle	= _PopupBase + "list_clear_circle";
		public const string ClearSequence	= _PopupBase + "list_clear_sequence";
		public const string ClearArea	= _PopupBase + "list_clear_area";
		public const string ClearVolume	= _PopupBase + "list_clear_volume";
		public const string ClearScan	= _PopupBase + "list_clear_scan";
		
		public const string Cancel = _PopupBase + "list_cancel";

		/// <summary>
		/// These constants are evaluated at compile time, so the commands above can use this prefix
		/// even though it is declared after them.
		/// </summary>
		public const string _PopupBase = "popups.4100.";
		
		// ==============================================
		// constructor
		// ==============================================
		public CClearPopup(object p_Sender, string p_MessageText,
							bool p_Point,
							bool p_Line,
							bool p_Circle,
							bool p_Sequence,
							bool p_Area,
							bool p_Volume,
							bool p_Scan
							) : base (p_Sender, p_MessageText) {
			// The menu is rebuilt for each popup, so it holds only the commands chosen by this
			// call's flags.
			Menu = new CMenu(_PopupBase + "list_clear", true);
			
			// Items keep this fixed order whatever flags are set; with every flag false the menu
			// holds Cancel alone.
			if (p_Point) {
				Menu.MenuItems.Add(new CMenuCommand(ClearPoint,null, true));
			}
			
			if (p_Line) {
				Menu.MenuItems.Add(new CMenuCommand(ClearLine, null, true));
			}
			
			if (p_Circle) {
				Menu.MenuItems.Add(new CMenuCommand(ClearCircle, null, true));
			}
			
			if (p_Sequence) {
				Menu.MenuItems.Add(new CMenuCommand(ClearSequence, null, true));
			}
			
			if (p_Area) {
				Menu.MenuItems.Add(new CMenuCommand(ClearArea, null, true));
			}
			
			if (p_Volume) {
				Menu.MenuItems.Add(new CMenuCommand(ClearVolume, null, true));
			}
			
			if (p_Scan) {
				Menu.MenuItems.Add(new CMenuCommand(ClearScan, null, true));
			}
			
			// cancel menu
			Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
		}
	}
}
