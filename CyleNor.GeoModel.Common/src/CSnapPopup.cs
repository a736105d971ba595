/*
 * Builds a popup menu listing the points a position snapped to, followed by fixed entries to
 * create a new point or cancel.
 */
using System.Collections.Generic;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.Core.Localization;

namespace CyleNor.GeoModel.Common
{
    public class CSnapPopup : CPopupMenu
    {
        public const string NewPoint = "popups.4060.list_snap_new";
        public const string Cancel = "popups.4060.list_snap_cancel";
        public const string _PopupBase = "popups.4060.";
        
        /// <summary>
        /// Each entry shows the point's short ID and its distance, formatted in the current units.
        /// Entries follow list order, so an entry's index matches the snapped point's index.
        /// </summary>
        public CSnapPopup(object p_Sender, List<CPair<CPoint, double>> p_SnappedPoints) : base(p_Sender, string.Empty)
        {
            Menu = new CMenu("popups.4060.list_snap", true);
            foreach (CPair<CPoint, double> temp in p_SnappedPoints)
            {
                string formattedValue = CLocalization.Instance.Units.GetFormattedValue(temp.Second, EResultValueType.eDistance);
                string itemId = temp.First.GetShortId() + " (" + formattedValue + ")";
                Menu.MenuItems.Add(new CMenuCommand(itemId, null, true));
            }
            Menu.MenuItems.Add(new CMenuCommand(NewPoint, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }

        /// <summary>
        /// Lists short IDs only and offers cancel but no new-point entry.
        /// </summary>
        public CSnapPopup(object p_Sender, List<CPoint> p_SnappedPoints) : base(p_Sender, string.Empty)
        {
            Menu = new CMenu("popups.4060.list_snap", true);
            foreach (CPoint temp in p_SnappedPoints)
            {
                string itemId = temp.GetShortId();
                Menu.MenuItems.Add(new CMenuCommand(itemId, null, true));
            }
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
