using System;
using System.Collections.Generic;
using System.Reflection;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;
using CyleNor.Targeting.RoomScanEngine;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// Rules of CyleNor.Targeting.RoomScanEngine that need no sensor: where the room scan aims next
    /// and when a scan round is complete (scan plane horizontal, sensor at the origin, the scan
    /// runs counterclockwise seen from above). The engine's implementation class is internal, so it
    /// is reached by reflection. Measurement ids need the system settings.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class RoomScanEngineTests : CTestEnvironment
    {
        public RoomScanEngineTests() : base(ETestSetup.Configuration)
        {
        }

        private static readonly Type _ImplType = typeof(CRoomScanEngineInterface).Assembly
            .GetType("CyleNor.Targeting.RoomScanEngine.CRoomScanEngineImplementation", true);

        private static object CreateEngine(double p_SampleDistance, double[] p_Start, double[] p_End)
        {
            object impl = TestSupport.NewEngine(_ImplType);
            _ImplType.GetProperty("DesiredDistance").SetValue(impl, p_SampleDistance);
            _ImplType.GetProperty("StartPoint").SetValue(impl, new CPoint(new CModelPoint(p_Start[0], p_Start[1], 0)));
            _ImplType.GetProperty("LastValidPoint").SetValue(impl, new CPoint(new CModelPoint(p_Start[0], p_Start[1], 0)));
            if (p_End != null)
            {
                _ImplType.GetProperty("EndPoint").SetValue(impl, new CPoint(new CModelPoint(p_End[0], p_End[1], 0)));
            }
            return impl;
        }

        private static object Call(object p_Impl, string p_Method, params object[] p_Args)
        {
            try
            {
                return _ImplType.GetMethod(p_Method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(p_Impl, p_Args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private static bool IsScanFinished(object p_Impl, double p_AngleDegree, bool p_AddAngleAppx)
        {
            double a = p_AngleDegree * Math.PI / 180.0;
            // start point lies on the north axis; turn it counterclockwise by the angle
            CModelPoint last = new CModelPoint(-2.0 * Math.Sin(a), 2.0 * Math.Cos(a), 0.5);
            return (bool)Call(p_Impl, "IsScanFinished", last, p_AddAngleAppx);
        }

        [Fact]
        public void NextTarget_IsOneSampleDistanceAlongTheWallCounterclockwise()
        {
            // last point on the wall y = 2 straight north of the sensor, sample distance 0.25
            object impl = CreateEngine(0.25, new[] { 0.0, 2.0 }, null);
            CVector normal = (CVector)Call(impl, "GetSupposedNormal");
            CModelPoint target = (CModelPoint)Call(impl, "CalculateTarget", 0.25, normal);
            Assert.Equal(-0.25, target.East, 9);
            Assert.Equal(2.0, target.North, 9);
            Assert.Equal(0.0, target.H, 9);

            // a wall normal pointing away from the sensor would step clockwise: refused (10902)
            CExceptionTargetingRoomScan e = Assert.Throws<CExceptionTargetingRoomScan>(
                () => Call(impl, "CalculateTarget", 0.25, new CVector(0, 2, 0)));
            Assert.Equal(CyleNor.Targeting.RoomScanEngine.ID.IdeWrongDirection, e.ExceptionID);
        }

        [Fact]
        public void FullRound_IsFinishedWithinAboutOneSampleStepOfTheStart()
        {
            // no end point: the scan goes round the sensor; start 2 m north, sample distance 0.5
            object impl = CreateEngine(0.5, new[] { 0.0, 2.0 }, null);
            Assert.False(IsScanFinished(impl, 90.0, false));
            Assert.False(IsScanFinished(impl, 350.0, false));
            // atan(0.5 / 2) * 1.1 = 15.4 degrees are added when asked for
            Assert.True(IsScanFinished(impl, 350.0, true));
            Assert.False(IsScanFinished(impl, 340.0, true));
        }

        [Fact]
        public void SearchingTheEdge_TurnsTheSensorToTheTargetItCalculated()
        {
            // sensor at the origin, last point 2 m north on the wall y = 2 (normal towards the sensor), step 0.25
            CFakeSensor device = new CFakeSensor();
            object impl = Activator.CreateInstance(_ImplType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { null, device.Sensor }, null);
            CSensorLocation location = new CSensorLocation(new CModelPoint(0, 0, 0), 0.0);
            _ImplType.GetProperty("Plane").SetValue(impl, new CPlane(new CModelPoint(0, 0, 0), new CVector(0, 0, 1)));
            _ImplType.GetProperty("SensorOnPlane").SetValue(impl, new CModelPoint(0, 0, 0));
            _ImplType.GetProperty("LastValidPoint").SetValue(impl, new CPoint(new CModelPoint(0, 2, 0)));
            _ImplType.GetProperty("TargetedDistance").SetValue(impl, 0.25);
            _ImplType.GetProperty("CurrentSensorLocation").SetValue(impl, location);
            _ImplType.GetProperty("MeasurementFile").SetValue(impl, new CMeasurementFile("ROOMSCAN") { CurrentSensorLocation = location });
            BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            _ImplType.GetField("_IterationPoints", field).SetValue(impl, new List<CIterationPoint>());
            _ImplType.GetField("_TrackedPlane", field).SetValue(impl, new CPlane(new CModelPoint(0, 2, 0), new CVector(0, -1, 0)));
            // the engine's state machine with its actions, as InitInstance makes it (without its thread)
            StateMachineEngine engine = (StateMachineEngine)Activator.CreateInstance(_ImplType.Assembly.GetType("CyleNor.Targeting.RoomScanEngine.CRoomScanEngineStateMachineEngine", true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { impl }, null);
            engine.Create();
            typeof(StateMachineContext).GetField("_StateMachineEngine", field).SetValue(impl, engine);
            State state = (State)Activator.CreateInstance(_ImplType.Assembly.GetType("CyleNor.Targeting.RoomScanEngine.CStateSECalculatingTarget", true), true);

            state.Do((StateMachineContext)impl, null);

            // one step west along the wall: the sensor turns to (-0.25, 2, 0)
            CSensorPoint target = new CSensorPoint(new CModelPoint(-0.25, 2.0, 0.0), location);
            Assert.Equal(1, device.Moves);
            Assert.Equal(target.Hz, device.Direction.Hz, 9);
            Assert.Equal(target.V, device.Direction.V, 9);
        }

        [Fact]
        public void ScanWithEndPoint_IsFinishedOnceTheEndAngleIsPassed()
        {
            // end point west of the sensor: a quarter round counterclockwise from the start
            object impl = CreateEngine(0.1, new[] { 0.0, 2.0 }, new[] { -3.0, 0.0 });
            Assert.False(IsScanFinished(impl, 80.0, false));
            Assert.True(IsScanFinished(impl, 91.0, false));
        }
    }
}
