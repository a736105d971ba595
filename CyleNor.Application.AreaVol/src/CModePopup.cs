/*
 * Builds a popup menu offering horizontal area, slope area, volume or cancel, each item identified
 * by a message key under popups.4210.; the popup's message text comes from the caller.
 */
namespace CyleNor.Application.AreaVol
{
  using CyleNor.Core.Messaging;

  public class CModePopup : CPopupMenu
  {
    public const string HorizontalArea = "popups.4210.list_area_hor";
    public const string SlopeArea = "popups.4210.list_area_slope";
    public const string Volume = "popups.4210.list_volume";
    public const string Cancel = "popups.4210.list_cancel";

    public const string _PopupBase = "popups.4210.";

    public CModePopup(object p_Sender, string p_MessageText)
      : base(p_Sender, p_MessageText)
    {
      // The menu's own title key is fixed here and does not depend on p_MessageText handed to the
      // base.
      Menu = new CMenu("popups.4210.list_choose_areavol", true);
      Menu.MenuItems.Add(new CMenuCommand(HorizontalArea, null, true));
      Menu.MenuItems.Add(new CMenuCommand(SlopeArea, null, true));
      Menu.MenuItems.Add(new CMenuCommand(Volume, null, true));
      Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
    }
  }
}
