/*
 * Reads a point list from a CSV file into 2D points. It then either wraps them as an imported
 * point cloud or draws them into a preview bitmap with size and count texts. Import and Preview
 * both go through ImportPoints, which reads the delimiter and column order from the user settings
 * on every call, so a settings change affects the next read. Preview uses the inherited
 * GetDimension, GetZoomFactor and PlotPoints for scaling and drawing.
 */
namespace CyleNor.ImportExport.Csv {
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Globalization;
  using System.IO;
  using CyleNor.Core.Configuration;
  using CyleNor.Core.GeoMath;
  using CyleNor.Core.Localization;
  using CyleNor.Core.Messaging;
  using CyleNor.GeoModel.Common;
  using CyleNor.GeoModel.Persistence;
  using CyleNor.ImportExport.Common;
  using LumenWorks.Framework.IO.Csv;
  using log4net;

  /// <summary>
  /// Imports CSV-formatted data.
  /// </summary>
  public class CCsvImporter : CImporter {

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="p_Logger">The given logger</param>
    public CCsvImporter(ILog p_Logger) : base(p_Logger) {
    }

    /// <summary>
    /// The type of the imported files
    /// </summary>
    public override EImportFileType FileType {
      get { return EImportFileType.Csv; }
    }

    /// <returns>A file import</returns>
    public override CImportedPointCloud Import(string p_FullFileName) {
      // Stays null for a file with no records, so callers get null rather than an empty cloud.
      CImportedPointCloud result = null;
      List<CPoint2D> points = ImportPoints(p_FullFileName);
      if (points.Count > 0) {
        result = new CImportedPointCloud {FileName = p_FullFileName};
        result.SetPointCloud(points);
      }
      return result;
    }

    /// <summary>
    /// Generates the preview for the csv file
    /// </summary>
    /// <param name="p_FullFileName">The file-name</param>
    /// <param name="p_ImageSize">The image size</param>
    /// <param name="p_Sketch">The sketch</param>
    /// <param name="p_Substs">The substitutions</param>
    public override void Preview(string p_FullFileName, Size p_ImageSize, out Bitmap p_Sketch, out string[] p_Substs) {
      // Slot 0 is set before the try so the file name is present even if reading fails; slots 1 to
      // 3 get width, height and point count, and slot 4 is not set here.
      p_Substs = new string[5];
      p_Substs[0] = Path.GetFileName(p_FullFileName);
      try {
        List<CPoint2D> points = ImportPoints(p_FullFileName);
        CDimension2D dimension = GetDimension(points);

        // The Graphics is disposed after plotting, but the bitmap itself is handed to the caller
        // through p_Sketch.
        p_Sketch = new Bitmap(p_ImageSize.Width, p_ImageSize.Height, PixelFormat.Format24bppRgb);
        using (Graphics gr = Graphics.FromImage(p_Sketch)) {
          Plot(gr, points, dimension, p_ImageSize);
        }
        CUnits units = CLocalization.Instance.Units;
        p_Substs[1] = units.GetFormattedValue(dimension.Width, EResultValueType.eDistance);
        p_Substs[2] = units.GetFormattedValue(dimension.Height, EResultValueType.eDistance);
        p_Substs[3] = points.Count.ToString(CultureInfo.InvariantCulture);
      } catch {
        // Any failure while reading, measuring or drawing gives a null sketch; substitutions
        // already set stay in the array.
        p_Sketch = null;
      }
    }

    /// <param name="p_FileName">The file name</param>
    /// <returns>The point cloud</returns>
    private List<CPoint2D> ImportPoints(string p_FileName) {
      // Any separator setting other than Comma reads with a semicolon.
      char delimiter = CConfiguration.Instance.UserSettings.ImpExpSeparator == EImpExpSeparator.Comma ? ',' : ';';
      EImpExpFormat format = CConfiguration.Instance.UserSettings.ImpExpFormat;
      var points = new List<CPoint2D>();
      // The false argument tells the reader there is no header row, so the first line is read as a
      // point; only fields 0 and 1 of each record are used.
      using (var csvReader = new CsvReader(new StreamReader(p_FileName), false, delimiter)) {
        while (csvReader.ReadNextRecord()) {
          double x, y;
          // NorthEastHeight maps the first column to x and the second to y; every other format
          // swaps them, so a record "5;7" gives (5,7) in the first case and (7,5) otherwise.
          if (format == EImpExpFormat.NorthEastHeight) {
            x = GetValue(csvReader[0]);
            y = GetValue(csvReader[1]);
          } else {
            x = GetValue(csvReader[1]);
            y = GetValue(csvReader[0]);
          }
          points.Add(new CPoint2D(x, y));
        }
      }
      return points;
    }

    /// <param name="p_Field">The field</param>
    /// <returns>A corrected local value</returns>
    private double GetValue(string p_Field) {
      // Parses the text as a distance in the user's localized units and converts it to the
      // internal value.
      return CLocalization.Instance.Units.GetDelocalizedValue(p_Field, EResultValueType.eDistance);
    }

    /// <summary>
    /// Plots the points
    /// </summary>
    /// <param name="p_Graphics">The graphics</param>
    /// <param name="p_Points">The point cloud</param>
    /// <param name="p_Dimension">The dimension</param>
    /// <param name="p_Size">The size</param>
    private void Plot(Graphics p_Graphics, List<CPoint2D> p_Points, CDimension2D p_Dimension, Size p_Size) {
      p_Graphics.Clear(Color.White);
      double zoomFactor = GetZoomFactor(p_Dimension, p_Size);
      // A non-positive zoom factor skips plotting and leaves only the white background.
      if (zoomFactor > 0) {
        PlotPoints(p_Graphics, p_Points, zoomFactor, p_Dimension, p_Size);
      }
    }
  }
}
