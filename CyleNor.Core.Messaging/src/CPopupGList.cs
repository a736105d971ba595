using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  /// <summary>
  /// the numeric index list as 'opposite' to the readable menu
  /// </summary>
  public class CPopupGList : CMessagePopup {
    private readonly uint _GListID;

    #region properties

    public uint GListID {
      get { return _GListID; }
    }

    #endregion properties

    public CPopupGList(object p_Sender, uint p_GListID)
      : this(p_Sender, null, p_GListID) {
    }

    public CPopupGList(object p_Sender, Form p_ParentForm, uint p_GListID)
      : base(p_Sender, p_ParentForm, "", "", null) {
      _GListID = p_GListID;
    }
  }
}
