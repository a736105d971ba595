/*
 * Names the file formats an import can take, plus an Invalid value.
 */
namespace CyleNor.Core.GeoMath
{
    public enum EImportFileType
    {
        Dxf,
        Csv,
        Invalid
    }
}
