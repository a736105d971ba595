namespace CyleNor.Core.Messaging
{
  /// <summary>
  /// Allows to transfer a value with a tag to a container, to access the tag and then
  /// subscribers can get the value out. When an interface definition with a simple double
  /// value is to simple, this class becomes handy.
  /// </summary>
  public class CTaggedValue
  {
    #region Fields
    private double _Value;    
    private object _Tag;
    #endregion

    #region Properties
    public object Tag
    {
      get { return _Tag; }
      set{ _Tag = value; }
    }

    public double Value 
    {
      get { return _Value; }
      set { _Value = value; }
    }
    #endregion

    #region Constructor
    public CTaggedValue(object p_Tag, double p_Value)
    {
      _Tag = p_Tag;
      _Value = p_Value;
    }
    #endregion
  }
}
