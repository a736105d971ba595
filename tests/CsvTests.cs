/*
 * Exports measurement files through the shared Export helper into the temp Folder, reads the
 * written file back and checks separators, number format and where rows stand; the last test
 * covers importer choice and CSV point import. Each test builds its own project under _Root.
 * Separators and column order are set on CConfiguration.Instance.UserSettings before each export
 * or import, because the output shown here follows whatever settings are current at the time of
 * the call, as the second export in the first test shows. The class is in the "CyleNor singletons"
 * collection with the other environment-based tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Csv;
using CyleNor.ImportExport.Interface;
using CyleNor.ImportExport.Txt;
using log4net;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// CSV and TXT export of measurement files (CyleNor.ImportExport.Csv, CyleNor.ImportExport.Txt), CSV point import
    /// (CyleNor.ImportExport.Csv) and the importer choice (CyleNor.ImportExport.Interface).
    /// </summary>
    [Collection("CyleNor singletons")]
    public class CsvTests : CTestEnvironment
    {
        /// <summary>
        /// Root of the project tree; each test adds its own project "Site A" under it.
        /// </summary>
        private readonly CItemRoot _Root;

        // the texts are read from ./popups
        public CsvTests() : base(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.Localization
            | ETestSetup.InBin | ETestSetup.TempFolder)
        {
            // Projects are kept in a subfolder of Folder, while the exports below are written to
            // Folder itself.
            _Root = new CItemRoot("root", null, Path.Combine(Folder, "projects"));
        }

        public override void Dispose()
        {
            // The project tree is released before the base environment is torn down.
            _Root.Dispose();
            base.Dispose();
        }

        [Fact]
        public void ARoomScanFileIsExportedWithTheUsersSeparatorsAndEastNorthHeightOfEachPoint()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            settings.DecimalSeparator = EDecimalSeparator.Comma;
            CMeasurementFile file;
            CPoint a, b, c;
            // The checks below show what NewHall builds: c at east -2.5, north 3.25, height 1; a
            // line from a to b ending at (4, 6, 0.5) with a horizontal distance of 5; and the
            // sensor at height 1.5.
            CItemMeasurementFile item = NewHall(_Root, "ROOMSCAN", true, out file, out a, out b, out c);

            // The output file takes the display name "Hall", not the file name.
            Export(new CCsvTransformer(), item, file, Folder);

            // written under the display name; values with 12 decimals in the user's decimal separator
            string[] lines = File.ReadAllLines(Path.Combine(Folder, "Hall.csv"));
            // the free point: its id, then east, north and height
            Assert.Contains(lines, l => l.Contains(";" + c.GetShortId() + ";-2,500000000000;3,250000000000;1,000000000000;"));
            // the line: start and end point ids, the end point's coordinates, later its horizontal distance of 5 m
            string line = lines.Single(l => l.Contains(";" + a.GetShortId() + ";" + b.GetShortId() + ";"));
            // East 4, north 6 and height 0.5 of the end point, each with 12 decimals and the comma
            // as decimal separator.
            Assert.Contains(";4,000000000000;6,000000000000;0,500000000000;", line);
            Assert.Contains(";5,000000000000;", line);
            // the sensor position heads the measurements
            Assert.Contains(lines, l => l.EndsWith(";0,000000000000;0,000000000000;1,500000000000;"));

            // with the comma as list separator the decimal point is kept apart from it
            settings.ImpExpSeparator = EImpExpSeparator.Comma;
            settings.DecimalSeparator = EDecimalSeparator.Point;
            // The second export replaces Hall.csv and uses the settings changed just above.
            Export(new CCsvTransformer(), item, file, Folder);
            Assert.Contains(File.ReadAllLines(Path.Combine(Folder, "Hall.csv")),
                l => l.Contains("," + c.GetShortId() + ",-2.500000000000,3.250000000000,1.000000000000,"));
        }

        [Fact]
        public void ALineMeasuredAfterAFailedDistIsExportedUnderTheStandardMeasurementTitle()
        {
            _Root.AddNewProject("Site A", false);
            CItemProjectFolder project = _Root.GetProject("Site A");
            CMeasurementFile file = project.CreateMeasurementFile("MF1", "Hall", "DISTO", null);
            CPoint a = new CPoint(new CModelPoint(1.0, 2.0, 0.5));
            CPoint b = new CPoint(new CModelPoint(4.0, 6.0, 0.5));
            // The array order is the order of the file: the error with codes 171 and 255 first,
            // then the two points and the line between them.
            foreach (CMeasurement measurement in new CMeasurement[] { new CMeasurementError(171, 255), a, b, new CLine(a, b) })
            {
                file.AddMeasurement(measurement, false, true);
            }
            project.SaveMeasurementFile(file, null);

            // Single() requires the saved file to be the project's only measurement file.
            Export(new CCsvTransformer(), project.GetMeasurementFiles().Single(), file, Folder);

            // the error first, then the title of the standard measurements and the line under it
            List<string> lines = File.ReadAllLines(Path.Combine(Folder, "Hall.csv")).ToList();
            int error = lines.FindIndex(l => l.Contains("Error 171"));
            int line = lines.FindIndex(l => l.Contains(";" + a.GetShortId() + ";" + b.GetShortId() + ";"));
            // The title is taken from the localization by key, so the check holds in any language.
            string title = CLocalization.Instance.GetLocalizedText("export.text.standard_measurement");
            // The search starts right after the error row, and InRange rejects -1, so the title
            // must exist strictly between the error and the line; e.g. error at 3 and line at 6
            // allow only 4 or 5.
            Assert.InRange(lines.FindIndex(error + 1, l => l.Contains(title)), error + 1, line - 1);
        }

        [Fact]
        public void TheTxtExportOfADistoFileIsTabSeparatedWithThreeDecimals()
        {
            CConfiguration.Instance.UserSettings.DecimalSeparator = EDecimalSeparator.Point;
            CMeasurementFile file;
            CPoint a, b, c;
            CItemMeasurementFile item = NewHall(_Root, "DISTO", true, out file, out a, out b, out c);

            Export(new CTxtTransformer(), item, file, Folder);

            string[] lines = File.ReadAllLines(Path.Combine(Folder, "Hall.txt"));
            // A TXT row starts with a tab, followed by the start and end point ids.
            string line = lines.Single(l => l.StartsWith("\t" + a.GetShortId() + "\t" + b.GetShortId() + "\t"));
            // Tab-separated values with three decimals and the point set as decimal separator
            // above.
            Assert.Contains("\t5.000\t5.000\t0.000\t", line);
        }

        [Fact]
        public void TheTxtExportOfAProjectSkipsAFileOfAnApplicationItHasNoTransformerFor()
        {
            CMeasurementFile file;
            CPoint a, b, c;
            NewHall(_Root, "DISTO", true, out file, out a, out b, out c);
            CItemProjectFolder project = _Root.GetProject("Site A");
            // An application id for which no TXT transformer exists.
            CMeasurementFile gsi = project.CreateMeasurementFile("MF0", "Gsi", "GSI", null);
            gsi.AddMeasurement(new CPoint(new CModelPoint(1.0, 1.0, 1.0)), false, true);
            project.SaveMeasurementFile(gsi, null);

            new CTxtTransformer().Transform(project, Folder, () => false);

            Assert.True(File.Exists(Path.Combine(Folder, "Hall.txt")));
            // The project export still writes Hall.txt and leaves out only the GSI file, without
            // failing.
            Assert.False(File.Exists(Path.Combine(Folder, "Gsi.txt")));
        }

        [Theory]
        [InlineData("PROJECTOR")]
        [InlineData("ROOMSCAN")]
        public void TheGridOfAnAlignmentIsExportedAsDxDyShiftXShiftYUnderTheirHeaders(string p_ApplicationId)
        {
            CConfiguration.Instance.UserSettings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            CConfiguration.Instance.UserSettings.DecimalSeparator = EDecimalSeparator.Point;
            _Root.AddNewProject("Site A", false);
            CItemProjectFolder project = _Root.GetProject("Site A");
            CMeasurementFile file = project.CreateMeasurementFile("MF1", "Floor", p_ApplicationId, null);
            // The sensor stands above the middle of the 4 m x 3 m floor, 1.5 m up.
            file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(2, 1.5, 1.5), 0.0);
            // a floor of 4 m x 3 m, a grid on it with dx 0.5, dy 2, shifted by 0.25 in x; one grid point set out
            CPoint[] corners = { new CPoint(new CModelPoint(0, 0, 0)), new CPoint(new CModelPoint(4, 0, 0)),
                new CPoint(new CModelPoint(4, 3, 0)), new CPoint(new CModelPoint(0, 3, 0)) };
            // The modulo closes the border: for i = 3 the line runs from corners[3] back to
            // corners[0].
            List<CLine> border = Enumerable.Range(0, 4).Select(i => new CLine(corners[i], corners[(i + 1) % 4])).ToList();
            CProjectionSurface floor = new CProjectionSurface(border, file.CurrentSensorLocation.Location, ESurfaceOrientation.Horizontal);
            CGrid grid = new CGrid { Dx = 0.5, Dy = 2.0, Shiftx = 0.25, Shifty = 0.0 };
            CAlignment alignment = new CAlignment(floor, grid, corners[0].ModelPoint, 0.0);
            CPoint measured = new CPoint(new CModelPoint(2, 0.5, 0.01));
            // The set-out item refers to the measured point by its Id at plan position (2, 0.5).
            CProjectionSetOut setOut = new CProjectionSetOut(alignment, new List<CProjectionSetOutItem> { new CProjectionSetOutItem(new CPoint2D(2, 0.5), measured.Id) });
            // Added in this order: corners, border lines, floor, alignment, the measured point and
            // the set-out that refers to it.
            foreach (CMeasurement measurement in corners.Concat<CMeasurement>(border).Concat(new CMeasurement[] { floor, alignment, measured, setOut }))
            {
                file.AddMeasurement(measurement, false, true);
            }
            project.SaveMeasurementFile(file, null);

            Export(new CCsvTransformer(), project.GetMeasurementFiles().Single(), file, Folder);

            List<string> lines = File.ReadAllLines(Path.Combine(Folder, "Floor.csv")).ToList();
            int header = lines.FindIndex(l => l.Contains(";dx;dy;Shift x;Shift y"));
            // The row after the header holds dx 0.5, dy 2, shift x 0.25 and shift y 0, each with
            // 12 decimals.
            Assert.StartsWith(";0.500000000000;2.000000000000;0.250000000000;0.000000000000;", lines[header + 1]);
        }

        [Fact]
        public void TheImporterIsChosenByTheExtensionAndCsvPointsTakeTheUsersSeparatorAndColumnOrderAndABadNumberFailsTheImport()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            settings.DecimalSeparator = EDecimalSeparator.Point;
            string points = Path.Combine(Folder, "points.csv");
            // Two rows of three semicolon-separated values with point decimals, matching the
            // settings above.
            File.WriteAllText(points, "1.5;2.25;0.3\r\n-4;7.5;1\r\n");
            // the importer is chosen by the file extension
            ILog logger = LogManager.GetLogger(typeof(CsvTests));
            // An upper-case .CSV extension also selects the CSV importer.
            CCsvImporter importer = Assert.IsType<CCsvImporter>(CImporterFactory.GetImporter(Path.Combine(Folder, "Points.CSV"), logger));
            // An extension with no importer throws ArgumentException.
            Assert.Throws<ArgumentException>(() => CImporterFactory.GetImporter("notes.txt", logger));
            Assert.Equal(EImportFileType.Csv, importer.FileType);

            // north, east, height: X is the first column, Y the second
            settings.ImpExpFormat = EImpExpFormat.NorthEastHeight;
            CImportedPointCloud cloud = importer.Import(points);
            Assert.Equal(points, cloud.FileName);
            IList<CPoint2D> read = cloud.GetCloudPoints();
            Assert.Equal(2, read.Count);
            // Values are compared to 9 decimal places.
            Assert.Equal(1.5, read[0].X, 9);
            Assert.Equal(2.25, read[0].Y, 9);
            Assert.Equal(-4.0, read[1].X, 9);
            Assert.Equal(7.5, read[1].Y, 9);

            // east, north, height: X is the second column, Y the first
            settings.ImpExpFormat = EImpExpFormat.EastNorthHeight;
            read = importer.Import(points).GetCloudPoints();
            Assert.Equal(2.25, read[0].X, 9);
            Assert.Equal(1.5, read[0].Y, 9);

            Bitmap sketch;
            string[] substs;
            // Preview draws a sketch of the given size and returns texts; substs[0] is the file
            // name and substs[3] the point count.
            importer.Preview(points, new Size(120, 90), out sketch, out substs);
            Assert.NotNull(sketch);
            Assert.Equal("points.csv", substs[0]);
            Assert.Equal("2", substs[3]);
            sketch.Dispose();

            // a line that is no number: the import fails, the preview has no sketch
            string bad = Path.Combine(Folder, "bad.csv");
            File.WriteAllText(bad, "1.5;2.25;0.3\r\nabc;7.5;1\r\n");
            // One unreadable value in the second row fails the whole import, even though the first
            // row is valid.
            Assert.Throws<FormatException>(() => importer.Import(bad));
            importer.Preview(bad, new Size(120, 90), out sketch, out substs);
            // For the same file, Preview does not throw: it returns no sketch but still fills in
            // the file name.
            Assert.Null(sketch);
            Assert.Equal("bad.csv", substs[0]);
        }
    }
}
