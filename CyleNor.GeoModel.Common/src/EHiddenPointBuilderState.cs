/*
 * Stages of a builder measuring a first, then a second point.
 */
namespace CyleNor.GeoModel.Common
{
    public enum EHiddenPointBuilderState
    {
        NotStarted,
        MeasureFirstPoint,
        MeasureSecondPoint,
        Completed
    }
}
