using System;
using System.Collections.Generic;
using System.IO;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Dxf;
using log4net;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// DXF export of a measurement file (012) and the point cloud import of a DXF drawing.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class DxfTests : CTestEnvironment
    {
        private readonly CItemRoot _Root;

        // the texts and the paper templates are read from ./popups
        public DxfTests() : base(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.Localization
            | ETestSetup.InBin | ETestSetup.TempFolder)
        {
            _Root = new CItemRoot("root", null, Path.Combine(Folder, "projects"));
        }

        public override void Dispose()
        {
            _Root.Dispose();
            base.Dispose();
        }

        /// <summary>The DISTO file "Hall" (see NewHall), with or without the sensor location.</summary>
        private CItemMeasurementFile NewHall(bool p_WithSensorLocation, out CMeasurementFile p_File)
        {
            CPoint a, b, c;
            return TestSupport.NewHall(_Root, "DISTO", p_WithSensorLocation, out p_File, out a, out b, out c);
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

            Export(new CDxfTransformer(), item, file, Folder);

            // paper drawing, 3D model and 2D model (floor plan) are written under the display name
            foreach (string name in new[] { "Hall.dxf", "Hall_3D.dxf", "Hall_2D.dxf" })
            {
                Assert.True(File.Exists(Path.Combine(Folder, name)), name);
            }

            CDxfImporter importer = new CDxfImporter(LogManager.GetLogger(typeof(DxfTests)));
            Assert.Equal(EImportFileType.Dxf, importer.FileType);
            AssertHallPoints(importer.Import(Path.Combine(Folder, "Hall_3D.dxf")));
            AssertHallPoints(importer.Import(Path.Combine(Folder, "Hall_2D.dxf")));

            // the 3D model keeps the heights (in the user's unit, here m), the 2D model lies flat
            string model3d = File.ReadAllText(Path.Combine(Folder, "Hall_3D.dxf"));
            Assert.Contains("\r\n 30\r\n0.5\r\n", model3d);
            Assert.Contains("\r\n 30\r\n1\r\n", model3d);
            string model2d = File.ReadAllText(Path.Combine(Folder, "Hall_2D.dxf"));
            Assert.DoesNotContain("\r\n 30\r\n0.5\r\n", model2d);
        }

        [Fact]
        public void InFeetTheModelIsWrittenInFeetOnUsTabloidAndImportsBackInMetres()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.UnitDistance = EUnitDistance.Foot;
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(new CDxfTransformer(), item, file, Folder);

            // 4 m east = 13.1234 ft
            string model3d = File.ReadAllText(Path.Combine(Folder, "Hall_3D.dxf"));
            Assert.Contains("\r\n 10\r\n13.1233", model3d);
            AssertHallPoints(new CDxfImporter(LogManager.GetLogger(typeof(DxfTests))).Import(Path.Combine(Folder, "Hall_3D.dxf")));

            // the paper drawing is the US tabloid sheet in inches: 432 x 279 mm = 17.008 x 10.984 inch limits
            string paper = File.ReadAllText(Path.Combine(Folder, "Hall.dxf"));
            Assert.Contains("$LIMMAX\r\n 10\r\n17.0078", paper);
            Assert.Contains("\r\n 20\r\n10.9842", paper);
        }

        [Fact]
        public void ThePaperDrawingFillsTheTitleBlockAndTheScale()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(new CDxfTransformer(), item, file, Folder);

            string paper = File.ReadAllText(Path.Combine(Folder, "Hall.dxf"));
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

            Export(new CDxfTransformer(), item, file, Folder);

            Assert.Empty(Directory.GetFiles(Folder, "*.dxf"));
        }

        [Fact]
        public void ThePdfIsMadeFromTheExportedPaperDrawingAndIsSkippedQuietlyWithoutIt()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);
            string pdf = Path.Combine(Folder, "Hall.pdf");

            // no Hall.dxf yet: the PDF export writes nothing and reports no error
            Export(new CDxf2PdfTransformer(), item, file, Folder);
            Assert.False(File.Exists(pdf));

            Export(new CDxfTransformer(), item, file, Folder);
            Export(new CDxf2PdfTransformer(), item, file, Folder);
            Assert.StartsWith("%PDF-", File.ReadAllText(pdf));
        }
    }
}
