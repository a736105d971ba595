using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// Handles Popup Menu for station check Failed
    /// </summary>
    public class CStationCheckFailedPopup : CPopupMenu
    {
        /// <summary>
        /// TagName to Keep old Mesurement
        /// </summary>
        public const string KeepFile = _PopupBase + "list_keep_file";

        /// <summary>
        /// TagName to create new Mesurement
        /// </summary>
        public const string NewFile = _PopupBase + "list_new_file";

        /// <summary>
        /// TagName to don't do anything
        /// </summary>
        public const string Abort = _PopupBase + "list_abort";

        private const string _PopupBase = "popups.4220.";

        /// <summary>
        /// Constructore of the Popup
        /// </summary>
        /// <param name="p_Sender">Sender Object ?</param>
        public CStationCheckFailedPopup(object p_Sender)
            : base(p_Sender, String.Empty)
        {
            Menu = new CMenu("popups.4220.list_station_check_failed", true);
            Menu.MenuItems.Add(new CMenuCommand(CStationCheckFailedPopup.KeepFile, null, true));
            Menu.MenuItems.Add(new CMenuCommand(CStationCheckFailedPopup.NewFile, null, true));
            Menu.MenuItems.Add(new CMenuCommand(CStationCheckFailedPopup.Abort, null, true));
        }
    }
}
