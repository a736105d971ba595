/*
 * Builds the file-save popup menu. A set abort flag replaces all file entries with a single abort
 * entry. Otherwise the save entries depend on whether the file is new and savable, and a
 * close-measurement entry follows. Cancel always ends the menu, and the public constants are the
 * entry keys.
 */
using System;


using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// File save popup
    /// </summary>
    public class CSavePopup
        : CPopupMenu
    {
        public const String SaveFirstTime            = _PopupBase + "list_save_first_time";
        public const String Save                     = _PopupBase + "list_save";
        public const String SaveAs                   = _PopupBase + "list_save_as";
        public const String CloseFile                = _PopupBase + "list_close_measurement";
        public const String AbortSecureStation       = _PopupBase + "list_abort_secure_station";
        public const String AbortStationCheck        = _PopupBase + "list_abort_station_check";
        public const String AbortStationRelocation   = _PopupBase + "list_abort_relocation";
        public const String Cancel                   = _PopupBase + "list_cancel";

        private const String _PopupBase = "popups.4200.";

        
        public
        CSavePopup(
            Object p_Sender,
            String p_MessageText,
            Boolean p_IsNewFile,
            Boolean p_IsSavable,
            Boolean p_AbortSecureStation,
            Boolean p_AbortStationCheck,
            Boolean p_AbortStationRelocation) : base(p_Sender, p_MessageText)
        {
            // Prepare file save popup menu
            Menu = new CMenu(_PopupBase + "list_save_measurement", true);

            // The abort flags are checked in the order secure station, station check, relocation;
            // only the first true one adds its entry, and no save or close entry is added.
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
                // A new, savable file gets the save-first-time entry. An existing, savable file
                // gets Save followed by Save As. An unsavable file gets no save entry at all.
                if (p_IsNewFile)
                {
                    if (p_IsSavable)
                    {
                        Menu.MenuItems.Add(new CMenuCommand(SaveFirstTime, null, true));
                    }
                }
                else
                {
                    if (p_IsSavable)
                    {
                        Menu.MenuItems.Add(new CMenuCommand(Save, null, true));
                        Menu.MenuItems.Add(new CMenuCommand(SaveAs, null, true));
                    }
                }
                // The close entry is added whenever no abort flag is set, regardless of
                // savability; e.g. a new, unsavable file yields only Close file and Cancel.
                Menu.MenuItems.Add(new CMenuCommand(CloseFile, null, true));
            }

            // Cancel is always last, so the menu has two to four entries.
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
