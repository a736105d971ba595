using System;
using System.Linq;
using CyleNor.Application.Common;
using CyleNor.Application.Projector;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The PROJECTOR application (CyleNor.Application.Projector) driven through its controller as the main controller
    /// and the view drive it. PROJECTOR is licensed: its licence is checked by the main controller's menu before the
    /// application is opened (CMenuController.MenuActivateProjector); these tests create the controller directly,
    /// behind that check. The sensor stands 5 m in front of an upright wall (North = 5 in the sensor's frame);
    /// measurements come in as DIST responses, tools are pressed, and a fake user answers the popups.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ProjectorTests : CTestEnvironment
    {
        // reference controller: go on to the alignment; aligner: OK, project; projection: next grid point left
        private const int _ToolReferenceNext = 4;
        private const int _ToolAlignerOk = 4;
        private const int _ToolProjectionLeft = 3;

        private readonly CMeasurementFile _File = new CMeasurementFile("PROJECTOR") { Name = "M0001" };
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();
        private readonly CFakeSensor _Wall = CFakeSensor.Wall(5.0);
        private readonly CPointFinderInterface _PointFinder;
        private readonly CProjectorController _Controller;

        public ProjectorTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.FakeUser | ETestSetup.InBin)
        {
            User.CurrentApplication = "PROJECTOR";

            _PointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", _Wall.Sensor);
            _PointFinder.InitInstance();
            _PointFinder.Startup().Synchronize(2000);
            _Controller = Load(new CProjectorController(), _Wall.Sensor, _SpecialControllers, _File, _PointFinder);
        }

        public override void Dispose()
        {
            _Controller.ExitInstance();
            _PointFinder.ExitInstance();
            base.Dispose();
        }

        /// <summary>The application starts: the user defines a vertical surface (2), the viewfinder opens for it.</summary>
        private void Start()
        {
            User.Choose(CPopupId.GList_ChoosePlaneOrientation, 2);
            _Controller.Activate(true);
            WaitFor(() => User.Seen<CMessageOpenViewfinder>() > 0);
            Drain(_Controller);
        }

        /// <summary>
        /// Starts the application and defines the wall as a vertical surface by a horizontal line of 4 m on it,
        /// from East -2 to East 2 at the sensor's height.
        /// </summary>
        private CProjectionSurface DefineTheWall()
        {
            Start();
            _Controller.ProcessDistResponse(Shot(-2, 5, 0));
            _Controller.ProcessDistResponse(Shot(2, 5, 0));
            return Assert.Single(Alive<CProjectionSurface>(_File));
        }

        /// <summary>Goes on from the reference with a new grid (p_Dx across, p_Dy along the reference line).</summary>
        private CAlignmentBuilder LayANewGrid(string p_Dx, string p_Dy)
        {
            // a grid (0), a new one, spacings dy and dx, not shifted (0), the grid shown is confirmed (OK)
            User.Choose(CPopupId.GList_ChooseProjMode, 0);
            User.MenuAnswers.Enqueue(CGridSourcePopup.NewGrid);
            User.DataAnswers.Enqueue(p_Dy);
            User.DataAnswers.Enqueue(p_Dx);
            User.Choose(CPopupId.GList_ChooseGridShiftNormal, 0);
            User.ConfirmAnswers[CPopupId.Confirm_Enter_Value] = EResultConfirm.eOk;
            Press(_Controller, _ToolReferenceNext);
            return Assert.Single(Alive<CAlignmentBuilder>(_File));
        }

        [Fact]
        public void AGridLaidOnTheWallIsSetOutByTurningTheSensorToTheChosenGridPoint()
        {
            Start();

            // a sloped line can't define the vertical surface: it is refused and taken out again
            _Controller.ProcessDistResponse(Shot(-2, 5, 0));
            _Controller.ProcessDistResponse(Shot(2, 5, 3));
            Assert.Contains(User.Received(), m => m is CPopupAdvice && ((CPopupAdvice)m).AdviceId == CPopupId.Advice_LineNotHorizontal);
            Assert.Empty(Alive<CLine>(_File));
            Assert.Empty(Alive<CProjectionSurface>(_File));

            // the reference: a horizontal line on the wall, 4 m long, from the first point
            _Controller.ProcessDistResponse(Shot(2, 5, 0));
            CLine reference = Assert.Single(Alive<CLine>(_File));
            CProjectionSurface wall = Assert.Single(Alive<CProjectionSurface>(_File));
            Assert.Equal(ESurfaceOrientation.Vertical, wall.Orientation);
            Assert.True(wall.IsOpenSurface);
            Assert.Same(reference, wall.BorderLines.Single());
            Assert.Empty(Alive<COutlineBuilder>(_File));
            Assert.True(_Controller.GetAppTools()[_ToolReferenceNext].Enabled);

            // next: a new grid of 1 m x 1 m; it starts at the end point of the reference line
            CAlignmentBuilder aligner = LayANewGrid("1", "1");
            CGrid grid = Assert.IsType<CGrid>(aligner.PointCloud);
            Assert.Equal(1.0, grid.Dx, 9);
            Assert.Equal(1.0, grid.Dy, 9);
            Assert.Same(wall, aligner.ProjectionSurface);
            Assert.Equal(0.0, reference.EndPoint.ModelPoint.GetSlopeDist(aligner.BasePoint), 9);
            Assert.True(_Controller.GetAppTools()[_ToolAlignerOk].Enabled);

            // OK: the alignment is made, the projection of its grid points starts
            Press(_Controller, _ToolAlignerOk);
            CAlignment alignment = Assert.Single(Alive<CAlignment>(_File));
            Assert.Empty(Alive<CAlignmentBuilder>(_File));
            Assert.Single(Alive<CProjectionSetOutBuilder>(_File));
            // the grid points on the wall as the view draws them (in the wall's projection): 1 m apart
            Assert.True(_Controller.Projection.IsSame(wall.Projection));
            _Controller.GetProjectedMeasurements();
            alignment = Assert.Single(Alive<CAlignment>(_File));
            CPoint2D[] points = alignment.GridPoints2D;
            CPoint2D basePoint = alignment.BasePoint.ToPoint2D(wall.Projection);
            Assert.Contains(points, p => Math.Abs(p.GetDistance(basePoint)) < 1e-6);
            Assert.Contains(points, p => Math.Abs(p.GetDistance(basePoint) - 1.0) < 1e-6);

            // the grid point 1 m to the left, towards the start of the reference line, is chosen
            Press(_Controller, _ToolProjectionLeft);
            alignment = Assert.Single(Alive<CAlignment>(_File));
            Assert.Equal(3.0, reference.StartPoint.ModelPoint.GetSlopeDist(alignment.BasePoint), 6);

            // DIST: the point finder turns the sensor onto the chosen grid point on the wall: East 1, North 5
            _Controller.ProcessDistResponse(Shot(0, 5, 0.3));
            WaitFor(() => Alive<CProjectionSetOutBuilder>(_File).Any(b => b.TargetedPoints.Count > 0));
            Drain(_Controller);
            CProjectionSetOutItem item = Assert.Single(Alive<CProjectionSetOutBuilder>(_File).Single().TargetedPoints);
            CPoint setOut = Alive<CPoint>(_File).Single(p => p.Id == item.MeasuredPointId);
            Assert.Equal(Math.Atan2(1, 5), _Wall.Direction.Hz, 4);
            Assert.Equal(Math.PI / 2, _Wall.Direction.V, 4);
            Assert.Equal(Math.Atan2(1, 5), setOut.SensorPoint.Hz, 4);
            Assert.Equal(Math.Sqrt(26), setOut.SensorPoint.Dist, 3);
            Assert.Equal(0.0, setOut.ModelPoint.GetSlopeDist(alignment.BasePoint), 3);
            Assert.Equal(ELaserMode.Point, _Wall.LaserMode);
        }

        [Fact]
        public void TheAlignerDistancePutsTheGridAtTheEnteredDistanceFromTheActiveLine()
        {
            DefineTheWall();
            CAlignmentBuilder aligner = LayANewGrid("1", "1");
            CLine reference = Assert.IsType<CLine>(_Controller.ActiveMeasurement);
            Assert.Equal(0.0, aligner.GetDistanceToLine(reference), 9);

            // a step up (tool 0): the grid leaves the line by the aligner step
            Press(_Controller, 0);
            aligner = Assert.Single(Alive<CAlignmentBuilder>(_File));
            double step = CConfiguration.Instance.SystemSettings.ProjectorMoveGridStep;
            Assert.Equal(step, aligner.GetDistanceToLine(reference), 9);

            // the user taps the distance shown and enters 1.5 m: the grid moves away from the line to 1.5 m
            User.DataAnswers.Enqueue("1.5");
            _Controller.DimensionTextRectSelected();
            WaitFor(() => Math.Abs(Alive<CAlignmentBuilder>(_File).Single().GetDistanceToLine(reference) - 1.5) < 1e-9);
            Drain(_Controller);
            Assert.Contains(User.Received(), m => m is CPopupData && ((CPopupData)m).DataID == CPopupId.Data_AlignerDistance);
        }

        [Fact]
        public void CancellingTheSpacingCountOfTheThirdGridPointAsksForTheGridSourceAgain()
        {
            DefineTheWall();
            User.Choose(CPopupId.GList_ChooseProjMode, 0);
            User.MenuAnswers.Enqueue(CGridSourcePopup.LockOntoExisting);
            Press(_Controller, _ToolReferenceNext);
            ISpecialController analysis = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 0.2), null));
            User.DataAnswers.Enqueue("1");
            User.MenuAnswers.Enqueue(CGrid3rdPointOptions.MeasurePoint);
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(0.5, 5, 0.2), null));

            // no count entered for the third point: the user chooses the grid source again and starts over
            User.MenuAnswers.Enqueue(CGridSourcePopup.LockOntoExisting);
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 1.7), null));
            Assert.Equal(2, User.Seen<CGridSourcePopup>());
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 0.2), null));
        }

        [Fact]
        public void ThreeMeasuredPointsOfAnExistingGridGiveItsSpacingAndTheProjectionStartsAtTheFirst()
        {
            CProjectionSurface wall = DefineTheWall();

            // next: a grid (0), locking onto one that is on the wall already
            User.Choose(CPopupId.GList_ChooseProjMode, 0);
            User.MenuAnswers.Enqueue(CGridSourcePopup.LockOntoExisting);
            Press(_Controller, _ToolReferenceNext);
            ISpecialController analysis = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.Equal("ANALYZEGRIDCONTROLLER", analysis.Name);

            // two grid points 2 m apart along the wall with one grid point between them (spacing 1 m),
            // then a third one 1.5 m above the first with two grid points between (spacing 0.5 m)
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 0.2), null));
            User.DataAnswers.Enqueue("1");
            User.MenuAnswers.Enqueue(CGrid3rdPointOptions.MeasurePoint);
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(0.5, 5, 0.2), null));
            Assert.True(analysis.IsWaitingForMeasurement);
            User.DataAnswers.Enqueue("2");
            User.ConfirmAnswers[CPopupId.Confirm_Enter_Value] = EResultConfirm.eOk;
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 1.7), null));

            // the grid found is aligned at the first point and projected
            Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            CAlignment alignment = Assert.Single(Alive<CAlignment>(_File));
            CGrid grid = Assert.IsType<CGrid>(alignment.PointCloud);
            Assert.Equal(1.0, grid.Dy, 6);
            Assert.Equal(0.5, grid.Dx, 6);
            Assert.Equal(0.0, grid.Shifty, 6);
            Assert.Same(wall, alignment.ProjectionSurface);
            CPoint first = Alive<CPoint>(_File).Single(p => Math.Abs(p.SensorPoint.Hz - Math.Atan2(-1.5, 5)) < 1e-9 && p.SensorPoint.V > 1.5);
            Assert.Equal(0.0, first.ModelPoint.GetSlopeDist(alignment.BasePoint), 6);
            Assert.Single(Alive<CProjectionSetOutBuilder>(_File));
        }
    }
}
