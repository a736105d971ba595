/*
 * Outcomes of checking a border line: invalid, or valid as first, connected, disconnected or
 * closing.
 */
namespace CyleNor.GeoModel.Common
{
    public enum EBorderLineValidationResult
    {
        Invalid,
        ValidFirstLine,
        ValidConnected,
        ValidDisconnected,
        ValidClosingLine
    }
}
