/*
 * Per-line sequence sign; eNone marks a CSequenceBuilder's starting line.
 */
namespace CyleNor.GeoModel.Common
{
    public enum ESequenceOperation
    {
        eNone,
        eAdd,
        eSubtract
    }
}
