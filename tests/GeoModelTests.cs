using System;
using System.Collections.Generic;
using System.Linq;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The measurement model the measuring jobs rest on (CyleNor.GeoModel.Common): points measured by the sensor, the
    /// lines between them, the snap rule and a CAD construction. Measurement ids are built with the time stamp format
    /// of the system settings.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class GeoModelTests : CTestEnvironment
    {
        public GeoModelTests() : base(ETestSetup.Configuration)
        {
        }

        [Fact]
        public void MeasuredPointsKeepTheSensorDistancesAndAreJoinedByLinesAndSnapped()
        {
            CMeasurementFile file = new CMeasurementFile("DISTO");
            // in the sensor frame: 3 m north level, 4 m east level, 2 m south and 2 m up
            file.AddSensorMeasurementWithLine(new CSensorPoint(0.0, Math.PI / 2, 3.0));
            file.AddSensorMeasurementWithLine(new CSensorPoint(Math.PI / 2, Math.PI / 2, 4.0));
            file.AddSensorMeasurementWithLine(new CSensorPoint(Math.PI, Math.PI / 4, 2.0 * Math.Sqrt(2.0)));

            List<CPoint> points = Alive<CPoint>(file);
            List<CLine> lines = Alive<CLine>(file);
            Assert.Equal(3, points.Count);
            Assert.Equal(2, lines.Count);
            Assert.NotNull(file.CurrentSensorLocation);

            // first line: 5 m horizontal, nothing vertical
            Assert.Equal(5.0, lines[0].GetHorDist(), 6);
            Assert.Equal(0.0, lines[0].GetVertDist(), 6);
            // second line: 4 west, 2 south, 2 up in the sensor frame
            Assert.Equal(Math.Sqrt(24.0), lines[1].GetSlopeDist(), 6);
            Assert.Equal(Math.Sqrt(20.0), lines[1].GetHorDist(), 6);
            Assert.Equal(2.0, lines[1].GetVertDist(), 6);

            CResult slope = lines[1].GetResults(file.Measurements, null).Single(r => r.ResultID == "DISTSLOPE");
            Assert.Equal(EResultValueType.eDistance, slope.ValueType);
            Assert.Equal(Math.Sqrt(24.0), slope.Value, 6);

            // snap: a shot 2 cm beyond the second point snaps to it within 5 cm, not within 1 cm
            CSensorPoint near = new CSensorPoint(Math.PI / 2, Math.PI / 2, 4.02);
            List<CPair<CPoint, double>> snapped = file.Measurements.GetSnappedPoints(near, 0.05, file.CurrentSensorLocation);
            Assert.Single(snapped);
            Assert.Equal(points[1], snapped[0].First);
            Assert.Equal(0.02, snapped[0].Second, 6);
            Assert.Empty(file.Measurements.GetSnappedPoints(near, 0.01, file.CurrentSensorLocation));
        }

        [Fact]
        public void DeletingAPointOrALineTakesAlongWhatHangsOnItAndUndoBringsItBack()
        {
            CMeasurementFile file = new CMeasurementFile("DISTO");
            file.AddSensorMeasurementWithLine(new CSensorPoint(0.0, Math.PI / 2, 3.0));
            file.AddSensorMeasurementWithLine(new CSensorPoint(Math.PI / 2, Math.PI / 2, 4.0));
            file.AddSensorMeasurementWithLine(new CSensorPoint(Math.PI, Math.PI / 2, 2.0));
            List<CPoint> points = Alive<CPoint>(file);

            // the last point goes with its line, the rest stays
            file.DeletePoint(points[2]);
            Assert.Equal(2, Alive<CPoint>(file).Count);
            Assert.Single(Alive<CLine>(file));

            file.Undo();
            Assert.Equal(3, Alive<CPoint>(file).Count);
            Assert.Equal(2, Alive<CLine>(file).Count);

            // in DISTO a point left without any line goes with the line
            file.DeleteMeasurement(Alive<CLine>(file)[0], true, false);
            Assert.Equal(new[] { points[1], points[2] }, Alive<CPoint>(file));
            Assert.Single(Alive<CLine>(file));
        }

        [Fact]
        public void APointShiftIsBuiltOnTheLineAndTurnedToTheRight()
        {
            CMeasurementFile file = new CMeasurementFile("ROOMSCAN");
            CPoint start = new CPoint(new CModelPoint(0, 0, 0));
            CPoint end = new CPoint(new CModelPoint(10, 0, 0));
            CLine line = new CLine(start, end);
            file.AddMeasurements(new List<CMeasurement> { start, end, line }, false, true);

            // 4 m along the line heading east, then 3 m at a right angle to the right: south
            CPointShiftBuilder builder = new CPointShiftBuilder(line) { Length = 4.0, Angle = Math.PI / 2, Offset = 3.0 };
            Assert.True(builder.Contains(line));
            Assert.False(builder.Contains(start));
            Assert.Equal(4.0, builder.ConstructedPointOnLine.East, 6);
            Assert.Equal(0.0, builder.ConstructedPointOnLine.North, 6);
            Assert.Equal(4.0, builder.ConstructedShiftedPoint.East, 6);
            Assert.Equal(-3.0, builder.ConstructedShiftedPoint.North, 6);
            Assert.True(builder.GetAndResetModified());

            IList<CMeasurement> built = builder.ToMeasurements(file);
            Assert.Equal(2, built.OfType<CPoint>().Count());
            Assert.Equal(2, built.OfType<CLine>().Count());
            Assert.All(built, m => Assert.Equal(EMeasurementKind.Cad, m.MeasurementKind));
            Assert.Contains(built.OfType<CLine>(), l => l.StartPoint.Equals(start) && Math.Abs(l.GetHorDist() - 4.0) < 1e-6);
        }

        [Fact]
        public void TheEndPointOfAnOpenScanIsRemovedWithItsOnlyLine()
        {
            CMeasurementFile file = new CMeasurementFile("ROOMSCAN");
            CPoint p0 = new CPoint(new CModelPoint(0, 0, 0));
            CPoint p1 = new CPoint(new CModelPoint(1, 0, 0));
            CPoint p2 = new CPoint(new CModelPoint(2, 0, 0));
            CLine l01 = new CLine(p0, p1);
            CLine l12 = new CLine(p1, p2);
            file.AddMeasurements(new List<CMeasurement> { p0, p1, l01, p2, l12 }, false, true);
            CScanBuilder scan = new CScanBuilder(new CPlane(), p0);
            scan.AddMeasurement(p1, l01);
            scan.AddMeasurement(p2, l12);

            // an open scan ends in p2, which hangs on one line only
            scan.RemovePoint(p2, file);

            Assert.Equal(new CMeasurement[] { p0, p1, l01 }, scan.Items.Cast<CMeasurement>());
            Assert.Equal(new[] { p0, p1 }, Alive<CPoint>(file));
            Assert.Equal(new[] { l01 }, Alive<CLine>(file));
        }
    }
}
