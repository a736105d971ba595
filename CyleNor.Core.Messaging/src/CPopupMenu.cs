/*
 * Popup request for a menu. The message text goes to the base in the argument position where other
 * popups pass their caption. Neither constructor sets the CMenu, so Menu stays null until it is
 * assigned.
 */
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  /// <summary>
  /// the "readable" menu as 'opposite' to the item table
  /// </summary>
  public class CPopupMenu : CMessagePopup {
    private CMenu _Menu;

    #region properties

    public CMenu Menu {
      get { return _Menu; }
      set { _Menu = value; }
    }
    #endregion properties

    public CPopupMenu(object p_Sender, string p_MessageText)
      : this(p_Sender, null, p_MessageText) {
    }

    public CPopupMenu(object p_Sender, Form p_ParentForm, string p_MessageText)
      : base(p_Sender, p_ParentForm, p_MessageText, "", null) {
    }
  }
}
