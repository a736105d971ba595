/*
 * Enumerations for the area and volume application: the calculation mode, the progress of a
 * two-point height measurement, and fixed indices for tools and observed results.
 */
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

  // order of the tools in CAreaVolController.InitTools
  public enum EToolID
  {
    ToolAddBorderLine = 0,
    ToolGenerateArea = 1,
    ToolHeight = 2,
    ToolPrev = 3,
    ToolNext = 4,
    ToolCloseAreavol = 5,
    /// <summary>
    /// Values 6 and 7 are not defined, so the tool IDs are not contiguous.
    /// </summary>
    ToolUndoRedo = 8,
    ToolClear = 9,
  }

  // order of the observed results in CAreaVolController.InitResultList
  public enum EResultIndex
  {
    OutlineHor,
    OutlineSlope,
    HorArea,
    SlopeArea,
    Slope,
    HorVolume,
    HorHeight,
    SlopeVolume,
    SlopeHeight,
    DistHor,
    DistSlope,
  }
}
