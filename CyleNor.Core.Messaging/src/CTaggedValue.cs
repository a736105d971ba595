/*
 * Pairs a double with an arbitrary tag object and formats the pair for display.
 */
using System.Globalization;

namespace CyleNor.Core.Messaging {
  #region -- CTaggedValue --

  public class CTaggedValue {
    private object _Tag;
    private double _Value;

    #region properties

    public double Value {
      get { return _Value; }
      set { _Value = value; }
    }

    public object Tag {
      get { return _Tag; }
      set { _Tag = value; }
    }
    #endregion properties

    /// <summary>
    /// Hides rather than overrides object.ToString, so it runs only through a CTaggedValue-typed
    /// reference and throws when Tag is null. Tag "Low" with Value 2.5 gives "Low: 2.5", or "Low:
    /// 2,5" under a decimal-comma culture.
    /// </summary>
    public new string ToString() {
      return _Tag.ToString() + ": " + Value.ToString(CultureInfo.CurrentCulture);
    }

    public CTaggedValue(object p_Tag, double p_Value) {
      _Tag = p_Tag;
      _Value = p_Value;
    }
  }
  #endregion -- CTaggedValue --
}
