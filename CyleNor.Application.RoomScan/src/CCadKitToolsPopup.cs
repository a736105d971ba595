/*
 * Builds a popup menu of CAD tools whose entries are chosen by the constructor's flags, with the
 * identifiers kept as public constants. The circle entry is added first and the cancel entry last,
 * whatever the flags.
 */
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;

using CyleNor.Application.Common;

namespace CyleNor.Application.RoomScan
{
    public class CCadKitToolsPopup : CPopupMenu
    {
        /// <summary>
        /// Each identifier begins with the same text as _PopupBase, so the menu title built from
        /// that prefix and these entries share one key namespace.
        /// </summary>
        public const string CircleTool           = "popups.4305.list_cad_circle";
        public const string RectangleTool        = "popups.4305.list_cad_rectangle";
        public const string LineIntersection     = "popups.4305.list_cad_lineintersection";
        public const string LineExtension        = "popups.4305.list_cad_lineextension";
        public const string ShiftPoint           = "popups.4305.list_cad_pointshift";
        public const string FootingPoint         = "popups.4305.list_cad_footingpoint";
        public const string Cancel               = "popups.4305.list_cad_cancel";
        
        public const string _PopupBase           = "popups.4305.";

        public CCadKitToolsPopup(object p_Sender,
                                 string p_MessageText,
                                 bool p_Rectangle,
                                 bool p_Intersection,
                                 bool p_Extension,
                                 bool p_ShiftFooting)
            :
            base(p_Sender, p_MessageText)
        {
            // The title key is the prefix joined with "list_cad_options", giving
            // "popups.4305.list_cad_options".
            Menu = new CMenu(_PopupBase + "list_cad_options", true);

            Menu.MenuItems.Add(new CMenuCommand(CircleTool, null, true));
            // Optional entries are added in a fixed order, for example only p_Intersection true
            // gives Circle, LineIntersection, Cancel.
            if (p_Rectangle)
            {
                Menu.MenuItems.Add(new CMenuCommand(RectangleTool, null, true));
            }
            if (p_Intersection)
            {
                Menu.MenuItems.Add(new CMenuCommand(LineIntersection, null, true));
            }
            if (p_Extension)
            {
                Menu.MenuItems.Add(new CMenuCommand(LineExtension, null, true));
            
            }
            // One flag controls two entries, so ShiftPoint and FootingPoint always appear together
            // and next to each other.
            if (p_ShiftFooting)
            {
                Menu.MenuItems.Add(new CMenuCommand(ShiftPoint, null, true));
                Menu.MenuItems.Add(new CMenuCommand(FootingPoint, null, true));
            }
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
