namespace CyleNor.ImportExport.Csv {
  using System;
  using System.Text;
  using CyleNor.Core.Configuration;
  using CyleNor.GeoModel.Persistence;
  using CyleNor.ImportExport.Common;

  /// <summary>
  /// Transforms a measurement file to csv and vice versa
  /// </summary>
  public class CCsvTransformer : CDataTransformer{

    /// <summary>
    /// The format
    /// </summary>
    public override String Format {
      get { return "csv"; }
    }

    /// <summary>
    /// Creates an ApplicationTransformer based on the id passed
    /// </summary>
    /// <param name="p_ApplicationId">The application id</param>
    /// <returns>An ApplicationTransformer or NULL</returns>
    protected override CApplicationTransformer CreateApplicationTransformer(String p_ApplicationId) {
      CApplicationTransformer result;
      EImpExpSeparator separator = CConfiguration.Instance.UserSettings.ImpExpSeparator;
      char delimiter = separator == EImpExpSeparator.Semicolon ? ';' : ',';
      String fileEnding = ".csv";
      Encoding encoding = Encoding.UTF8;

      if (p_ApplicationId == "DISTO" || p_ApplicationId == "GSI") {
        result = new CCsvDistoTransformer(delimiter, fileEnding, encoding);
      } else if (p_ApplicationId == "ROOMSCAN") {
        result = new CCsvRoomScanTransformer(delimiter, fileEnding, encoding);
      } else if (p_ApplicationId == "PROJECTOR") {
        result = new CCsvProjectorTransfomer(delimiter, fileEnding, encoding);
      } else {
        result = new CCsvDistoTransformer(delimiter, fileEnding, encoding);
      }
      return result;
    }
  }
}
