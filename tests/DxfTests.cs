using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Dxf;
using log4net;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// DXF export of a measurement file (012) and the point cloud import of a DXF drawing.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class DxfTests : IDisposable
    {
        private readonly string _Folder;
        private readonly string _CurrentDirectory;
        private readonly CItemRoot _Root;

        public DxfTests()
        {
            _Folder = Path.Combine(Path.GetTempPath(), "cylenor_dxf_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Folder);
            // the texts and the paper templates are read from ./popups, which the build puts next to the test assembly
            _CurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            CExceptionManager.Create();
            CConfiguration.Create();
            CIconImageFactory.Create();
            CLocalization.Create();
            _Root = new CItemRoot("root", null, Path.Combine(_Folder, "projects"));
        }

        public void Dispose()
        {
            _Root.Dispose();
            CLocalization.Delete();
            CIconImageFactory.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
            Directory.SetCurrentDirectory(_CurrentDirectory);
            Directory.Delete(_Folder, true);
        }

        /// <summary>
        /// A DISTO file "Hall" with three points (east, north, height) and a line from the first to the second.
        /// </summary>
        private CItemMeasurementFile NewHall(bool p_WithSensorLocation, out CMeasurementFile p_File)
        {
            _Root.AddNewProject("Site A", false);
            CItemProjectFolder project = _Root.GetProject("Site A");
            CMeasurementFile file = project.CreateMeasurementFile("MF1", "Hall", "DISTO", null);
            if (p_WithSensorLocation)
            {
                file.CurrentSensorLocation = new CSensorLocation(new CModelPoint(0.0, 0.0, 1.5), 0.0);
            }
            CPoint a = new CPoint(new CModelPoint(1.0, 2.0, 0.5));
            CPoint b = new CPoint(new CModelPoint(4.0, 6.0, 0.5));
            CPoint c = new CPoint(new CModelPoint(-2.5, 3.25, 1.0));
            file.AddMeasurement(a, false, true);
            file.AddMeasurement(b, false, true);
            file.AddMeasurement(c, false, true);
            file.AddMeasurement(new CLine(a, b), false, true);
            project.SaveMeasurementFile(file, null);
            p_File = file;
            return project.GetMeasurementFiles().Single();
        }

        private void Export(CItemMeasurementFile p_Item, CMeasurementFile p_File)
        {
            new CDxfTransformer().Transform((CItemProjectFolder)p_Item.Parent, p_Item, p_File, _Folder,
                new CObservedProgress(EProgressType.Busy), 100, () => false);
        }

        private static void AssertHallPoints(CImportedPointCloud p_Cloud)
        {
            Assert.NotNull(p_Cloud);
            IList<CPoint2D> points = p_Cloud.GetCloudPoints();
            Assert.Equal(3, points.Count);
            foreach (CPoint2D expected in new[] { new CPoint2D(1.0, 2.0), new CPoint2D(4.0, 6.0), new CPoint2D(-2.5, 3.25) })
            {
                Assert.Contains(points, p => Math.Abs(p.X - expected.X) < 1e-4 && Math.Abs(p.Y - expected.Y) < 1e-4);
            }

            // the line comes back between the first and the second point
            CPoint2D[] all = { new CPoint2D(-100, -100), new CPoint2D(100, -100), new CPoint2D(100, 100), new CPoint2D(-100, 100) };
            List<CImportedLine> lines = p_Cloud.GetLines2D(all, new CPoint2D(0, 0), 0);
            CImportedLine line = Assert.Single(lines);
            Assert.True(line.IsSame(new CImportedLine(new CPoint2D(1.0, 2.0), new CPoint2D(4.0, 6.0)), true));
        }

        [Fact]
        public void TheExportedModelsImportAsAPointCloudWithTheMeasuredCoordinates()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(item, file);

            // paper drawing, 3D model and 2D model (floor plan) are written under the display name
            foreach (string name in new[] { "Hall.dxf", "Hall_3D.dxf", "Hall_2D.dxf" })
            {
                Assert.True(File.Exists(Path.Combine(_Folder, name)), name);
            }

            CDxfImporter importer = new CDxfImporter(LogManager.GetLogger(typeof(DxfTests)));
            Assert.Equal(EImportFileType.Dxf, importer.FileType);
            AssertHallPoints(importer.Import(Path.Combine(_Folder, "Hall_3D.dxf")));
            AssertHallPoints(importer.Import(Path.Combine(_Folder, "Hall_2D.dxf")));

            // the 3D model keeps the heights (in the user's unit, here m), the 2D model lies flat
            string model3d = File.ReadAllText(Path.Combine(_Folder, "Hall_3D.dxf"));
            Assert.Contains("\r\n 30\r\n0.5\r\n", model3d);
            Assert.Contains("\r\n 30\r\n1\r\n", model3d);
            string model2d = File.ReadAllText(Path.Combine(_Folder, "Hall_2D.dxf"));
            Assert.DoesNotContain("\r\n 30\r\n0.5\r\n", model2d);
        }

        [Fact]
        public void InFeetTheModelIsWrittenInFeetOnUsTabloidAndImportsBackInMetres()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            EUnitDistance unit = settings.UnitDistance;
            try
            {
                settings.UnitDistance = EUnitDistance.Foot;
                CMeasurementFile file;
                CItemMeasurementFile item = NewHall(true, out file);

                Export(item, file);

                // 4 m east = 13.1234 ft
                string model3d = File.ReadAllText(Path.Combine(_Folder, "Hall_3D.dxf"));
                Assert.Contains("\r\n 10\r\n13.1233", model3d);
                AssertHallPoints(new CDxfImporter(LogManager.GetLogger(typeof(DxfTests))).Import(Path.Combine(_Folder, "Hall_3D.dxf")));

                // the paper drawing is the US tabloid sheet in inches: 432 x 279 mm = 17.008 x 10.984 inch limits
                string paper = File.ReadAllText(Path.Combine(_Folder, "Hall.dxf"));
                Assert.Contains("$LIMMAX\r\n 10\r\n17.0078", paper);
                Assert.Contains("\r\n 20\r\n10.9842", paper);
            }
            finally
            {
                settings.UnitDistance = unit;
            }
        }

        [Fact]
        public void ThePaperDrawingFillsTheTitleBlockAndTheScale()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(item, file);

            string paper = File.ReadAllText(Path.Combine(_Folder, "Hall.dxf"));
            Assert.DoesNotContain("%%%", paper);
            Assert.DoesNotContain("%scale", paper);
            Assert.Contains("\r\n  1\r\nSite A\r\n", paper);
            Assert.Contains("\r\n  1\r\nProject\r\n", paper);
            Assert.Contains("\r\n  1\r\nHall\r\n", paper);
            // 6.5 m x 4 m in the left half of the A3 sheet (about 187 x 276 mm inside the margins): 1:50
            Assert.Contains("\r\n  1\r\n1:50\r\n", paper);
            Assert.Contains("$LIMMAX\r\n 10\r\n416\r\n 20\r\n293\r\n", paper);
        }

        [Fact]
        public void AFileWithoutSensorLocationIsNotExported()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(false, out file);

            Export(item, file);

            Assert.Empty(Directory.GetFiles(_Folder, "*.dxf"));
        }

        [Fact]
        public void ThePdfIsMadeFromTheExportedPaperDrawingAndIsSkippedQuietlyWithoutIt()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);
            string pdf = Path.Combine(_Folder, "Hall.pdf");

            // no Hall.dxf yet: the PDF export writes nothing and reports no error
            new CDxf2PdfTransformer().Transform((CItemProjectFolder)item.Parent, item, file, _Folder,
                new CObservedProgress(EProgressType.Busy), 100, () => false);
            Assert.False(File.Exists(pdf));

            Export(item, file);
            new CDxf2PdfTransformer().Transform((CItemProjectFolder)item.Parent, item, file, _Folder,
                new CObservedProgress(EProgressType.Busy), 100, () => false);
            Assert.StartsWith("%PDF-", File.ReadAllText(pdf));
        }
    }
}
