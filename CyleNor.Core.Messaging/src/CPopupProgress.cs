/*
 * Popup request for a running operation. The CObservedProgress given at construction is handed to
 * the base as its last argument, and ObservedProgress reads back the base's Terminator.
 */
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  public class CPopupProgress : CMessagePopup {
    private string _MessageText;

    public string MessageText {
      get { return _MessageText; }
      set { _MessageText = value; }
    }

    public CObservedProgress ObservedProgress {
      // The as cast yields null when Terminator is null or holds some other CObservedTerminator,
      // so callers must check the result before subscribing to its events.
      get { return Terminator as CObservedProgress; }
    }

    public CPopupProgress(
      object p_Sender,
      string p_Caption,
      string p_MessageText,
      CObservedProgress p_ObservedProgress)
      : this(p_Sender, null, p_Caption, p_MessageText, p_ObservedProgress) {
    }

    public CPopupProgress(
      object p_Sender,
      Form p_ParentForm,
      string p_Caption,
      string p_MessageText,
      CObservedProgress p_ObservedProgress)
      : base(p_Sender, p_ParentForm, p_Caption, "", p_ObservedProgress) {
      _MessageText = p_MessageText;
    }
  }
}
