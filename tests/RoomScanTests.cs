using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using CyleNor.Application.Common;
using CyleNor.Application.RoomScan;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The ROOMSCAN application (027) driven through its controller as the main controller and the view drive it.
    /// ROOMSCAN is licensed: its licence is checked by the main controller's menu before the application is opened
    /// (CMenuController.MenuActivateRoomscan); these tests create the controller directly, behind that check.
    /// Measurements come in as DIST responses of the sensor, tools are pressed, and a fake user answers the popups.
    /// Sensor frame: East, North, Height from the sensor; the sensor stands at the origin.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class RoomScanTests : IDisposable
    {
        private const int _ToolAutoscan = 0;
        private const int _ToolUnfold = 1;
        private const int _ToolOk = 4;

        private readonly CFakeUser _User = new CFakeUser();
        private readonly CMeasurementFile _File = new CMeasurementFile("ROOMSCAN") { Name = "M0001" };
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();
        private readonly CRoomScanController _Controller;
        private readonly string _CurrentDirectory;
        private readonly EUnitDistance _UnitDistance;
        private readonly EDecimalSeparator _DecimalSeparator;

        public RoomScanTests()
        {
            // the texts are read from ./popups, which the build puts next to the test assembly
            _CurrentDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            CExceptionManager.Create();
            CConfiguration.Create();
            CLocalization.Create();
            CDispatcher.Create();
            CDispatcher.Instance.MessageSend += _User.Answer;
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            _UnitDistance = settings.UnitDistance;
            _DecimalSeparator = settings.DecimalSeparator;
            settings.UnitDistance = EUnitDistance.Meter;
            settings.DecimalSeparator = EDecimalSeparator.Point;

            // set up as the main controller does when it loads the application
            _Controller = new CRoomScanController();
            _Controller.Sensor = CFakeSensor.Create();
            _Controller.CommonSliderValues = new CCommonSliderValues();
            _Controller.SpecialControllerManager = _SpecialControllers;
            _Controller.Projection = CTransformationToGroundView.Default;
            _Controller.MeasurementFile = _File;
        }

        public void Dispose()
        {
            _Controller.ExitInstance();
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.UnitDistance = _UnitDistance;
            settings.DecimalSeparator = _DecimalSeparator;
            CDispatcher.Delete();
            CLocalization.Delete();
            CConfiguration.Delete();
            CExceptionManager.Delete();
            Directory.SetCurrentDirectory(_CurrentDirectory);
        }

        /// <summary>The DIST response for a point at East, North, Height from the sensor.</summary>
        private static IResponse Shot(double p_East, double p_North, double p_Height)
        {
            double hor = Math.Sqrt(p_East * p_East + p_North * p_North);
            CSensorPoint point = new CSensorPoint(Math.Atan2(p_East, p_North), Math.Atan2(hor, p_Height), Math.Sqrt(hor * hor + p_Height * p_Height));
            return new CResponse(ECommand.MeasurePolar, point);
        }

        private List<T> Alive<T>() where T : CMeasurement
        {
            return _File.Measurements.OfType<T>().Where(m => !m.Deleted).ToList();
        }

        private void Press(int p_Tool)
        {
            _Controller.GetAppTools()[p_Tool].Callback();
        }

        private static void WaitFor(Func<bool> p_Condition)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!p_Condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void HorizontalAutoscanAllRoundTracesTheWallsOfTheRoom()
        {
            // a room of 5 m x 4 m around the sensor (walls East -2 and 3, North -1.5 and 2.5)
            CFakeRoomSensor room = new CFakeRoomSensor(-2.0, 3.0, -1.5, 2.5);
            // the station: two points on the walls
            _Controller.ProcessDistResponse(Shot(-2, 1, -0.5));
            _Controller.ProcessDistResponse(Shot(1, 2.5, -0.5));

            // autoscan: line scan (0), horizontal (0); the start point on the north wall, all round to the left (0)
            _User.GListAnswers.Enqueue(0);
            _User.GListAnswers.Enqueue(0);
            Press(_ToolAutoscan);
            ISpecialController autoscan = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.Equal("AUTOSCANCONTROLLER", autoscan.Name);
            _User.GListAnswers.Enqueue(0);
            _User.SliderAnswer = 4;   // 25 cm
            _User.ConfirmAnswers[CPopupId.Confirm_ErrorFreeFurtherPoints] = EResultConfirm.eNo;
            Assert.True(autoscan.ProcessDistMeasurement(_File, Shot(0, 2.5, -0.5), room.Sensor));
            Assert.Equal(EApplicationLock.LockedByApplication, _Controller.IsLocked);

            // the engine turns the sensor along the walls; at the end the user edits nothing further
            WaitFor(() => _Controller.IsLocked == EApplicationLock.Unlocked);
            Assert.True(room.Measurements > 20);
            Assert.Contains(_User.Messages, m => m is CShowAlternativeToolbox);
            Assert.Contains(_User.Messages, m => m is CHideAlternativeToolbox);
            CScan scan = Assert.Single(Alive<CScan>());
            Assert.Empty(Alive<CScanBuilder>());
            Assert.True(scan.Plane.IsHorizontal);
            // the corners are found: the scan closes round the floor plan of the room
            Assert.Equal(20.0, scan.GetArea(), 3);
            Assert.Equal(18.0, scan.GetOutline(), 3);
        }

        [Fact]
        public void SurfaceScanOfTheFloorIsDefinedByThreeCornersAndCancelledLeavesTheSurface()
        {
            // autoscan: surface scan (1), horizontal (0), normal, not the speed scan (0)
            _User.GListAnswers.Enqueue(1);
            _User.GListAnswers.Enqueue(0);
            _User.GListAnswers.Enqueue(0);
            Press(_ToolAutoscan);
            Assert.Equal(EApplicationLock.LockedByApplication, _Controller.IsLocked);

            // the surface definition waits for the corners of the floor, 1.5 m below the sensor
            ISpecialController surface = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.NotNull(surface);
            Assert.Equal("SURFACEDEFINITIONCONTROLLER", surface.Name);
            surface.ProcessDistMeasurement(_File, Shot(-2, 1, -1.5), null);
            surface.ProcessDistMeasurement(_File, Shot(2, 1, -1.5), null);
            // the third corner closes the parallelogram; the user picks 10 cm as grid spacing (index 3)
            _User.SliderAnswer = 3;
            surface.ProcessDistMeasurement(_File, Shot(2, 4, -1.5), null);

            // the fourth corner is built: 4 points, 4 border lines, a surface of 4 m x 3 m
            Assert.Equal(4, Alive<CPoint>().Count);
            Assert.Equal(4, Alive<CLine>().Count);
            CProjectionSurface floor = Assert.Single(Alive<CProjectionSurface>());
            Assert.Equal(4, floor.BorderLines.Count);
            Assert.Equal(12.0, floor.GetScanArea(), 6);
            Assert.Equal(ESurfaceOrientation.Horizontal, floor.Orientation);
            Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            // the sampling grid waits on the surface, the OK tool starts the scan
            CAlignmentBuilder grid = Assert.Single(Alive<CAlignmentBuilder>());
            Assert.True(grid.ForSurfaceScan);
            Assert.Equal(0.10, ((CGrid)grid.PointCloud).Dx, 9);
            Assert.Same(floor, grid.ProjectionSurface);
            Assert.True(_Controller.GetAppTools()[_ToolOk].Enabled);
            Assert.Contains(_User.Messages, m => m is CPopupSlider);

            // leaving the application cancels: the grid goes, the measured surface stays
            Assert.True(_Controller.Unlock(true));
            Assert.Equal(EApplicationLock.Unlocked, _Controller.IsLocked);
            Assert.Empty(Alive<CAlignmentBuilder>());
            Assert.Single(Alive<CProjectionSurface>());
            Assert.Equal(4, Alive<CPoint>().Count);
        }

        [Fact]
        public void CadKitExtendsTheActiveLineByTheGivenLength()
        {
            _Controller.ProcessDistResponse(Shot(0, 3, 0));
            _Controller.ProcessDistResponse(Shot(4, 3, 0));
            CLine wall = Assert.IsType<CLine>(_Controller.ActiveMeasurement);
            Assert.Equal(4.0, wall.GetHorDist(), 6);

            // right click on the line: the CAD kit offers its tools; the user extends the line by 1.5 m
            _User.MenuAnswers.Enqueue(CCadKitToolsPopup.LineExtension);
            _User.DataAnswers.Enqueue("1.5");
            _Controller.HandleRightClick(wall);
            WaitFor(() => _Controller.OpenMeasurementBuilder is CLineExtensionBuilder
                && ((CLineExtensionBuilder)_Controller.OpenMeasurementBuilder).IsValidLength());
            Assert.True(_Controller.GetAppTools()[_ToolOk].Enabled);

            Press(_ToolOk);

            // a new point 1.5 m beyond the end of the line, on the line, joined to its end
            Assert.Null(_Controller.OpenMeasurementBuilder);
            List<CPoint> points = Alive<CPoint>();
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
            CPoint top = Alive<CPoint>().Last();
            // a point straight above the last one: the line to it is vertical and cannot be unfolded
            _Controller.ProcessDistResponse(Shot(0, 3, 1.0));
            Press(_ToolUnfold);
            Assert.Contains(_User.Messages, m => m is CPopupError && ((CPopupError)m).ErrorID == CPopupId.Error_VerticalUnfoldLine);
            Assert.True(_Controller.Projection.IsGroundView);

            _Controller.MeasurementSelected(foot);
            Press(_ToolUnfold);

            CUnfoldProjection unfold = Assert.IsType<CUnfoldProjection>(_Controller.Projection);
            Assert.True(_Controller.GetAppTools()[_ToolUnfold].Locked);
            // X runs along the foot line, Y is the height: the top point is 2 m along and 2 m above the foot line
            CPoint2D start = unfold.Transform(foot.StartPoint.ModelPoint);
            CPoint2D topView = unfold.Transform(top.ModelPoint);
            Assert.Equal(2.0, Math.Abs(topView.X - start.X), 6);
            Assert.Equal(2.0, topView.Y - start.Y, 6);
            Assert.True(unfold.IsInProjection(top.ModelPoint));

            // pressed again: back to the ground view
            Press(_ToolUnfold);
            Assert.True(_Controller.Projection.IsGroundView);
            Assert.False(_Controller.GetAppTools()[_ToolUnfold].Locked);
        }

        /// <summary>
        /// The user at the screen: answers list popups with the queued entry (the last one when none is queued),
        /// graphic lists, data inputs and sliders from the queues, confirmations with yes (or the answer set for the
        /// confirmation), the question for the current application with ROOMSCAN; lets every other message pass.
        /// </summary>
        private class CFakeUser
        {
            public readonly Queue<string> MenuAnswers = new Queue<string>();
            public readonly Queue<int> GListAnswers = new Queue<int>();
            public readonly Queue<string> DataAnswers = new Queue<string>();
            public readonly List<CDispatcherMessage> Messages = new List<CDispatcherMessage>();
            public readonly Dictionary<uint, EResultConfirm> ConfirmAnswers = new Dictionary<uint, EResultConfirm>();
            public int SliderAnswer = -1;

            public void Answer(CDispatcherMessage p_Message, SyncObject<CMessageResult> p_Result)
            {
                lock (Messages)
                {
                    Messages.Add(p_Message);
                }
                CMessageResult result = null;
                CPopupMenu menu = p_Message as CPopupMenu;
                if (menu != null)
                {
                    string wanted = MenuAnswers.Count > 0 ? MenuAnswers.Dequeue() : null;
                    List<CMenuCommand> commands = menu.Menu.MenuItems.OfType<CMenuCommand>().ToList();
                    result = new CMessageResultList(menu.Menu, commands.FirstOrDefault(c => c.Text == wanted) ?? commands.Last());
                }
                else if (p_Message is CPopupGList)
                {
                    result = new CMessageResultGList(GListAnswers.Count > 0 ? GListAnswers.Dequeue() : -1);
                }
                else if (p_Message is CPopupData)
                {
                    result = DataAnswers.Count > 0 ? new CMessageResultData(DataAnswers.Dequeue(), true) : new CMessageResultData(string.Empty, false);
                }
                else if (p_Message is CPopupSlider)
                {
                    result = new CMessageResultSlider(SliderAnswer, SliderAnswer >= 0);
                }
                else if (p_Message is CPopupConfirm)
                {
                    EResultConfirm answer;
                    result = new CMessageResultConfirm(ConfirmAnswers.TryGetValue(((CPopupConfirm)p_Message).ConfirmId, out answer) ? answer : EResultConfirm.eYes);
                }
                else if (p_Message is CMessageGetCurrentApplication)
                {
                    result = new CMessageResultText("ROOMSCAN");
                }
                p_Result.SignalCompletion(result);
            }
        }

        /// <summary>
        /// The sensor subsystem standing in a room with upright walls (East p_West and p_East, North p_South and p_North):
        /// it turns where it is told and measures where its beam meets a wall; its compensator is off.
        /// </summary>
        private class CFakeRoomSensor : RealProxy
        {
            private readonly double[] _Walls;
            private readonly CFakeRoomSensor _Owner;
            private double _Hz;
            private double _V = Math.PI / 2;
            public int Measurements;

            public CFakeRoomSensor(double p_West, double p_East, double p_South, double p_North) : base(typeof(CSensorInterface))
            {
                _Walls = new[] { p_West, p_East, p_South, p_North };
            }

            private CFakeRoomSensor(CFakeRoomSensor p_Owner) : base(typeof(ISensorData))
            {
                _Owner = p_Owner;
            }

            public CSensorInterface Sensor
            {
                get { return (CSensorInterface)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage p_Message)
            {
                IMethodCallMessage call = (IMethodCallMessage)p_Message;
                object result = (_Owner ?? this).Answer(call.MethodName, call.Args);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            private object Answer(string p_Method, object[] p_Args)
            {
                switch (p_Method)
                {
                    case "get_SensorData":
                        return new CFakeRoomSensor(this).GetTransparentProxy();
                    case "get_State":
                        return ESensorState.Ready;
                    case "get_LevelMode":
                        return ELevelMode.Disabled;
                    case "get_SerialNumber":
                        return 4711;
                    case "get_SensorDirection":
                        return new CSensorDirection(_Hz, _V, _Hz, _V, 0);
                    case "PositionAbsolute":
                        _Hz = (double)p_Args[0];
                        _V = (double)p_Args[1];
                        return Respond(new CResponse(ECommand.PositionAbsolute, (object)null));
                    case "MeasurePolar":
                        Measurements++;
                        double east = Math.Sin(_V) * Math.Sin(_Hz);
                        double north = Math.Sin(_V) * Math.Cos(_Hz);
                        double dist = Math.Min(Reach(east, _Walls[0], _Walls[1]), Reach(north, _Walls[2], _Walls[3]));
                        return Respond(new CResponse(ECommand.MeasurePolar, new CSensorPoint(_Hz, _V, dist)));
                }
                throw new NotSupportedException(p_Method);
            }

            private static double Reach(double p_Direction, double p_Low, double p_High)
            {
                if (Math.Abs(p_Direction) < 1e-12)
                {
                    return double.MaxValue;
                }
                return (p_Direction > 0 ? p_High : p_Low) / p_Direction;
            }

            private static SyncObject<IResponse> Respond(IResponse p_Response)
            {
                SyncObject<IResponse> sync = new SyncObject<IResponse>();
                sync.SignalCompletion(p_Response);
                return sync;
            }
        }

        /// <summary>A connected sensor (and its sensor data): ready, serial number 4711, wide zoom.</summary>
        private class CFakeSensor : RealProxy
        {
            private CFakeSensor(Type p_Type) : base(p_Type)
            {
            }

            public static ISensor Create()
            {
                return (ISensor)new CFakeSensor(typeof(ISensor)).GetTransparentProxy();
            }

            public override IMessage Invoke(IMessage p_Message)
            {
                IMethodCallMessage call = (IMethodCallMessage)p_Message;
                object result;
                switch (call.MethodName)
                {
                    case "get_SensorData":
                        result = new CFakeSensor(typeof(ISensorData)).GetTransparentProxy();
                        break;
                    case "get_State":
                        result = ESensorState.Ready;
                        break;
                    case "get_SerialNumber":
                        result = 4711;
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
