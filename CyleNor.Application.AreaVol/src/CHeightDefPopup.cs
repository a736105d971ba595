/*
 * Defines a popup menu whose title and three commands (enter, measure, cancel) are message keys
 * under the popups.4211. prefix, exposed as public constants so other code can refer to the same
 * keys.
 */
namespace CyleNor.Application.AreaVol
{
  using CyleNor.Core.Messaging;

  internal class CHeightDefPopup : CPopupMenu
  {
    public const string Title = "popups.4211.list_choose_height_def";
    public const string Enter = "popups.4211.list_enter";
    public const string Measure = "popups.4211.list_measure";
    public const string Cancel = "popups.4211.list_cancel";

    public const string _PopupBase = "popups.4211.";

    public CHeightDefPopup(object p_Sender)
      : base(p_Sender, Title)
    {
      // The menu title uses the same key that is passed to the base constructor.
      Menu = new CMenu(Title, true);
      Menu.MenuItems.Add(new CMenuCommand(Enter, null, true));
      Menu.MenuItems.Add(new CMenuCommand(Measure, null, true));
      Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
    }
  }
}
