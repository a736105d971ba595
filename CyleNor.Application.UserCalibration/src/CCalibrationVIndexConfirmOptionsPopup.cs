/*
 * Builds the popup list that offers to set a measured V-index, reset it to default, or cancel. The
 * key constants below identify which item was chosen.
 */
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;


namespace CyleNor.Application.UserCalibration
{


    public class CCalibrationVindexConfirmOptionsPopup : CPopupMenu
    {
        
        public const string _PopupBase = "popups.4240." ;
        public const string Set = "popups.4240.list_calibration_new";
        public const string ResetToDefault = "popups.4240.list_calibration_reset";
        public const string Cancel = "popups.4240.list_calibration_cancel";

        public CCalibrationVindexConfirmOptionsPopup(object p_Sender, string p_MessageText, double p_Vindex)
            : base(p_Sender, p_MessageText)
        {
            // The V-index is formatted by the localization service rather than by double.ToString.
            // Only the Set item receives it as an argument; the reset and cancel items take none.
            string vindex = CLocalization.Instance.GetLocalizedVIndex(p_Vindex, false);

            string[] args = { vindex };

            // popup title
            Menu = new CMenu("popups.4240.list_calibration_vindex", true);

            Menu.MenuItems.Add(new CMenuCommand(Set, args, false, null, true));
            Menu.MenuItems.Add(new CMenuCommand(ResetToDefault, null, true));
            Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
        }
    }
}
