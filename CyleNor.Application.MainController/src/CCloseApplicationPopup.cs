/*
 * Builds the two-entry popup menu shown when closing the application. The first entry depends on
 * the abort flags and the second is always Cancel. The public constants are the keys of those
 * entries and share the popup prefix.
 */
using System;


using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// Application close popup
    /// </summary>
    public class CCloseApplicationPopup
        : CPopupMenu
    {
        /// <summary>
        /// Public keys for the menu entries, each formed from _PopupBase plus a fixed suffix.
        /// </summary>
        public const String CloseApp               = _PopupBase + "list_close";
        public const String AbortSecureStation     = _PopupBase + "list_abort_secure_station";
        public const String AbortStationCheck      = _PopupBase + "list_abort_station_check";
        public const String AbortStationRelocation = _PopupBase + "list_abort_relocation";
        public const String Cancel                 = _PopupBase + "list_cancel";

        private const String _PopupBase = "popups.4205.";

        
        public
        CCloseApplicationPopup(
            Object p_Sender,
            String p_MessageText,
            Boolean p_AbortSecureStation,
            Boolean p_AbortStationCheck,
            Boolean p_AbortStationRelocation)
            : base(p_Sender, p_MessageText)
        {
            // Prepare application close popup menu
            Menu = new CMenu(_PopupBase + "list_close_application", true);

            // The flags are checked in order and only the first true one counts; e.g. with both
            // p_AbortSecureStation and p_AbortStationCheck true, only the secure-station abort
            // entry appears.
            if (p_AbortSecureStation)
            {
                Menu.MenuItems.Add(new CMenuCommand(AbortSecureStation, null, true));
            }
            else if (p_AbortStationCheck)
            {
                Menu.MenuItems.Add(new CMenuCommand(AbortStationCheck, null, true));
            }
            else if (p_AbortStationRelocation)
            {
                Menu.MenuItems.Add(new CMenuCommand(AbortStationRelocation, null, true));
            }
            else
            {
                // The plain close entry appears only when no abort flag is set.
                Menu.MenuItems.Add(new CMenuCommand(CloseApp, null, true));
            }
            // Cancel is appended in every case, so the menu always has exactly two entries.
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
