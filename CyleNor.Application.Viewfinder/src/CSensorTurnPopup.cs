/*
 * Builds the sensor turn menu popup from resource keys that share one prefix. Four entries always
 * appear in fixed order: turn 90 degrees left, turn 90 degrees right, turn by an angle, and go to
 * horizon. The plumb, change face and long time test entries are added only when their flags are
 * set, and Cancel always comes last. The public constants let callers match the chosen entry.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Viewfinder
{
    public class CSensorTurnPopup : CPopupMenu
    {
        #region Constants

        /// <summary>
        /// These constants use _PopupBase, which is declared below; C# allows that for constants.
        /// </summary>
        public const string Turn90Left = _PopupBase + "list_turn_90_left";
        public const string Turn90Right = _PopupBase + "list_turn_90_right";
        public const string TurnAngle = _PopupBase + "list_turn_x_degree";
        public const string Horizon = _PopupBase + "list_go_to_horizon";
        public const string Plumb = _PopupBase + "list_plumb_up";
        public const string ChangeFace = _PopupBase + "list_changeface";
        public const string LongTimeTest = _PopupBase + "list_longtimetest";
        public const string Cancel = _PopupBase + "list_cancel";

        private const string _PopupBase = "popups.4051.";

        #endregion

        #region Construction

        public CSensorTurnPopup(object p_Sender, string p_MessageText, string p_90Degree,
                                bool p_PlumbUpEnabled, bool p_ChangeFaceEnabled,
                                bool p_LongTimeTestEnabled)
            : base(p_Sender, p_MessageText)
        {

            Menu = new CMenu(_PopupBase + "list_turn", true);

            // Both 90 degree entries get p_90Degree as their only text argument.
            Menu.MenuItems.Add(new CMenuCommand(Turn90Left, new string[] { p_90Degree }, false, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Turn90Right, new string[] { p_90Degree }, false, null, true));
            Menu.MenuItems.Add(new CMenuCommand(TurnAngle, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Horizon, null, true));

            if (p_PlumbUpEnabled)
            {
                Menu.MenuItems.Add(new CMenuCommand(Plumb, null, true));
            }
            if (p_ChangeFaceEnabled)
            {
                Menu.MenuItems.Add(new CMenuCommand(ChangeFace, null, true));
            }

            if (p_LongTimeTestEnabled)
            {
                Menu.MenuItems.Add(new CMenuCommand(LongTimeTest, null, true));
            }

            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
        #endregion
    }
}
