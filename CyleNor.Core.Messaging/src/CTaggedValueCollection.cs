/*
 * Builds CTaggedValue pairs from parallel value and tag arrays and finds the largest value among
 * them.
 */
namespace CyleNor.Core.Messaging {
  #region -- CTaggedValueCollection --

  public class CTaggedValueCollection {
    private CTaggedValue[] _TaggedValues;

    #region properties

    public CTaggedValue[] TaggedValues {
      get { return _TaggedValues; }
      set { _TaggedValues = value; }
    }
    #endregion properties

    public CTaggedValueCollection(double[] p_Values, object[] p_Tags) {
      // Pairs by index over the length of p_Values. A shorter p_Tags throws
      // IndexOutOfRangeException, and extra tags are ignored.
      _TaggedValues = new CTaggedValue[p_Values.Length];

      for (int i = 0; i < p_Values.Length; i++) {
        _TaggedValues[i] = new CTaggedValue(p_Tags[i], p_Values[i]);
      }
    }

    public double GetMaxValue() {
      // Starts from double.MinValue, so an empty array returns double.MinValue. Values {1, 5, 3}
      // return 5, and any NaN makes the result NaN.
      double max = double.MinValue;

      foreach (CTaggedValue taggedValue in _TaggedValues) {
        max = System.Math.Max(max, taggedValue.Value);
      }
      return max;
    }
  }
  #endregion -- CTaggedValueCollection --
}
