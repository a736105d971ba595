/*
 * Popup request for entering a number, carrying a caption and a start value.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  public class CPopupCalculator : CMessagePopup {
    private double _DefaultValue;
    private string _Caption;

    #region properties

    public double DefaultValue {
      get { return _DefaultValue; }
      set { _DefaultValue = value; }
    }

    public string PopupCaption {
      get { return _Caption; }
      set { _Caption = value; }
    }

    #endregion properties

    public CPopupCalculator(object p_Sender, string p_Caption, double p_DefaultValue)
      : base(p_Sender, null, p_Caption, "", null) {
      // Keeps its own copy of the caption. Setting PopupCaption later changes only this field, not
      // the string already passed to the base.
      _Caption = p_Caption;
      _DefaultValue = p_DefaultValue;
    }
  }
}
