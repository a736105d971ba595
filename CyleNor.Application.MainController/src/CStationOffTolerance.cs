using System;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.MainController
{
    /// <summary>
    /// Handles Popup Menu if station off tolarance to large
    /// </summary>
    public class CStationOffTolerance : CPopupMenu
    {
        /// <summary>
        /// TagName to retry setup
        /// </summary>
        public const string Retry = _PopupBase + "list_retry";

        /// <summary>
        /// TagName to raise tolerance
        /// </summary>
        public const string RaiseTolerance = _PopupBase + "list_raise_tolerance";

        /// <summary>
        /// TagName to cancel setup
        /// </summary>
        public const string Cancel = _PopupBase + "list_cancel";
        private const string _PopupBase = "popups.4221.";

        /// <summary>
        /// Creates This Popup
        /// </summary>
        /// <param name="p_Sender">the sender Object?</param>
        public CStationOffTolerance(object p_Sender)
            : base(p_Sender, String.Empty)
        {
            Menu = new CMenu("popups.4221.list_station_off_tolerance", true);
            Menu.MenuItems.Add(new CMenuCommand(CStationOffTolerance.Retry, null, true));
            Menu.MenuItems.Add(new CMenuCommand(CStationOffTolerance.RaiseTolerance, null, true));
            Menu.MenuItems.Add(new CMenuCommand(CStationOffTolerance.Cancel, null, true));
        }
    }
}
