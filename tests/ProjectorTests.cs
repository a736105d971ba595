using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using CyleNor.Application.Common;
using CyleNor.Application.Projector;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The PROJECTOR application (032) driven through its controller as the main controller and the view drive it.
    /// PROJECTOR is licensed: its licence is checked by the main controller's menu before the application is opened
    /// (CMenuController.MenuActivateProjector); these tests create the controller directly, behind that check.
    /// The sensor stands 5 m in front of an upright wall (North = 5 in the sensor's frame); measurements come in as
    /// DIST responses, tools are pressed, and a fake user answers the popups.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class ProjectorTests : IDisposable
    {
        // reference controller: go on to the alignment; aligner: OK, project; projection: next grid point left
        private const int _ToolReferenceNext = 4;
        private const int _ToolAlignerOk = 4;
        private const int _ToolProjectionLeft = 3;

        private readonly CFakeUser _User = new CFakeUser();
        private readonly CMeasurementFile _File = new CMeasurementFile("PROJECTOR") { Name = "M0001" };
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();
        private readonly CWallSensor _Wall = new CWallSensor(5.0);
        private readonly CPointFinderInterface _PointFinder;
        private readonly CProjectorController _Controller;
        private readonly string _CurrentDirectory;
        private readonly EUnitDistance _UnitDistance;
        private readonly EDecimalSeparator _DecimalSeparator;
        private readonly double[] _GridSettings;

        public ProjectorTests()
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
            _GridSettings = new[] { settings.ProjectorGridDx, settings.ProjectorGridDy, settings.ProjectorGridXShift, settings.ProjectorGridYShift };
            settings.UnitDistance = EUnitDistance.Meter;
            settings.DecimalSeparator = EDecimalSeparator.Point;

            _PointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", _Wall.Sensor);
            _PointFinder.InitInstance();
            _PointFinder.Startup().Synchronize(2000);

            // set up as the main controller does when it loads the application
            _Controller = new CProjectorController();
            _Controller.Sensor = _Wall.Sensor;
            _Controller.PointFinder = _PointFinder;
            _Controller.CommonSliderValues = new CCommonSliderValues();
            _Controller.SpecialControllerManager = _SpecialControllers;
            _Controller.Projection = CTransformationToGroundView.Default;
            _Controller.MeasurementFile = _File;
        }

        public void Dispose()
        {
            _Controller.ExitInstance();
            _PointFinder.ExitInstance();
            CUserSettings settings = CConfiguration.Instance.UserSettings;
            settings.UnitDistance = _UnitDistance;
            settings.DecimalSeparator = _DecimalSeparator;
            settings.ProjectorGridDx = _GridSettings[0];
            settings.ProjectorGridDy = _GridSettings[1];
            settings.ProjectorGridXShift = _GridSettings[2];
            settings.ProjectorGridYShift = _GridSettings[3];
            settings.Save();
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

        /// <summary>The measurements of a type that are not deleted (the file adds under its own lock).</summary>
        private List<T> Alive<T>() where T : CMeasurement
        {
            lock (_File)
            {
                return _File.Measurements.OfType<T>().Where(m => !m.Deleted).ToList();
            }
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

        /// <summary>
        /// Starts the application and defines the wall as a vertical surface by a horizontal line of 4 m on it,
        /// from East -2 to East 2 at the sensor's height.
        /// </summary>
        private CProjectionSurface DefineTheWall()
        {
            // the application starts: the user defines a vertical surface (2)
            _User.GListAnswers.Enqueue(2);
            _Controller.Activate(true);
            WaitFor(() => _User.Has<CMessageOpenViewfinder>());

            _Controller.ProcessDistResponse(Shot(-2, 5, 0));
            _Controller.ProcessDistResponse(Shot(2, 5, 0));
            return Assert.Single(Alive<CProjectionSurface>());
        }

        /// <summary>Goes on from the reference with a new grid (p_Dx across, p_Dy along the reference line).</summary>
        private CAlignmentBuilder LayANewGrid(string p_Dx, string p_Dy)
        {
            // a grid (0), a new one, spacings dy and dx, not shifted (0), the grid shown is confirmed (OK)
            _User.GListAnswers.Enqueue(0);
            _User.MenuAnswers.Enqueue(CGridSourcePopup.NewGrid);
            _User.DataAnswers.Enqueue(p_Dy);
            _User.DataAnswers.Enqueue(p_Dx);
            _User.GListAnswers.Enqueue(0);
            _User.ConfirmAnswers[CPopupId.Confirm_Enter_Value] = EResultConfirm.eOk;
            Press(_ToolReferenceNext);
            return Assert.Single(Alive<CAlignmentBuilder>());
        }

        [Fact]
        public void AGridLaidOnTheWallIsSetOutByTurningTheSensorToTheChosenGridPoint()
        {
            // the application starts: the user defines a vertical surface (2)
            _User.GListAnswers.Enqueue(2);
            _Controller.Activate(true);
            WaitFor(() => _User.Has<CMessageOpenViewfinder>());

            // a sloped line can't define the vertical surface: it is refused and taken out again
            _Controller.ProcessDistResponse(Shot(-2, 5, 0));
            _Controller.ProcessDistResponse(Shot(2, 5, 3));
            Assert.Contains(_User.Received(), m => m is CPopupAdvice && ((CPopupAdvice)m).AdviceId == CPopupId.Advice_LineNotHorizontal);
            Assert.Empty(Alive<CLine>());
            Assert.Empty(Alive<CProjectionSurface>());

            // the reference: a horizontal line on the wall, 4 m long, from the first point
            _Controller.ProcessDistResponse(Shot(2, 5, 0));
            CLine reference = Assert.Single(Alive<CLine>());
            CProjectionSurface wall = Assert.Single(Alive<CProjectionSurface>());
            Assert.Equal(ESurfaceOrientation.Vertical, wall.Orientation);
            Assert.True(wall.IsOpenSurface);
            Assert.Same(reference, wall.BorderLines.Single());
            Assert.Empty(Alive<COutlineBuilder>());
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
            Press(_ToolAlignerOk);
            CAlignment alignment = Assert.Single(Alive<CAlignment>());
            Assert.Empty(Alive<CAlignmentBuilder>());
            Assert.Single(Alive<CProjectionSetOutBuilder>());
            // the grid points on the wall as the view draws them (in the wall's projection): 1 m apart
            Assert.True(_Controller.Projection.IsSame(wall.Projection));
            _Controller.GetProjectedMeasurements();
            alignment = Assert.Single(Alive<CAlignment>());
            CPoint2D[] points = alignment.GridPoints2D;
            CPoint2D basePoint = alignment.BasePoint.ToPoint2D(wall.Projection);
            Assert.Contains(points, p => Math.Abs(p.GetDistance(basePoint)) < 1e-6);
            Assert.Contains(points, p => Math.Abs(p.GetDistance(basePoint) - 1.0) < 1e-6);

            // the grid point 1 m to the left, towards the start of the reference line, is chosen
            Press(_ToolProjectionLeft);
            alignment = Assert.Single(Alive<CAlignment>());
            Assert.Equal(3.0, reference.StartPoint.ModelPoint.GetSlopeDist(alignment.BasePoint), 6);

            // DIST: the point finder turns the sensor onto the chosen grid point on the wall: East 1, North 5
            _Controller.ProcessDistResponse(Shot(0, 5, 0.3));
            WaitFor(() => Alive<CProjectionSetOutBuilder>().Any(b => b.TargetedPoints.Count > 0));
            CProjectionSetOutItem item = Assert.Single(Alive<CProjectionSetOutBuilder>().Single().TargetedPoints);
            CPoint setOut = Alive<CPoint>().Single(p => p.Id == item.MeasuredPointId);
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
            Press(0);
            aligner = Assert.Single(Alive<CAlignmentBuilder>());
            double step = CConfiguration.Instance.SystemSettings.ProjectorMoveGridStep;
            Assert.Equal(step, aligner.GetDistanceToLine(reference), 9);

            // the user taps the distance shown and enters 1.5 m: the grid moves away from the line to 1.5 m
            _User.DataAnswers.Enqueue("1.5");
            _Controller.DimensionTextRectSelected();
            WaitFor(() => Math.Abs(Alive<CAlignmentBuilder>().Single().GetDistanceToLine(reference) - 1.5) < 1e-9);
            Assert.Contains(_User.Received(), m => m is CPopupData && ((CPopupData)m).DataID == CPopupId.Data_AlignerDistance);
        }

        [Fact]
        public void ThreeMeasuredPointsOfAnExistingGridGiveItsSpacingAndTheProjectionStartsAtTheFirst()
        {
            CProjectionSurface wall = DefineTheWall();

            // next: a grid (0), locking onto one that is on the wall already
            _User.GListAnswers.Enqueue(0);
            _User.MenuAnswers.Enqueue(CGridSourcePopup.LockOntoExisting);
            Press(_ToolReferenceNext);
            ISpecialController analysis = _SpecialControllers.GetControllerWaitingForMeasurement();
            Assert.Equal("ANALYZEGRIDCONTROLLER", analysis.Name);

            // two grid points 2 m apart along the wall with one grid point between them (spacing 1 m),
            // then a third one 1.5 m above the first with two grid points between (spacing 0.5 m)
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 0.2), null));
            _User.DataAnswers.Enqueue("1");
            _User.MenuAnswers.Enqueue(CGrid3rdPointOptions.MeasurePoint);
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(0.5, 5, 0.2), null));
            Assert.True(analysis.IsWaitingForMeasurement);
            _User.DataAnswers.Enqueue("2");
            _User.ConfirmAnswers[CPopupId.Confirm_Enter_Value] = EResultConfirm.eOk;
            Assert.True(analysis.ProcessDistMeasurement(_File, Shot(-1.5, 5, 1.7), null));

            // the grid found is aligned at the first point and projected
            Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            CAlignment alignment = Assert.Single(Alive<CAlignment>());
            CGrid grid = Assert.IsType<CGrid>(alignment.PointCloud);
            Assert.Equal(1.0, grid.Dy, 6);
            Assert.Equal(0.5, grid.Dx, 6);
            Assert.Equal(0.0, grid.Shifty, 6);
            Assert.Same(wall, alignment.ProjectionSurface);
            CPoint first = Alive<CPoint>().Single(p => Math.Abs(p.SensorPoint.Hz - Math.Atan2(-1.5, 5)) < 1e-9 && p.SensorPoint.V > 1.5);
            Assert.Equal(0.0, first.ModelPoint.GetSlopeDist(alignment.BasePoint), 6);
            Assert.Single(Alive<CProjectionSetOutBuilder>());
        }

        /// <summary>
        /// The user at the screen: answers list popups with the queued entry (the last one when none is queued),
        /// graphic lists, data inputs from the queues, confirmations with yes (or the answer set for the
        /// confirmation), the question for the current application with PROJECTOR; lets every other message pass.
        /// </summary>
        private class CFakeUser
        {
            public readonly Queue<string> MenuAnswers = new Queue<string>();
            public readonly Queue<int> GListAnswers = new Queue<int>();
            public readonly Queue<string> DataAnswers = new Queue<string>();
            public readonly List<CDispatcherMessage> Messages = new List<CDispatcherMessage>();
            public readonly Dictionary<uint, EResultConfirm> ConfirmAnswers = new Dictionary<uint, EResultConfirm>();

            public bool Has<T>()
            {
                return Received().OfType<T>().Any();
            }

            public List<CDispatcherMessage> Received()
            {
                lock (Messages)
                {
                    return Messages.ToList();
                }
            }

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
                else if (p_Message is CPopupConfirm)
                {
                    EResultConfirm answer;
                    result = new CMessageResultConfirm(ConfirmAnswers.TryGetValue(((CPopupConfirm)p_Message).ConfirmId, out answer) ? answer : EResultConfirm.eYes);
                }
                else if (p_Message is CMessageGetCurrentApplication)
                {
                    result = new CMessageResultText("PROJECTOR");
                }
                p_Result.SignalCompletion(result);
            }
        }

        /// <summary>
        /// A connected sensor (and its sensor data) in front of the upright wall North = p_WallNorth: it turns where
        /// it is told and measures where its beam meets the wall; its compensator and laser are off.
        /// </summary>
        private class CWallSensor : RealProxy
        {
            private readonly double _WallNorth;
            private readonly CWallSensor _Owner;
            private CSensorDirection _Direction = new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 0);
            public ELaserMode LaserMode = ELaserMode.Off;

            public CWallSensor(double p_WallNorth) : base(typeof(ISensor))
            {
                _WallNorth = p_WallNorth;
            }

            private CWallSensor(CWallSensor p_Owner) : base(typeof(ISensorData))
            {
                _Owner = p_Owner;
            }

            public ISensor Sensor
            {
                get { return (ISensor)GetTransparentProxy(); }
            }

            public CSensorDirection Direction
            {
                get { return _Direction; }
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
                        return new CWallSensor(this).GetTransparentProxy();
                    case "add_SensorDataChanged":
                    case "remove_SensorDataChanged":
                        return null;
                    case "get_State":
                        return ESensorState.Ready;
                    case "get_SerialNumber":
                        return 4711;
                    case "get_LevelMode":
                        return ELevelMode.Disabled;
                    case "get_LaserMode":
                        return LaserMode;
                    case "get_SensorDirection":
                        return _Direction;
                    case "SetLaserMode":
                        LaserMode = (ELaserMode)p_Args[0];
                        return Respond(new CResponse(ECommand.LaserMode, (object)null));
                    case "MeasureAngle":
                        return Respond(new CResponse(ECommand.MeasureAngle, _Direction));
                    case "PositionAbsolute":
                        _Direction = new CSensorDirection((double)p_Args[0], (double)p_Args[1], (double)p_Args[0], (double)p_Args[1], 0);
                        return Respond(new CResponse(ECommand.PositionAbsolute, (object)null));
                    case "MeasurePolar":
                        double dist = _WallNorth / (Math.Sin(_Direction.V) * Math.Cos(_Direction.Hz));
                        return Respond(new CResponse(ECommand.MeasurePolar, new CSensorPoint(_Direction.Hz, _Direction.V, dist)));
                }
                throw new NotSupportedException(p_Method);
            }

            private static SyncObject<IResponse> Respond(IResponse p_Response)
            {
                SyncObject<IResponse> sync = new SyncObject<IResponse>();
                sync.SignalCompletion(p_Response);
                return sync;
            }
        }
    }
}
