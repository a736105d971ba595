using System;
using System.Collections.Generic;
using System.Drawing;
using CyleNor.Application.Common;
using CyleNor.Application.Viewfinder;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The VIEWFINDER job (CyleNor.Application.Viewfinder): step moves by the step of the zoom, a click on the live
    /// image turned into an absolute position, and the hidden point built from two marks measured on a ruler.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ViewfinderTests : CTestEnvironment
    {
        private const double _ArcMinute = Math.PI / (180.0 * 60.0);

        // a ready sensor in face one at Hz 0, V 100 gon: it writes down the moves and laser commands it is sent
        private readonly CFakeSensor _Fake = new CFakeSensor();
        private readonly CViewfinderController _Controller;

        public ViewfinderTests() : base(ETestSetup.Configuration | ETestSetup.Dispatcher)
        {
            _Controller = new CViewfinderController(null);
            _Controller.Sensor = _Fake.Sensor;
        }

        public override void Dispose()
        {
            _Controller.ExitInstance();
            base.Dispose();
        }

        [Fact]
        public void AStepMoveTurnsOneAxisByTheStepOfTheZoomInTheDirectionOfTheButton()
        {
            // tele: one arc minute; right turns Hz positive, up in face one turns V negative (towards the zenith)
            _Fake.Zoom = EImageZoom.Tele;
            _Controller.StepMove(ESensorMovementDirection.Right, EPositionFace.One);
            _Controller.StepMove(ESensorMovementDirection.Up, EPositionFace.One);
            // wide: ten arc minutes; up in face two turns V positive, left turns Hz negative
            _Fake.Zoom = EImageZoom.Wide;
            _Controller.StepMove(ESensorMovementDirection.Up, EPositionFace.Two);
            _Controller.StepMove(ESensorMovementDirection.Left, EPositionFace.One);

            List<string> calls = _Fake.Calls(4);
            Assert.Equal(new[] { "PositionRelativeNi", "PositionRelativeNi", "PositionRelativeNi", "PositionRelativeNi" }, calls.ConvertAll(c => c.Split(' ')[0]));
            AssertMove(calls[0], EPositionAxis.Horizontal, 1 * _ArcMinute);
            AssertMove(calls[1], EPositionAxis.Vertical, -1 * _ArcMinute);
            AssertMove(calls[2], EPositionAxis.Vertical, 10 * _ArcMinute);
            AssertMove(calls[3], EPositionAxis.Horizontal, -10 * _ArcMinute);
        }

        [Fact]
        public void AClickOnTheLiveImageTurnsTheSensorOntoThePixelDependingOnTheZoom()
        {
            // 640 x 480 image shown 1:1, crosshair in the middle, face one, looking north and level
            CLiveImageGeometry geometry = new CLiveImageGeometry(new Size(640, 480), true);
            geometry.Update(new Size(640, 480), new Point(320, 240));
            CSensorDirection current = new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 5);
            Point click = new Point(320 + 18, 240);

            // wide: 1800 pixels per radian, so 18 pixels right are 0.01 rad to the right
            _Fake.Zoom = EImageZoom.Wide;
            _Controller.FastTarget(_Controller.GetAbsoluteDirection(click, geometry, 1, current));
            List<string> calls = _Fake.Calls(3);
            Assert.Equal("SetLaserMode Off", calls[0]);
            AssertAbsolute(calls[1], Math.Atan(0.01), Math.PI / 2);

            // tele: four times the magnification, the same pixel is a quarter of the angle
            _Fake.Zoom = EImageZoom.Tele;
            _Controller.FastTarget(_Controller.GetAbsoluteDirection(click, geometry, 1, current));
            calls = _Fake.Calls(6);
            AssertAbsolute(calls[4], Math.Atan(0.0025), Math.PI / 2);
        }

        [Fact]
        public void ACustomRulerGivesTheHiddenPointTheOffsetBeyondTheSecondMark()
        {
            CMeasurementFile file = new CMeasurementFile("DISTO");
            CHiddenPointController hiddenPoint = new CHiddenPointController();
            List<EHiddenPointControllerState> states = new List<EHiddenPointControllerState>();
            hiddenPoint.StateChanged += (p_Sender, p_State, p_Mode) => states.Add(p_State);

            // ruler held upright 4 m north: first mark level with the sensor, second mark 1 m above, tip 0.5 m beyond
            hiddenPoint.Start(file, 0.5, false);
            Assert.Equal(EHiddenPointMode.CustomRuler, hiddenPoint.Mode);
            Assert.Equal(EHiddenPointControllerState.eMeasureFirstPoint, hiddenPoint.State);
            hiddenPoint.AddMeasuredPoint(new CSensorPoint(0.0, Math.PI / 2, 4.0));
            Assert.Equal(EHiddenPointControllerState.eMeasureSecondPoint, hiddenPoint.State);
            hiddenPoint.AddMeasuredPoint(new CSensorPoint(0.0, Math.Atan2(4.0, 1.0), Math.Sqrt(17.0)));
            Assert.Equal(EHiddenPointControllerState.eCompleted, hiddenPoint.State);
            Assert.Equal(EHiddenPointControllerState.eCompleted, states[states.Count - 1]);

            CSensorPoint target = hiddenPoint.HiddenPointBuilder.ToSensorPoint();
            Assert.Equal(0.0, target.Hz, 9);
            Assert.Equal(Math.Atan2(4.0, 1.5), target.V, 9);
            Assert.Equal(Math.Sqrt(16.0 + 2.25), target.Dist, 9);
        }

        private static void AssertMove(string p_Call, EPositionAxis p_Axis, double p_Angle)
        {
            string[] parts = p_Call.Split(' ');
            Assert.Equal(p_Axis.ToString(), parts[1]);
            Assert.Equal(p_Angle, double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture), 6);
        }

        private static void AssertAbsolute(string p_Call, double p_NiHz, double p_NiV)
        {
            string[] parts = p_Call.Split(' ');
            Assert.Equal("PositionAbsoluteNi", parts[0]);
            Assert.Equal(p_NiHz, double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture), 6);
            Assert.Equal(p_NiV, double.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture), 6);
        }
    }
}
