namespace CyleNor.Application.AreaVol
{
  public enum EAreaVolMode
  {
    HorizontalArea,
    SlopeArea,
    Volume,
    None,
  }

  public enum EHeightMeasurementState
  {
    None,
    MeasurePoint1,
    MeasurePoint2,
  }
}
