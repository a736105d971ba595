/*
 * Enumerates the supported paper sheets and their orientations.
 */
namespace CyleNor.ImportExport.Common
{
    public enum EPaperFormat
    {
        A3,
        UsTabloid
    }

    public enum EPaperOrientation
    {
        Horizontal,
        Vertical
    }
}
