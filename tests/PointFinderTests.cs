using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// The point finder subsystem, run against a sensor that stands 5 m in front of an upright wall.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class PointFinderTests : IDisposable
    {
        private readonly CWallSensor _Wall = new CWallSensor(5.0);
        private readonly CPointFinderInterface _PointFinder;

        // straight ahead, level: the point (East 0, North 5, H 0) on the wall
        private readonly CSensorPoint _BasePoint = new CSensorPoint(0.0, Math.PI / 2, 5.0);

        public PointFinderTests()
        {
            CExceptionManager.Create();
            CConfiguration.Create();
            _PointFinder = new CPointFinderInterface("CyleNor.Targeting.PointFinder", _Wall.Sensor);
            _PointFinder.InitInstance();
        }

        public void Dispose()
        {
            _PointFinder.ExitInstance();
            CConfiguration.Delete();
            CExceptionManager.Delete();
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

        /// <summary>
        /// A sensor (and its sensor data) in front of the upright wall North = p_WallNorth: it turns where it
        /// is told and measures where its beam meets the wall; its compensator is off.
        /// </summary>
        private class CWallSensor : RealProxy
        {
            private readonly double _WallNorth;
            private readonly CWallSensor _Owner;
            private CSensorDirection _Direction = new CSensorDirection(0.0, Math.PI / 2, 0.0, Math.PI / 2, 0);
            public int Moves;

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
                    case "get_LevelMode":
                        return ELevelMode.Disabled;
                    case "get_SensorDirection":
                        return _Direction;
                    case "PositionAbsolute":
                        Moves++;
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
