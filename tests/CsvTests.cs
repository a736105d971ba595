using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using CyleNor.ImportExport.Csv;
using CyleNor.ImportExport.Interface;
using CyleNor.ImportExport.Txt;
using log4net;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// CSV and TXT export of measurement files (040, 019), CSV point import (040) and the importer choice (041).
    /// </summary>
    [Collection("CyleNor singletons")]
    public class CsvTests : IDisposable
    {
        private readonly string _Folder;
        private readonly string _CurrentDirectory;
        private readonly CItemRoot _Root;
        private readonly EImpExpSeparator _Separator;
        private readonly EImpExpFormat _Format;
        private readonly EDecimalSeparator _DecimalSeparator;

        public CsvTests()
        {
            _Folder = Path.Combine(Path.GetTempPath(), "cylenor_csv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            // the texts are read from ./popups, which the build puts next to the test assembly
            _CurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            CExceptionManager.Create();
            CConfiguration.Create();
            CIconImageFactory.Create();
            CLocalization.Create();
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            _Separator = settings.ImpExpSeparator;
            _Format = settings.ImpExpFormat;
            _DecimalSeparator = settings.DecimalSeparator;
            _Root = new CItemRoot("root", null, Path.Combine(_Folder, "projects"));
        }

        public void Dispose()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.ImpExpSeparator = _Separator;
            settings.ImpExpFormat = _Format;
            settings.DecimalSeparator = _DecimalSeparator;
            _Root.Dispose();
            CLocalization.Delete();
            CIconImageFactory.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
            Directory.SetCurrentDirectory(_CurrentDirectory);
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// A file "Hall" of the given application: a free point c (-2.5, 3.25, 1) and a line from a (1, 2, 0.5) to b (4, 6, 0.5).
        /// </summary>
        private CItemMeasurementFile NewHall(string p_ApplicationId, out CMeasurementFile p_File, out CPoint p_A, out CPoint p_B, out CPoint p_C)
        {
            _Root.AddNewProject("Site A", false);
            CItemProjectFolder project = _Root.GetProject("Site A");
            CMeasurementFile file = project.CreateMeasurementFile("MF1", "Hall", p_ApplicationId, null);
            file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            p_A = new CPoint(new CModelPoint(1.0, 2.0, 0.5));
            p_B = new CPoint(new CModelPoint(4.0, 6.0, 0.5));
            p_C = new CPoint(new CModelPoint(-2.5, 3.25, 1.0));
            file.AddMeasurement(p_C, false, true);
            file.AddMeasurement(p_A, false, true);
            file.AddMeasurement(p_B, false, true);
            file.AddMeasurement(new CLine(p_A, p_B), false, true);
            project.SaveMeasurementFile(file, null);
            p_File = file;
            return project.GetMeasurementFiles().Single();
        }

        private void Export(CDataTransformer p_Transformer, CItemMeasurementFile p_Item, CMeasurementFile p_File)
        {
            p_Transformer.Transform((CItemProjectFolder)p_Item.Parent, p_Item, p_File, _Folder,
                new CObservedProgress(EProgressType.Busy), 100, () => false);
        }

        [Fact]
        public void ARoomScanFileIsExportedWithTheUsersSeparatorsAndEastNorthHeightOfEachPoint()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            settings.DecimalSeparator = EDecimalSeparator.Comma;
            CMeasurementFile file;
            CPoint a, b, c;
            CItemMeasurementFile item = NewHall("ROOMSCAN", out file, out a, out b, out c);

            Export(new CCsvTransformer(), item, file);

            // written under the display name; values with 12 decimals in the user's decimal separator
            string[] lines = File.ReadAllLines(Path.Combine(_Folder, "Hall.csv"));
            // the free point: its id, then east, north and height
            Assert.Contains(lines, l => l.Contains(";" + c.GetShortId() + ";-2,500000000000;3,250000000000;1,000000000000;"));
            // the line: start and end point ids, the end point's coordinates, later its horizontal distance of 5 m
            string line = lines.Single(l => l.Contains(";" + a.GetShortId() + ";" + b.GetShortId() + ";"));
            Assert.Contains(";4,000000000000;6,000000000000;0,500000000000;", line);
            Assert.Contains(";5,000000000000;", line);
            // the sensor position heads the measurements
            Assert.Contains(lines, l => l.EndsWith(";0,000000000000;0,000000000000;1,500000000000;"));

            // with the comma as list separator the decimal point is kept apart from it
            settings.ImpExpSeparator = EImpExpSeparator.Comma;
            settings.DecimalSeparator = EDecimalSeparator.Point;
            Export(new CCsvTransformer(), item, file);
            Assert.Contains(File.ReadAllLines(Path.Combine(_Folder, "Hall.csv")),
                l => l.Contains("," + c.GetShortId() + ",-2.500000000000,3.250000000000,1.000000000000,"));
        }

        [Fact]
        public void TheTxtExportOfADistoFileIsTabSeparatedWithThreeDecimals()
        {
            CConfiguration.Instance.UserSettings.DecimalSeparator = EDecimalSeparator.Point;
            CMeasurementFile file;
            CPoint a, b, c;
            CItemMeasurementFile item = NewHall("DISTO", out file, out a, out b, out c);

            Export(new CTxtTransformer(), item, file);

            string[] lines = File.ReadAllLines(Path.Combine(_Folder, "Hall.txt"));
            string line = lines.Single(l => l.StartsWith("\t" + a.GetShortId() + "\t" + b.GetShortId() + "\t"));
            Assert.Contains("\t5.000\t5.000\t0.000\t", line);
            Assert.False(File.Exists(Path.Combine(_Folder, "Hall.csv")));
        }

        [Fact]
        public void ImportedCsvPointsTakeTheUsersSeparatorAndColumnOrderAndABadNumberFailsTheImport()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.ImpExpSeparator = EImpExpSeparator.Semicolon;
            settings.DecimalSeparator = EDecimalSeparator.Point;
            string points = Path.Combine(_Folder, "points.csv");
            File.WriteAllText(points, "1.5;2.25;0.3\r\n-4;7.5;1\r\n");
            CCsvImporter importer = new CCsvImporter(LogManager.GetLogger(typeof(CsvTests)));
            Assert.Equal(EImportFileType.Csv, importer.FileType);

            // north, east, height: X is the first column, Y the second
            settings.ImpExpFormat = EImpExpFormat.NorthEastHeight;
            CImportedPointCloud cloud = importer.Import(points);
            Assert.Equal(points, cloud.FileName);
            IList<CPoint2D> read = cloud.GetCloudPoints();
            Assert.Equal(2, read.Count);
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
            importer.Preview(points, new Size(120, 90), out sketch, out substs);
            Assert.NotNull(sketch);
            Assert.Equal("points.csv", substs[0]);
            Assert.Equal("2", substs[3]);
            sketch.Dispose();

            // a line that is no number: the import fails, the preview has no sketch
            string bad = Path.Combine(_Folder, "bad.csv");
            File.WriteAllText(bad, "1.5;2.25;0.3\r\nabc;7.5;1\r\n");
            Assert.Throws<FormatException>(() => importer.Import(bad));
            importer.Preview(bad, new Size(120, 90), out sketch, out substs);
            Assert.Null(sketch);
            Assert.Equal("bad.csv", substs[0]);
        }

        [Fact]
        public void TheImporterIsChosenByTheFileExtension()
        {
            ILog logger = LogManager.GetLogger(typeof(CsvTests));
            CImporter importer = CImporterFactory.GetImporter(Path.Combine(_Folder, "Points.CSV"), logger);
            Assert.IsType<CCsvImporter>(importer);
            Assert.Throws<ArgumentException>(() => CImporterFactory.GetImporter("notes.txt", logger));
        }
    }
}
