using System;
using System.Collections.Generic;
using System.Linq;
using CyleNor.Application.Common;
using CyleNor.Application.RoomScan;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The ROOMSCAN application (CyleNor.Application.RoomScan) driven through its controller as the main controller
    /// and the view drive it. ROOMSCAN is licensed: its licence is checked by the main controller's menu before the
    /// application is opened (CMenuController.MenuActivateRoomscan); these tests create the controller directly,
    /// behind that check. Measurements come in as DIST responses of the sensor, tools are pressed, and a fake user
    /// answers the popups. Sensor frame: East, North, Height from the sensor; the sensor stands at the origin.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class RoomScanTests : CTestEnvironment
    {
        private const int _ToolAutoscan = 0;
        private const int _ToolUnfold = 1;
        private const int _ToolOk = 4;

        private readonly CMeasurementFile _File = new CMeasurementFile("ROOMSCAN") { Name = "M0001" };
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();
        private readonly CRoomScanController _Controller;

        public RoomScanTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.FakeUser | ETestSetup.InBin)
        {
            User.CurrentApplication = "ROOMSCAN";
            _Controller = Load(new CRoomScanController(), new CFakeSensor().Sensor, _SpecialControllers, _File);
        }

        public override void Dispose()
        {
            _Controller.ExitInstance();
            base.Dispose();
        }

        [Fact]
        public void HorizontalAutoscanAllRoundTracesTheWallsOfTheRoom()
        {
            // a room of 5 m x 4 m around the sensor (walls East -2 and 3, North -1.5 and 2.5)
            CFakeSensor room = new CFakeSensor(-2.0, 3.0, -1.5, 2.5);
            // the station: two points on the walls
            _Controller.ProcessDistResponse(Shot(-2, 1, -0.5));
            _Controller.ProcessDistResponse(Shot(1, 2.5, -0.5));

            // autoscan: line scan (0), horizontal (0); the start point on the north wall, all round to the left (0)
            User.GListAnswers.Enqueue(0);
            User.GListAnswers.Enqueue(0);
            Press(_Controller, _ToolAutoscan);
            ISpecialController autoscan = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.Equal("AUTOSCANCONTROLLER", autoscan.Name);
            User.GListAnswers.Enqueue(0);
            User.SliderAnswer = 4;   // 25 cm
            User.ConfirmAnswers[CPopupId.Confirm_ErrorFreeFurtherPoints] = EResultConfirm.eNo;
            Assert.True(autoscan.ProcessDistMeasurement(_File, Shot(0, 2.5, -0.5), room.Sensor));
            Assert.Equal(EApplicationLock.LockedByApplication, _Controller.IsLocked);

            // the engine turns the sensor along the walls; at the end the user edits nothing further (the scan is
            // completed on the controller's work item queue, which goes on after the unlock)
            WaitFor(() => _Controller.IsLocked == EApplicationLock.Unlocked);
            Drain(_Controller);
            Assert.True(room.Measurements > 20);
            Assert.Contains(User.Received(), m => m is CShowAlternativeToolbox);
            Assert.Contains(User.Received(), m => m is CHideAlternativeToolbox);
            CScan scan = Assert.Single(Alive<CScan>(_File));
            Assert.Empty(Alive<CScanBuilder>(_File));
            Assert.True(scan.Plane.IsHorizontal);
            // the corners are found: the scan closes round the floor plan of the room
            Assert.Equal(20.0, scan.GetArea(), 3);
            Assert.Equal(18.0, scan.GetOutline(), 3);
        }

        [Fact]
        public void SurfaceScanOfTheFloorIsDefinedByThreeCornersAndCancelledLeavesTheSurface()
        {
            // autoscan: surface scan (1), horizontal (0), normal, not the speed scan (0)
            User.GListAnswers.Enqueue(1);
            User.GListAnswers.Enqueue(0);
            User.GListAnswers.Enqueue(0);
            Press(_Controller, _ToolAutoscan);
            Assert.Equal(EApplicationLock.LockedByApplication, _Controller.IsLocked);

            // the surface definition waits for the corners of the floor, 1.5 m below the sensor
            ISpecialController surface = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.NotNull(surface);
            Assert.Equal("SURFACEDEFINITIONCONTROLLER", surface.Name);
            surface.ProcessDistMeasurement(_File, Shot(-2, 1, -1.5), null);
            surface.ProcessDistMeasurement(_File, Shot(2, 1, -1.5), null);
            // the third corner closes the parallelogram; the user picks 10 cm as grid spacing (index 3)
            User.SliderAnswer = 3;
            surface.ProcessDistMeasurement(_File, Shot(2, 4, -1.5), null);

            // the fourth corner is built: 4 points, 4 border lines, a surface of 4 m x 3 m
            Assert.Equal(4, Alive<CPoint>(_File).Count);
            Assert.Equal(4, Alive<CLine>(_File).Count);
            CProjectionSurface floor = Assert.Single(Alive<CProjectionSurface>(_File));
            Assert.Equal(4, floor.BorderLines.Count);
            Assert.Equal(12.0, floor.GetScanArea(), 6);
            Assert.Equal(ESurfaceOrientation.Horizontal, floor.Orientation);
            Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            // the sampling grid waits on the surface, the OK tool starts the scan
            CAlignmentBuilder grid = Assert.Single(Alive<CAlignmentBuilder>(_File));
            Assert.True(grid.ForSurfaceScan);
            Assert.Equal(0.10, ((CGrid)grid.PointCloud).Dx, 9);
            Assert.Same(floor, grid.ProjectionSurface);
            Assert.True(_Controller.GetAppTools()[_ToolOk].Enabled);
            Assert.Contains(User.Received(), m => m is CPopupSlider);

            // leaving the application cancels: the grid goes, the measured surface stays
            Assert.True(_Controller.Unlock(true));
            Assert.Equal(EApplicationLock.Unlocked, _Controller.IsLocked);
            Assert.Empty(Alive<CAlignmentBuilder>(_File));
            Assert.Single(Alive<CProjectionSurface>(_File));
            Assert.Equal(4, Alive<CPoint>(_File).Count);
        }

        [Fact]
        public void CadKitExtendsTheActiveLineByTheGivenLength()
        {
            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(4, 3, 0));
            CLine wall = Assert.IsType<CLine>(_Controller.ActiveMeasurement);
            Assert.Equal(4.0, wall.GetHorDist(), 6);

            // right click on the line: the CAD kit offers its tools; the user extends the line by 1.5 m
            User.MenuAnswers.Enqueue(CCadKitToolsPopup.LineExtension);
            User.DataAnswers.Enqueue("1.5");
            _Controller.HandleRightClick(wall);
            Drain(_Controller);
            Assert.True(Assert.IsType<CLineExtensionBuilder>(_Controller.OpenMeasurementBuilder).IsValidLength());
            Assert.True(_Controller.GetAppTools()[_ToolOk].Enabled);

            Press(_Controller, _ToolOk);

            // a new point 1.5 m beyond the end of the line, on the line, joined to its end
            Assert.Null(_Controller.OpenMeasurementBuilder);
            List<CPoint> points = Alive<CPoint>(_File);
            Assert.Equal(3, points.Count);
            CPoint end = wall.EndPoint;
            CPoint added = points.Single(p => !p.Equals(wall.StartPoint) && !p.Equals(end));
            Assert.Equal(EMeasurementKind.Cad, added.MeasurementKind);
            Assert.Equal(1.5, end.ModelPoint.GetHorDist(added.ModelPoint), 6);
            Assert.Equal(5.5, wall.StartPoint.ModelPoint.GetHorDist(added.ModelPoint), 6);
            Assert.NotNull(_File.Measurements.GetLine(end, added, true));
        }

        [Fact]
        public void UnfoldShowsTheWallAboveTheActiveFootLineAndRefusesAVerticalLine()
        {
            // foot line of the wall North = 3 from East -2 to East 2, then a point 2 m up in the middle
            _Controller.ProcessDistResponse(Shot(-2, 3, -1.5));
            _Controller.ProcessDistResponse(Shot(2, 3, -1.5));
            CLine foot = Assert.IsType<CLine>(_Controller.ActiveMeasurement);
            _Controller.ProcessDistResponse(Shot(0, 3, 0.5));
            CPoint top = Alive<CPoint>(_File).Last();
            // a point straight above the last one: the line to it is vertical and cannot be unfolded
            _Controller.ProcessDistResponse(Shot(0, 3, 1.0));
            Press(_Controller, _ToolUnfold);
            Assert.Contains(User.Received(), m => m is CPopupError && ((CPopupError)m).ErrorID == CPopupId.Error_VerticalUnfoldLine);
            Assert.True(_Controller.Projection.IsGroundView);

            _Controller.MeasurementSelected(foot);
            Press(_Controller, _ToolUnfold);

            CUnfoldProjection unfold = Assert.IsType<CUnfoldProjection>(_Controller.Projection);
            Assert.True(_Controller.GetAppTools()[_ToolUnfold].Locked);
            // X runs along the foot line, Y is the height: the top point is 2 m along and 2 m above the foot line
            CPoint2D start = unfold.Transform(foot.StartPoint.ModelPoint);
            CPoint2D topView = unfold.Transform(top.ModelPoint);
            Assert.Equal(2.0, Math.Abs(topView.X - start.X), 6);
            Assert.Equal(2.0, topView.Y - start.Y, 6);
            Assert.True(unfold.IsInProjection(top.ModelPoint));

            // pressed again: back to the ground view
            Press(_Controller, _ToolUnfold);
            Assert.True(_Controller.Projection.IsGroundView);
            Assert.False(_Controller.GetAppTools()[_ToolUnfold].Locked);
        }
    }
}
