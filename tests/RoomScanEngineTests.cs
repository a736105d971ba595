using System;
using System.Reflection;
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
        public void ScanWithEndPoint_IsFinishedOnceTheEndAngleIsPassed()
        {
            // end point west of the sensor: a quarter round counterclockwise from the start
            object impl = CreateEngine(0.1, new[] { 0.0, 2.0 }, new[] { -3.0, 0.0 });
            Assert.False(IsScanFinished(impl, 80.0, false));
            Assert.True(IsScanFinished(impl, 91.0, false));
        }
    }
}
