using System;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Targeting.PointFinder;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The point finder subsystem, run against a sensor that stands 5 m in front of an upright wall.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class PointFinderTests : CTestEnvironment
    {
        private readonly CFakeSensor _Wall = CFakeSensor.Wall(5.0);
        private readonly CPointFinderInterface _PointFinder;

        // straight ahead, level: the point (East 0, North 5, H 0) on the wall
        private readonly CSensorPoint _BasePoint = new CSensorPoint(0.0, Math.PI / 2, 5.0);

        public PointFinderTests() : base(ETestSetup.Configuration)
        {
            _PointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", _Wall.Sensor);
            _PointFinder.InitInstance();
        }

        public override void Dispose()
        {
            _PointFinder.ExitInstance();
            base.Dispose();
        }

        [Fact]
        public void FindsThePointTwoMetresAlongTheWallAndOneMetreAboveTheBasePoint()
        {
            _PointFinder.Startup().Synchronize(2000);
            bool finished = false;
            _PointFinder.FindCompleting += p_Sender => finished = true;

            object result = _PointFinder.FindTargetPoint(_BasePoint, 2.0, 1.0).Synchronize(5000);

            CModelPoint found = new CModelPoint(Assert.IsType<CSensorPoint>(result));
            Assert.InRange(found.East, 2.0 - 0.0005, 2.0 + 0.0005);
            Assert.InRange(found.North, 5.0 - 1e-6, 5.0 + 1e-6);
            Assert.InRange(found.H, 1.0 - 0.0005, 1.0 + 0.0005);
            // on a plane wall: a first step by the initial offset, a second one onto the target, one step up
            Assert.Equal(3, _Wall.Moves);
            Assert.True(finished);
            Assert.Equal("CStateReady", _PointFinder.GetCurrentState());
        }

        [Fact]
        public void RefusesAFindWithoutDeltaOrBeforeStartupAndAnswersAStopWhenIdleWithACancel()
        {
            Assert.Throws<ArgumentException>(() => _PointFinder.FindTargetPoint(_BasePoint, 0.0, 0.0));
            Assert.Throws<ExceptionInvalidState>(() => _PointFinder.FindTargetPoint(_BasePoint, 0.0, 1.0).Synchronize(2000));

            _PointFinder.Startup().Synchronize(2000);
            Assert.IsType<CResultUserCancel>(_PointFinder.StopFind().Synchronize(2000));
            Assert.Equal(0, _Wall.Moves);
        }
    }
}
