/*
 * A list popup with continue, new and cancel commands. Each command's identifier is a public
 * constant, so a caller can compare the text of the selected item against ContinueLoop, NewLoop or
 * Cancel to learn which one was picked.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Toolkit
{
  public class CComfortLevellingLoopPopup : CPopupMenu
  {
    /// <summary>
    /// Prefix shared by the menu identifier and by all three command identifiers below.
    /// </summary>
    public const string _PopupBase = "popups.4755.";
    public const string ContinueLoop = _PopupBase + "list_rotator_loop_continue";
    public const string NewLoop = _PopupBase + "list_rotator_loop_new";
    public const string Cancel = _PopupBase + "list_rotator_loop_cancel";

    public CComfortLevellingLoopPopup(object p_Sender, string p_MessageText)
      : base(p_Sender, p_MessageText)
    {
      this.Menu = new CMenu(_PopupBase + "list_rotator_loop", true);

      this.Menu.MenuItems.Add(new CMenuCommand(ContinueLoop, null, true));
      this.Menu.MenuItems.Add(new CMenuCommand(NewLoop, null, true));
      this.Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
    }
  }
}
