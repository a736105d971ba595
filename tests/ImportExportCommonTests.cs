using System;
using System.Collections.Generic;
using System.IO;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.ImportExport.Common;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// Base classes of the exporters (043): paper format of the drawings, transforming a project.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ImportExportCommonTests : CTestEnvironment
    {
        public ImportExportCommonTests() : base(ETestSetup.Configuration | ETestSetup.IconImageFactory | ETestSetup.TempFolder)
        {
        }

        [Fact]
        public void TheDrawingIsA3InMillimetresForMetricUnitsAndUsTabloidInInchesForImperialOnes()
        {
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.UnitDistance = EUnitDistance.Meter;
            CPaperFormat a3 = CPaperFormat.GetFormat(EPaperOrientation.Horizontal);
            Assert.Equal(EPaperFormat.A3, a3.Format);
            Assert.Equal(416f, a3.PaperSize.Width);
            Assert.Equal(293f, a3.PaperSize.Height);
            Assert.Equal(20f, a3.LeftBorderlineMargin);
            Assert.Equal(5f, a3.BorderlineMargin);
            Assert.Equal("DINA3_Vorlage_skywalker_297x420_AC2000.dxf", CPaperFormat.GetDxfTemplateName(a3));

            // feet and inch: 11 x 17 inch, standing upright the width is the short side
            settings.UnitDistance = EUnitDistance.FeetIn;
            CPaperFormat tabloid = CPaperFormat.GetFormat(EPaperOrientation.Vertical);
            Assert.Equal(EPaperFormat.UsTabloid, tabloid.Format);
            Assert.Equal(279 / 25.4, tabloid.PaperSize.Width, 4);
            Assert.Equal(432 / 25.4, tabloid.PaperSize.Height, 4);
            Assert.Equal(20 / 25.4, tabloid.LeftBorderlineMargin, 4);
            Assert.Equal(10 / 25.4, tabloid.GetMeasure(10), 4);
            Assert.Equal("USTabloid_Vorlage_skywalker_inch_AC11.dxf", CPaperFormat.GetDxfTemplateName(tabloid));
        }

        private class CRecordingApplicationTransformer : CApplicationTransformer
        {
            public readonly List<string> Transformed = new List<string>();

            protected override void Transform(CItemMeasurementFile item, CMeasurementFile measurementFile,
                Dictionary<string, string> snapshotIdsAndPoints, string outputPath, CObservedProgress progress,
                float transformerPortion, CDataTransformer.IsCancelledDelegate isCancelled)
            {
                Transformed.Add(measurementFile.Name);
                if (measurementFile.Name == "MF1")
                    throw new InvalidOperationException("cannot write MF1");
            }
        }

        private class CRecordingTransformer : CDataTransformer
        {
            public readonly CRecordingApplicationTransformer ApplicationTransformer = new CRecordingApplicationTransformer();

            public override string Format { get { return "TEST"; } }

            protected override CApplicationTransformer CreateApplicationTransformer(string applicationId)
            {
                return ApplicationTransformer;
            }
        }

        [Fact]
        public void AFailingFileDoesNotStopTheOthersAndACancelStopsAfterTheCurrentFile()
        {
            CItemRoot root = new CItemRoot("root", null, Path.Combine(Folder, "projects"));
            try
            {
                root.AddNewProject("Site A", false);
                CItemProjectFolder project = root.GetProject("Site A");
                foreach (string name in new[] { "MF1", "MF2", "MF3" })
                {
                    CMeasurementFile file = project.CreateMeasurementFile(name, name, "DISTO", null);
                    file.AddMeasurement(new CPoint(new CModelPoint(1.0, 2.0, 3.0)), false, true);
                    project.SaveMeasurementFile(file, null);
                }

                // MF1 fails: the other two are still written, then its error is thrown
                CRecordingTransformer all = new CRecordingTransformer();
                InvalidOperationException error = Assert.Throws<InvalidOperationException>(
                    () => all.Transform(project, Folder, () => false));
                Assert.Equal("cannot write MF1", error.Message);
                all.ApplicationTransformer.Transformed.Sort();
                Assert.Equal(new List<string> { "MF1", "MF2", "MF3" }, all.ApplicationTransformer.Transformed);

                // cancelled while the first file is written: no further file, no error thrown
                CRecordingTransformer cancelled = new CRecordingTransformer();
                cancelled.Transform(project, Folder, () => true);
                Assert.Single(cancelled.ApplicationTransformer.Transformed);
            }
            finally
            {
                root.Dispose();
            }
        }
    }
}
