/*
 * Popup request for grid parameters: spacings Dx and Dy, shifts ShiftX and ShiftY, a message text
 * and a caption. All of them are given at construction and stay editable through properties.
 */
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  public class CPopupGridParams : CMessagePopup {
    private string _Caption;
    private double _Dx;
    private double _Dy;
    private double _ShiftX;
    private double _ShiftY;
    private string _MessageText;

    #region properties

    public double Dx {
      get { return _Dx; }
      set { _Dx = value; }
    }

    public double Dy {
      get { return _Dy; }
      set { _Dy = value; }
    }

    public double ShiftX {
      get { return _ShiftX; }
      set { _ShiftX = value; }
    }

    public double ShiftY {
      get { return _ShiftY; }
      set { _ShiftY = value; }
    }

    public string MessageText {
      get { return _MessageText; }
      set { _MessageText = value; }
    }

    public string PopupCaption {
      get { return _Caption; }
      set { _Caption = value; }
    }

    #endregion properties

    public CPopupGridParams(object p_Sender, string p_Caption, string p_MessageText, double p_Dx, double p_Dy, double p_ShiftX, double p_ShiftY)
      : base(p_Sender, null, p_Caption, "", null) {
      // The caption is both stored here and passed to the base, so later PopupCaption changes
      // affect only this copy. The message text is kept only here, and the base receives an empty
      // string in its fourth argument.
      _Caption = p_Caption;
      _MessageText = p_MessageText;
      _Dx = p_Dx;
      _Dy = p_Dy;
      _ShiftX = p_ShiftX;
      _ShiftY = p_ShiftY;
    }
  }
}
