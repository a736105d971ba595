/*
 * A list popup offering to continue, start a new run or cancel.
 * CComfortPlumbingController.ShowList sends it and compares the returned item text against NewLoop
 * and ContinueLoop; it takes no action for Cancel.
 */
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Toolkit
{
  public class CComfortPlumbingLoopPopup : CPopupMenu
  {
    public const string _PopupBase = "popups.4750.";
    public const string ContinueLoop = _PopupBase + "list_comfortplumbing_loop_continue";
    public const string NewLoop = _PopupBase + "list_comfortplumbing_loop_new";
    public const string Cancel = _PopupBase + "list_comfortplumbing_loop_cancel";

    public CComfortPlumbingLoopPopup(object p_Sender, string p_MessageText)
      : base(p_Sender, p_MessageText)
    {
      // Every identifier is built from the same prefix, so the menu and its three commands share
      // one key namespace.
      this.Menu = new CMenu(_PopupBase + "list_comfortplumbing_loop", true);

      this.Menu.MenuItems.Add(new CMenuCommand(ContinueLoop, null, true));
      this.Menu.MenuItems.Add(new CMenuCommand(NewLoop, null, true));
      this.Menu.MenuItems.Add(new CMenuCommand(Cancel, null, true));
    }
  }
}
