/*
 * Popup request that shows a Bitmap under a caption, optionally tied to a parent Form; the shorter
 * constructor passes a null parent.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  public class CPopupFotoViewer : CMessagePopup {
    private readonly Bitmap _Foto;

    #region properties

    public Bitmap Foto {
      get { return _Foto; }
    }

    #endregion properties

    public CPopupFotoViewer(object p_Sender, string p_Caption, Bitmap p_Foto)
      : this(p_Sender, null, p_Caption, p_Foto) {
    }

    public CPopupFotoViewer(object p_Sender, Form p_ParentForm, string p_Caption, Bitmap p_Foto)
      : base(p_Sender, p_ParentForm, p_Caption, "", null) {
      // Stores the caller's Bitmap reference itself. The field is readonly, so it cannot be
      // replaced after construction.
      _Foto = p_Foto;
    }
  }
}
