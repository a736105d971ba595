/*
 * Popup request for picking an integer with a slider. An id, a default value and a set of tagged
 * values come through the constructors. The message text, Min, Max and the two end icons stay at 0
 * or null until set through properties. Nothing ties Default to Min and Max or to the tagged
 * values.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.AsyncSubsystem;

namespace CyleNor.Core.Messaging {
  public class CPopupSlider : CMessagePopup {
    private string _MessageText;
    private int _Default;
    private int _Min;
    private int _Max;
    private uint _SliderId;
    private CTaggedValueCollection _TaggedValues;
    private Image _MinIcon;
    private Image _MaxIcon;

    #region properties

    public uint SliderId {
      get { return _SliderId; }
      set { _SliderId = value; }
    }

    public string MessageText {
      get { return _MessageText; }
      set { _MessageText = value; }
    }

    public int Default {
      get { return _Default; }
      set { _Default = value; }
    }

    public int Min {
      get { return _Min; }
      set { _Min = value; }
    }

    public int Max {
      get { return _Max; }
      set { _Max = value; }
    }

    public CTaggedValueCollection TaggedValues {
      get { return _TaggedValues; }
      set { _TaggedValues = value; }
    }

    public Image MinIcon {
      get { return _MinIcon; }
      set { _MinIcon = value; }
    }

    public Image MaxIcon {
      get { return _MaxIcon; }
      set { _MaxIcon = value; }
    }
    #endregion properties

    public CPopupSlider(object p_Sender, uint p_SliderId, int p_Default, CTaggedValueCollection p_TaggedValues)
      : this(p_Sender, null, p_SliderId, p_Default, p_TaggedValues) {
    }

    public CPopupSlider(object p_Sender, Form p_ParentForm, uint p_SliderId, int p_Default, CTaggedValueCollection p_TaggedValues)
      : base(p_Sender, p_ParentForm, "", "", null) {
      // Both string arguments to the base are empty here; this class keeps its own text only in
      // MessageText.
      _SliderId = p_SliderId;
      _Default = p_Default;
      _TaggedValues = p_TaggedValues;
    }
  }
}
