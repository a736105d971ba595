/*
 * Names three states, up to date, missing and modified, for persisted data.
 */
namespace CyleNor.GeoModel.Persistence
{
    public enum EPersistingState
    {
        UpToDate,
        Missing,
        Modified
    }
}
