using System;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CyleNor.Application.Common;
using CyleNor.Application.Toolkit;
using CyleNor.Application.UserCalibration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// USERCALIBRATION (CyleNor.Application.UserCalibration) and TOOLKIT (CyleNor.Application.Toolkit) driven through
    /// their controllers as the main controller and the view drive them: the tools are pressed, DIST responses go to
    /// the special controller waiting for a measurement, and a fake user answers the popups sent through the
    /// dispatcher. The toolkit is licensed: the main menu (CyleNor.Application.MainController) checks the licence
    /// before it loads it; these tests call its controller directly.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class CalibrationToolkitTests : CTestEnvironment
    {
        private readonly CSpecialControllerManager _SpecialControllers = new CSpecialControllerManager();

        public CalibrationToolkitTests() : base(ETestSetup.Configuration | ETestSetup.Localization | ETestSetup.FakeUser | ETestSetup.InBin)
        {
            User.ConfirmDefault = EResultConfirm.eOk;
        }

        private static IResponse Dist(double p_Hz, double p_V, double p_Dist)
        {
            return new CResponse(ECommand.MeasurePolar, new CSensorPoint(p_Hz, p_V, p_Dist));
        }

        // ------------------------------------------------------------ USERCALIBRATION

        /// <summary>V-index calibration: the tool, a DIST in face 1, the sensor turns, a DIST in face 2.</summary>
        private CTheodolite CalibrateVIndex(CTheodolite p_Theodolite)
        {
            CUserCalibrationController controller = new CUserCalibrationController();
            try
            {
                controller.SpecialControllerManager = _SpecialControllers;
                controller.Sensor = p_Theodolite.Sensor;
                Press(controller, 1);

                ISpecialController vindex = _SpecialControllers.GetControllerWaitingForMeasurement();
                Assert.Equal(CVIndexCalibrationController.NAME, vindex.Name);
                Assert.Equal(EViewfinderControlConfiguration.Normal, controller.ViewfinderControlConfiguration);
                Assert.Equal(1, User.Seen<CMessageOpenViewfinder>());

                // face 1: not done yet, the sensor has turned to face 2
                Assert.False(vindex.ProcessDistMeasurement(null, Dist(0.5, 1.4, 6.0), p_Theodolite.Sensor));
                Assert.Equal(EPositionFace.Two, p_Theodolite.Face);
                Assert.True(vindex.IsWaitingForMeasurement);
                // the assistant for face 2 comes from a thread-pool thread
                WaitFor(() => User.Seen<CPopupAssistant>(a => a.AssistantId == CPopupId.Assistant_CalibrateSensorHATFace2) > 0);

                // face 2: done, the sensor is turned back to face 1
                Assert.True(vindex.ProcessDistMeasurement(null, Dist(0.5 + Math.PI, 2 * Math.PI - 1.4, 6.0), p_Theodolite.Sensor));
                Assert.Equal(EPositionFace.One, p_Theodolite.Face);
                Assert.True(vindex.IsReady);
                Assert.Null(_SpecialControllers.GetControllerWaitingForMeasurement());
            }
            finally
            {
                controller.ExitInstance();
            }
            return p_Theodolite;
        }

        [Fact]
        public void VIndexFromTwoFacesIsStoredAsUserCalibrationRelativeToTheFactoryIndex()
        {
            // index error 0.002 rad on top of the 0.001 rad the angles are read with; factory index 0.0015 rad
            User.MenuAnswers.Enqueue(CCalibrationVindexConfirmOptionsPopup.Set);
            CTheodolite sensor = CalibrateVIndex(new CTheodolite(1.4, 0.002, 0.0015, 0.001));

            // the sensor computed the index from the two raw V readings and the index they were read with
            Assert.Equal(new[] { 1.4 + 0.002, 2 * Math.PI - 1.4 + 0.002, 0.001 }, sensor.CalcHeightIndexArgs);
            // new index 0.003 rad, 0.0015 rad above the factory index: stored as the user index and saved
            Assert.Equal(EDataIdentifier.UsrVInd, sensor.SetId);
            Assert.Equal(0.0015, (double)sensor.SetValue, 9);
            Assert.Equal(ESensorSubsystem.Vax, sensor.Saved);
            Assert.Equal(1, User.Seen<CPopupFlash>());
            // the list shows the difference in gon
            CCalibrationVindexConfirmOptionsPopup list = User.Received().OfType<CCalibrationVindexConfirmOptionsPopup>().Single();
            Assert.Equal(new[] { "+0.0955" }, list.Menu.MenuItems[0].Substitutions);
        }

        [Fact]
        public void VIndexFurtherThanTheToleranceFromTheFactoryIndexIsRefused()
        {
            // 0.01 rad = 0.64 gon from the factory index, the tolerance is 0.5 gon
            CTheodolite sensor = CalibrateVIndex(new CTheodolite(1.4, 0.01, 0.0, 0.0));

            Assert.Equal(CPopupId.Error_ToleranceExceeded, User.Received().OfType<CPopupError>().Single().ErrorID);
            Assert.Equal(0, User.Seen<CCalibrationVindexConfirmOptionsPopup>());
            Assert.Null(sensor.SetId);
            Assert.Null(sensor.Saved);
        }

        /// <summary>The tool, a DIST in face 1 (the sensor turns), a DIST in face 2; whether that finished the process.</summary>
        private bool MeasureBothFaces(CTheodolite p_Theodolite, out ISpecialController p_VIndex)
        {
            CUserCalibrationController controller = new CUserCalibrationController();
            try
            {
                controller.SpecialControllerManager = _SpecialControllers;
                controller.Sensor = p_Theodolite.Sensor;
                Press(controller, 1);
                p_VIndex = _SpecialControllers.GetControllerWaitingForMeasurement();
                Assert.False(p_VIndex.ProcessDistMeasurement(null, Dist(0.5, 1.4, 6.0), p_Theodolite.Sensor));
                return p_VIndex.ProcessDistMeasurement(null, Dist(0.5 + Math.PI, 2 * Math.PI - 1.4, 6.0), p_Theodolite.Sensor);
            }
            finally
            {
                controller.ExitInstance();
            }
        }

        [Fact]
        public void VIndexFace2MeasurementFailingEndsTheProcessInFace1()
        {
            CTheodolite sensor = new CTheodolite(1.4, 0.002, 0.0015, 0.001) { FailsInFace2 = "MeasureRawAngle" };
            ISpecialController vindex;

            Assert.True(MeasureBothFaces(sensor, out vindex));
            Assert.True(vindex.IsReady);
            Assert.Equal(EPositionFace.One, sensor.Face);
        }

        [Fact]
        public void VIndexIsNotOfferedWhenTheIndicesCannotBeRead()
        {
            User.MenuAnswers.Enqueue(CCalibrationVindexConfirmOptionsPopup.Set);
            CTheodolite sensor = new CTheodolite(1.4, 0.002, 0.0015, 0.001) { FailsInFace2 = "GetValue" };
            ISpecialController vindex;

            Assert.True(MeasureBothFaces(sensor, out vindex));
            Assert.Equal(0, User.Seen<CCalibrationVindexConfirmOptionsPopup>());
            Assert.Null(sensor.SetId);
            Assert.Equal(EPositionFace.One, sensor.Face);
        }

        // ------------------------------------------------------------ TOOLKIT

        /// <summary>
        /// Loads the toolkit as the main controller does, for a sensor 5 m in front of an upright wall, runs the test
        /// on it and closes it again.
        /// </summary>
        private void WithToolkit(Action<CToolkitController, CFakeSensor, CPointFinderInterface> p_Test)
        {
            CFakeSensor wall = CFakeSensor.Wall(5.0);
            CPointFinderInterface pointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", wall.Sensor);
            pointFinder.InitInstance();
            CToolkitController controller = new CToolkitController();
            try
            {
                controller.Sensor = wall.Sensor;
                controller.PointFinder = pointFinder;
                controller.CommonSliderValues = new CCommonSliderValues();
                controller.SpecialControllerManager = _SpecialControllers;
                p_Test(controller, wall, pointFinder);
            }
            finally
            {
                controller.ExitInstance();
                pointFinder.ExitInstance();
            }
        }

        private static CResult Result(CToolkitController p_Controller, string p_ResultId)
        {
            return p_Controller.Results.Single(r => r.ResultID == p_ResultId).Result;
        }

        [Fact]
        public void MeterMarkIsFoundOnTheWallAtTheDesiredHeight()
        {
            WithToolkit((controller, wall, pointFinder) =>
            {
                pointFinder.Startup().Synchronize(2000);
                // reference at 1.000 m, meter mark wanted at 2.500 m
                User.DataAnswers.Enqueue("1.000");
                User.DataAnswers.Enqueue("2.500");

                Press(controller, 3);
                ISpecialController meterMark = _SpecialControllers.GetControllerWaitingForMeasurement();
                Assert.Equal(CMeterMarkController.NAME, meterMark.Name);

                // the reference: straight ahead, level, on the wall 5 m away
                Assert.True(meterMark.ProcessDistMeasurement(null, Dist(0.0, Math.PI / 2, 5.0), null));
                Assert.True(meterMark.IsWaitingForMeasurement);
                // where the mark is wanted: 0.3 rad to the right, level
                Assert.True(meterMark.ProcessDistMeasurement(null, Dist(0.3, Math.PI / 2, 5.0 / Math.Cos(0.3)), null));

                WaitFor(() => meterMark.IsReady);
                Drain(controller);
                Assert.Equal(2.5, Result(controller, "HEIGHT").Value, 3);
                Assert.Equal(1.5, Result(controller, "DISTVERT").Value, 3);
                // the laser points at the mark: 1.5 m above the reference, in the direction aimed at
                CModelPoint mark = new CModelPoint(((CMeterMarkController)meterMark).ActivePoint);
                Assert.Equal(1.5, mark.H, 3);
                Assert.Equal(5.0 * Math.Tan(0.3), mark.East, 3);
                Assert.Equal(5.0, mark.North, 6);
                Assert.Equal(ELaserMode.Continuous, wall.LaserMode);
            });
        }

        [Fact]
        public void ARunningToolLocksTheToolkitAndDisablesTheOtherTools()
        {
            WithToolkit((controller, wall, pointFinder) =>
            {
                Assert.Equal(EApplicationLock.Unlocked, controller.IsLocked);

                // plumbing waits for the point to plumb
                Press(controller, 0);
                CAppTool[] tools = controller.GetAppTools();
                Assert.True(tools[0].Locked);
                Assert.Equal(new[] { false, false, false, false, false }, tools.Skip(1).Take(5).Select(t => t.Enabled));
                Assert.Equal(EApplicationLock.LockedByOperation, controller.IsLocked);
                Assert.Equal(EViewfinderControlConfiguration.ToolKit, controller.ViewfinderControlConfiguration);

                // pressed again: reset, every tool free
                Press(controller, 0);
                Assert.False(tools[0].Locked);
                Assert.True(tools.Take(6).All(t => t.Enabled));
                Assert.Equal(EApplicationLock.Unlocked, controller.IsLocked);
            });
        }

        // ------------------------------------------------------------ fakes

        /// <summary>
        /// A sensor with a vertical index error: face 1 reads V + i, face 2 reads 2 PI - V + i (raw); it
        /// computes a new index as the old one plus half the excess of the two readings over 2 PI.
        /// </summary>
        private class CTheodolite : RealProxy
        {
            private readonly double _V;
            private readonly double _IndexError;
            private readonly double _FactoryIndex;
            private readonly double _Index;
            public EPositionFace Face = EPositionFace.One;
            public double[] CalcHeightIndexArgs;
            public EDataIdentifier? SetId;
            public object SetValue;
            public ESensorSubsystem? Saved;
            // the command (method name) that fails while the sensor is in face 2
            public string FailsInFace2;

            public CTheodolite(double p_V, double p_IndexError, double p_FactoryIndex, double p_Index) : base(typeof(CSensorInterface))
            {
                _V = p_V;
                _IndexError = p_IndexError;
                _FactoryIndex = p_FactoryIndex;
                _Index = p_Index;
            }

            public CSensorInterface Sensor
            {
                get { return (CSensorInterface)GetTransparentProxy(); }
            }

            public override IMessage Invoke(IMessage p_Message)
            {
                IMethodCallMessage call = (IMethodCallMessage)p_Message;
                object[] args = call.Args;
                object result;
                if (call.MethodName == FailsInFace2 && Face == EPositionFace.Two)
                {
                    return new ReturnMessage(Respond(new CResponse(ECommand.Invalid, 1)), null, 0, call.LogicalCallContext, call);
                }
                switch (call.MethodName)
                {
                    case "get_SensorData":
                        result = new CFakeSensor().Sensor.SensorData;
                        break;
                    case "MeasureRawAngle":
                        double rawV = (Face == EPositionFace.One ? _V : 2 * Math.PI - _V) + _IndexError;
                        result = Respond(ECommand.MeasureRawAngle, new CSensorRawDirection(0.0, rawV));
                        break;
                    case "ChangeFace":
                        Face = Face == EPositionFace.One ? EPositionFace.Two : EPositionFace.One;
                        result = Respond(ECommand.ChangeFace, null);
                        break;
                    case "GetValue":
                        EDataIdentifier id = (EDataIdentifier)args[0];
                        Assert.Contains(id, new[] { EDataIdentifier.VInd, EDataIdentifier.VIndTk });
                        result = Respond(ECommand.GetValue, id == EDataIdentifier.VInd ? _FactoryIndex : _Index);
                        break;
                    case "CalcHeightIndex":
                        CalcHeightIndexArgs = new[] { (double)args[0], (double)args[1], (double)args[2] };
                        result = Respond(ECommand.CalcHeightIndex, (double)args[2] + ((double)args[0] + (double)args[1] - 2 * Math.PI) / 2);
                        break;
                    case "SetValue":
                        SetId = (EDataIdentifier)args[0];
                        SetValue = args[1];
                        result = Respond(ECommand.SetValue, null);
                        break;
                    case "SaveUserCalibration":
                        Saved = (ESensorSubsystem)args[0];
                        result = Respond(ECommand.SaveUserCalibration, null);
                        break;
                    default:
                        throw new NotSupportedException(call.MethodName);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
