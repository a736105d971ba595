/*
 * Popup request carrying only a caption, with an optional parent form; the two-argument
 * constructor passes a null parent.
 */
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  /// <summary>
  /// has no "<c>Cancel</c>" button
  /// </summary>
  public class CPopupMessageSaveInProject : CMessagePopup {
    public CPopupMessageSaveInProject(
      object p_Sender,
      string p_Caption)
      : this(p_Sender, null, p_Caption) {
    }
    public CPopupMessageSaveInProject(
      object p_Sender,
      Form p_ParentForm,
      string p_Caption)
      : base(p_Sender, p_ParentForm, p_Caption, "", null) {
    }
  }
}
