/*
 * Builds the popup menu offered when the measurement application changes. For a temporary file it
 * offers three save or clear choices; otherwise it offers a single close-file-and-clear choice.
 * Cancel is always the last entry, and the public constants are the entry keys.
 */
using System;


using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// Measurement application change popup
    /// </summary>
    public class CMeasAppChangePopup
        : CPopupMenu
    {
        public const String SaveToProjectAndKeep  = _PopupBase + "list_save_to_project_folder_and_keep_measurements";
        public const String SaveToProjectAndClear = _PopupBase + "list_save_to_project_folder_and_clear_measurements";
        public const String DoNotSaveAndClear     = _PopupBase + "list_do_not_save_and_clear_measurements";
        public const String CloseFileAndClear     = _PopupBase + "list_close_measurement_file_and_clear_measurements";
        public const String Cancel                = _PopupBase + "list_cancel";


        private const String _PopupBase = "popups.4310.";


        public
        CMeasAppChangePopup(
            Object p_Sender,
            String p_MessageText,
            Boolean p_IsTempFile)
            : base(p_Sender, p_MessageText)
        {
            // Prepare Meas:saveontach popup menu
            Menu                 = new CMenu(_PopupBase + "list_start_room_scan", true);

            // A temporary file gets save-and-keep, save-and-clear and discard-and-clear, in that
            // order, which makes four entries with Cancel. Any other file gets only
            // close-and-clear, which makes two entries.
            if (p_IsTempFile)
            {
                Menu.MenuItems.Add(new CMenuCommand(SaveToProjectAndKeep, null, true));
                Menu.MenuItems.Add(new CMenuCommand(SaveToProjectAndClear, null, true));
                Menu.MenuItems.Add(new CMenuCommand(DoNotSaveAndClear, null, true));
            }
            else
            {
                Menu.MenuItems.Add(new CMenuCommand(CloseFileAndClear, null, true));
            }
            
            // Cancel is appended last in both branches.
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
