/*
 * Data transformer that reports "jpg" as its format and returns a new snapshot application
 * transformer for any application id.
 */
using CyleNor.GeoModel.Common;
using CyleNor.ImportExport.Common;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.ImportExport.Snapshots
{
  public class CSnapshotTransformer : CDataTransformer
  {
    public override string Format
    {
      get
      {
        return "jpg";
      }
    }

    protected override CApplicationTransformer CreateApplicationTransformer (string p_ApplicationId)
    {
      return new CSnapshotApplicationTransformer();
    }
  }
}
