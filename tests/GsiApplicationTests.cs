using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using CyleNor.Application.Common;
using CyleNor.Application.Gsi;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    /// <summary>
    /// The GSI application (CyleNor.Application.Gsi): GSI request lines, parsed as the GSI command interface
    /// (CyleNor.Gsi.CommandInterface) parses them, handed to the command callback the GSI controller sets on the
    /// interface, handled against a sensor, and answered with the line the GSI sender writes back (GSI16).
    /// </summary>
    [Collection("CyleNor singletons")]
    public class GsiApplicationTests : CTestEnvironment
    {
        // a connected sensor, compensator on: it measures the shot it is given, or fails with ErrorCode
        private readonly CFakeSensor _Sensor = new CFakeSensor { LevelMode = ELevelMode.Enabled };
        private readonly CMeasurementFile _File = new CMeasurementFile("DISTO") { Name = "M0001" };
        private readonly CFakeGsiLine _Line = new CFakeGsiLine();
        private readonly CGsiController _Controller;

        /// <summary>
        /// The GSI command interface on the serial line to the GSI device, which Mono cannot open on a pseudo-terminal
        /// (see the README): it keeps the command callback and the answer line of the last response.
        /// </summary>
        private class CFakeGsiLine : RealProxy
        {
            public GsiCommandReceivedHandler CommandReceived;
            public string Answer;

            public CFakeGsiLine() : base(typeof(CGsiCommandInterface))
            {
            }

            public override IMessage Invoke(IMessage p_Message)
            {
                IMethodCallMessage call = (IMethodCallMessage)p_Message;
                SyncObject sent = null;
                if (call.MethodName == "set_CommandReceived")
                {
                    CommandReceived = (GsiCommandReceivedHandler)call.Args[0];
                }
                else if (call.MethodName == "SendResponse")
                {
                    Answer = new CGsiResponseBuilder(EGsiFormat.GSI16).CreateResponse((CGsiResponse)call.Args[0]).Payload;
                    sent = new SyncObject();
                    sent.SignalCompletion();
                }
                return new ReturnMessage(sent, null, 0, call.LogicalCallContext, call);
            }
        }

        public GsiApplicationTests() : base(ETestSetup.Configuration | ETestSetup.Dispatcher)
        {
            // the user at the screen: lets every popup and application message pass
            CDispatcher.Instance.MessageSend += (p_Message, p_Result) => p_Result.SignalCompletion(null);

            // as the main controller loads the application and the GSI view activates it
            _Controller = Load(new CGsiController(), _Sensor.Sensor, new CSpecialControllerManager(), _File);
            _Controller.GsiInterface = (CGsiCommandInterface)_Line.GetTransparentProxy();
            _Controller.Activate(true);
        }

        public override void Dispose()
        {
            _Controller.ExitInstance();
            base.Dispose();
        }

        /// <summary>One request line in, the GSI16 answer line out.</summary>
        private string Request(string p_Line)
        {
            _Line.CommandReceived((CGsiCommandInterface)_Line.GetTransparentProxy(), new CGsiParser().GetCommand(p_Line));
            return _Line.Answer;
        }

        [Fact]
        public void MeasuredGetAnswersAnglesAndSlopeDistanceOfTheSensorShot()
        {
            // Hz 90 deg, V 80 deg, 12.3456 m
            _Sensor.Shot = new CSensorPoint(Math.PI / 2, Math.PI * 80.0 / 180.0, 12.3456);

            string answer = Request("GET/M/WI21/WI22/WI31/WI87");

            // decimal degrees (unit 3) x 1e5, metres (unit 0) in mm; measured (input mode 0), compensator on (3);
            // no reflector: reflector height 0
            Assert.Equal("*21.303+0000000009000000 22.303+0000000008000000 31..00+0000000000012346 87...0+0000000000000000 ", answer);
            Assert.Equal(1, _Sensor.Measurements);
        }

        [Fact]
        public void DistanceUnitSetToFeetIsConfirmedAndTheNextWordIsInFeet()
        {
            _Sensor.Shot = new CSensorPoint(0.0, Math.PI / 2, 12.3456);
            Request("GET/M/WI31");

            Assert.Equal("?", Request("SET/41/1"));
            Assert.Equal(EUnitDistance.Foot, CConfiguration.Instance.UserSettings.UnitDistance);
            Assert.Equal("0041/0007", Request("CONF/41"));
            // immediate: the last shot again, 12.3456 m = 40.504 ft, unit 1, no new measurement
            Assert.Equal("*31..01+0000000000040504 ", Request("GET/I/WI31"));
            Assert.Equal(1, _Sensor.Measurements);
        }

        [Fact]
        public void StationEastingPutByKeyboardIsAnsweredAsManualInput()
        {
            Assert.Equal("?", Request("PUT/84...0+1500"));

            Assert.Equal(1.5, _File.CurrentSensorLocation.Location.East, 9);
            Assert.Equal("*84..10+0000000000001500 ", Request("GET/I/WI84"));
        }

        [Fact]
        public void FailedShotAndMissingDataAreAnsweredWithTheirErrorCodes()
        {
            // nothing measured yet: no data
            Assert.Equal("@E191", Request("GET/I/WI31"));

            // the distance meter fails (low signal): EDM error, and the validity word says so
            _Sensor.ErrorCode = 255;
            Assert.Equal("@E139", Request("GET/M/WI31"));
            Assert.Equal("0160/0000", Request("CONF/160"));
        }
    }
}
