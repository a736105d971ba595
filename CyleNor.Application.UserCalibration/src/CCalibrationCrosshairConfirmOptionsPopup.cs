/*
 * Builds the popup list offered after a crosshair calibration: set the measured offset, reset to
 * default, or cancel. The crosshair calibration controller compares the chosen item's text with
 * these key constants.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.UserCalibration
{

    public class CCalibrationCrosshairConfirmOptionsPopup : CPopupMenu
    {

        public const string _PopupBase = "popups.4241." ;
        public const string Set = "popups.4241.list_calibration_new";
        public const string ResetToDefault = "popups.4241.list_calibration_reset";
        public const string Cancel = "popups.4241.list_calibration_cancel";

        public CCalibrationCrosshairConfirmOptionsPopup(object p_Sender, string p_MessageText, double p_CrosshairOffsetX, double p_CrosshairOffsetY)
            : base(p_Sender, p_MessageText)
        {
            // The offsets are formatted with double.ToString, so the text follows the current
            // culture. Only the Set item receives them as arguments.
            string[] args = { p_CrosshairOffsetX.ToString(), p_CrosshairOffsetY.ToString() };

            // popup title
            Menu = new CMenu("popups.4241.list_calibration_crosshair", true);

            Menu.MenuItems.Add(new CMenuCommand(Set, args, false, null, true));
            Menu.MenuItems.Add(new CMenuCommand(ResetToDefault, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
