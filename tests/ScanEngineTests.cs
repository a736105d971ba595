using System;
using System.Reflection;
using CyleNor.Core.GeoMath;
using CyleNor.Targeting.ScanEngine;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// Rules of CyleNor.Targeting.ScanEngine that need no sensor: the corner type the scan engine
    /// gives to the wall through the last two accepted points and the next point (scan plane
    /// horizontal, sensor at the origin, the scan runs counterclockwise seen from above).
    /// The engine's implementation class is internal, so it is reached by reflection.
    /// </summary>
    public class ScanEngineTests
    {
        private static ECornerType CornerType(double[] p_SecondLast, double[] p_Last, double[] p_New)
        {
            return CornerType(p_SecondLast == null ? null : new CModelPoint(p_SecondLast[0], p_SecondLast[1], 0),
                new CModelPoint(p_Last[0], p_Last[1], 0), new CModelPoint(p_New[0], p_New[1], 0));
        }

        private static ECornerType CornerType(CModelPoint p_SecondLast, CModelPoint p_Last, CModelPoint p_New)
        {
            Type implType = typeof(CScanEngineInterface).Assembly.GetType("CyleNor.Targeting.ScanEngine.CScanEngineImplementation", true);
            MethodInfo getCornerType = implType.GetMethod("GetCornerType", BindingFlags.Instance | BindingFlags.NonPublic);
            return (ECornerType)getCornerType.Invoke(TestSupport.NewEngine(implType), new object[] { p_SecondLast, p_Last, p_New });
        }

        [Fact]
        public void CornerType_StraightWallIsNoCornerARoomCornerIsInnerAndAWallTurningAwayBehindAnEdgeIsInnerShadow()
        {
            // wall y = 2, walked towards -x
            Assert.Equal(ECornerType.None, CornerType(new[] { 1.0, 2.0 }, new[] { -1.0, 2.0 }, new[] { -2.0, 2.0 }));
            // a bend of 1 degree is below the 3 degree limit
            double bend = Math.PI / 180.0;
            Assert.Equal(ECornerType.None, CornerType(new[] { 1.0, 2.0 }, new[] { -1.0, 2.0 }, new[] { -1.0 - Math.Cos(bend), 2.0 - Math.Sin(bend) }));
            // without a second last point there is no wall yet
            Assert.Equal(ECornerType.None, CornerType(null, new[] { 0.0, 2.0 }, new[] { -1.0, 2.0 }));

            // wall y = 2 walked towards -x up to the corner (-2, 2), the next wall x = -2 comes back towards the sensor
            Assert.Equal(ECornerType.Inner, CornerType(new[] { 1.0, 2.0 }, new[] { -2.0, 2.0 }, new[] { -2.0, 1.0 }));
            // past the edge (-2, 2) the next wall x = -2 runs away from the sensor, hidden by the wall y = 2
            Assert.Equal(ECornerType.InnerShadow, CornerType(new[] { 1.0, 2.0 }, new[] { -2.0, 2.0 }, new[] { -2.0, 3.0 }));
        }
    }
}
