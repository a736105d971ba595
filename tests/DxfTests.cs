using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// DXF export of a measurement file (CyleNor.ImportExport.Dxf): what the transformer puts into the drawings; the
    /// point cloud import of a DXF drawing.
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

        /// <summary>The entities of an exported drawing, each as "TYPE layer x y z" (a line: then "x y z" of its end).</summary>
        private List<string> Entities(string p_Name)
        {
            string[] lines = File.ReadAllLines(Path.Combine(Folder, p_Name));
            List<string> entities = new List<string>();
            for (int i = Array.IndexOf(lines, "ENTITIES") + 1; lines[i + 1] != "ENDSEC"; i += 2)
            {
                string code = lines[i].Trim();
                if (code == "0")
                {
                    entities.Add(lines[i + 1]);
                }
                else if (new[] { "8", "10", "20", "30", "11", "21", "31" }.Contains(code))
                {
                    entities[entities.Count - 1] += " " + lines[i + 1];
                }
            }
            return entities;
        }

        [Fact]
        public void TheModelsHoldTheMeasuredPointsAndLinesOnTheirLayers()
        {
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(new CDxfTransformer(), item, file, Folder);

            // paper drawing, 3D model and 2D model (floor plan) are written under the display name
            Assert.True(File.Exists(Path.Combine(Folder, "Hall.dxf")));
            // the 3D model keeps the heights (in the user's unit, here m), the 2D model lies flat; the free point c
            // gets a cross mark, every point a point entity
            List<string> model3d = Entities("Hall_3D.dxf");
            Assert.Contains("LINE Alrinor_3DDisto_3D 1 2 0.5 4 6 0.5", model3d);
            Assert.Contains("INSERT Alrinor_3DDisto_point -2.5 3.25 1", model3d);
            Assert.Contains("POINT Alrinor_3DDisto_point_entity -2.5 3.25 1", model3d);
            Assert.Equal(3, model3d.Count(e => e.StartsWith("POINT ")));
            List<string> model2d = Entities("Hall_2D.dxf");
            Assert.Contains("LINE Alrinor_3DDisto_2D 1 2 0 4 6 0", model2d);
            Assert.Contains("POINT Alrinor_3DDisto_point_entity 4 6 0", model2d);
        }

        [Fact]
        public void InFeetTheModelIsWrittenInFeetOnUsTabloid()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.UnitDistance = EUnitDistance.Foot;
            CMeasurementFile file;
            CItemMeasurementFile item = NewHall(true, out file);

            Export(new CDxfTransformer(), item, file, Folder);

            // 4 m east = 13.1234 ft
            Assert.Contains(Entities("Hall_3D.dxf"), e => e.StartsWith("LINE Alrinor_3DDisto_3D 3.28") && e.Contains(" 13.123"));

            // the paper drawing is the US tabloid sheet in inches: 432 x 279 mm = 17.008 x 10.984 inch limits
            string paper = File.ReadAllText(Path.Combine(Folder, "Hall.dxf"));
            Assert.Contains("$LIMMAX\r\n 10\r\n17.0078", paper);
            Assert.Contains("\r\n 20\r\n10.9842", paper);
        }

        [Fact]
        public void ADrawingsPointsAndLinesImportAsAPointCloud()
        {
            // as a CAD program writes them: the line a-b and the point c
            string drawing = Path.Combine(Folder, "hall.dxf");
            File.WriteAllLines(drawing, new[] { "0", "SECTION", "2", "ENTITIES", "0", "LINE", "8", "0", "10", "1", "20", "2", "11", "4", "21", "6",
                "0", "POINT", "8", "0", "10", "-2.5", "20", "3.25", "0", "ENDSEC", "0", "EOF" });

            CImportedPointCloud cloud = new CDxfImporter(LogManager.GetLogger(typeof(DxfTests))).Import(drawing);

            IList<CPoint2D> points = cloud.GetCloudPoints();
            Assert.Equal(3, points.Count);
            Assert.Contains(points, p => Math.Abs(p.X + 2.5) < 1e-4 && Math.Abs(p.Y - 3.25) < 1e-4);
            CPoint2D[] all = { new CPoint2D(-100, -100), new CPoint2D(100, -100), new CPoint2D(100, 100), new CPoint2D(-100, 100) };
            CImportedLine line = Assert.Single(cloud.GetLines2D(all, new CPoint2D(0, 0), 0));
            Assert.True(line.IsSame(new CImportedLine(new CPoint2D(1.0, 2.0), new CPoint2D(4.0, 6.0)), true));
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
    }
}
