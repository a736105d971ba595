/*
 * Runs command lines against the sensor simulator and checks the answers both as raw text and as
 * the client's parser translates them. Each test gets a new CSimSensorImplementation, with motion
 * delay switched off in the constructor and restored in Dispose. Execute parses a command line
 * with the simulator's command factory and runs it on that sensor; Translate parses the resulting
 * answer. Two tests start a full CSimSensorFactory on free ports and talk to it over TCP and UDP
 * at the host's address, terminating it in a finally block. The xunit collection keeps these tests
 * from running in parallel with other classes in the same collection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.CommandInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.Simulator;
using log4net;
using Xunit;
using static CyleNor.Tests.TestSupport;
using CmdID = CyleNor.Sensor.CommandInterface.ID;

namespace CyleNor.Tests
{
    /// <summary>
    /// The sensor simulator (CyleNor.Sensor.Simulator) answers the sensor protocol the way the client
    /// (CyleNor.Sensor.CommandInterface, CyleNor.Sensor.SystemInterface) reads it.
    /// </summary>
    [Collection("CyleNor singletons")]
    public class SimulatorTests : CTestEnvironment
    {
        /// <summary>
        /// This saves the static DelayMotion value so that Dispose can restore it for other tests.
        /// </summary>
        private readonly bool _DelayMotion;
        private readonly CSimSensorImplementation _Sensor;

        public SimulatorTests() : base(ETestSetup.Configuration)
        {
            // motions of the simulated axes take no time
            _DelayMotion = CSimSensorFactory.DelayMotion;
            CSimSensorFactory.DelayMotion = false;
            // xunit creates a new class instance for each test, so moved axes, the face and a set
            // pin do not carry over between tests.
            _Sensor = new CSimSensorImplementation(new CSimSensorInterface("CyleNor.Sensor.Simulator", "192.0.2.9:5000"));
        }

        public override void Dispose()
        {
            CSimSensorFactory.DelayMotion = _DelayMotion;
            base.Dispose();
        }

        /// <summary>
        /// A command line as the simulator's command channel reads it, executed on the simulated sensor.
        /// </summary>
        private string Execute(string p_Command)
        {
            CParser parser = new CParser(new CSimCommandFactory());
            CCmd command = (CCmd)parser.Translate(p_Command);
            // Payload is the answer line the simulator would send back for the command.
            return command.Execute(_Sensor).Payload;
        }

        /// <summary>
        /// An answer as the client's command interpreter translates it.
        /// </summary>
        private static CResponse Translate(string p_Answer)
        {
            return (CResponse)new CParser(new CSimCommandFactory()).Translate(p_Answer);
        }

        [Fact]
        public void QueriesAreAnsweredWithTheIdentifiersAndValuesTheClientReads()
        {
            // a value by its identifier
            Assert.Equal("get: 12:-1", Execute("get 12"));
            Assert.Equal("get: 2:" + CConfiguration.Instance.SystemSettings.TcpCmdPort, Execute("get 2"));
            CResponse response = Translate(Execute("get 12"));
            Assert.False(response.IsError);
            Assert.Equal(-1, (int)response.Result);

            // the raw angles: Hz raw 25 and V raw 26
            string answer = Execute("mra");
            Assert.StartsWith("mra: 25:", answer);
            Assert.Contains(" 26:", answer);
            CSensorRawDirection raw = (CSensorRawDirection)Translate(answer).Result;
            Assert.Equal(0.0, raw.RawHz, 6);
            Assert.Equal(Math.PI / 2.0, raw.RawV, 6);

            // the battery
            CSensorBatteryState state = (CSensorBatteryState)Translate(Execute("gb")).Result;
            // A fresh simulator reports a battery voltage of 24 V and a charging level of 6.
            Assert.Equal(24.0, state.Voltage, 6);
            Assert.Equal(6, state.ChargingLevel);
        }

        [Fact]
        public void PositionAbsoluteMovesTheAxesTheNextMeasurementShowsItAndTheForbiddenVRangeIsAnError()
        {
            // the angles: Hz 21, V 22, NiHz 23, NiV 24 and the compensator state 75
            string answer = Execute("ma");
            Assert.StartsWith("ma: 21:", answer);
            // The text after "ma: " (four characters) is split into pairs, and the id before each
            // colon must come in this order.
            Assert.Equal(new[] { "21", "22", "23", "24", "75" },
                answer.Substring(4).Split(' ').Select(p_Pair => p_Pair.Split(':')[0]).ToArray());
            CSensorDirection direction = (CSensorDirection)Translate(answer).Result;
            Assert.Equal(0.0, direction.Hz, 6);
            Assert.Equal(Math.PI / 2.0, direction.V, 6);
            Assert.Equal(0.0, direction.NiHz, 6);
            Assert.Equal(Math.PI / 2.0, direction.NiV, 6);

            // After the move is acknowledged, the next ma reports the new Hz and V, and mp reports
            // the same Hz with a distance of 10.
            Assert.Equal("pa: !", Execute("pa 21:1.000000e+000 22:1.500000e+000"));

            direction = (CSensorDirection)Translate(Execute("ma")).Result;
            Assert.Equal(1.0, direction.Hz, 6);
            Assert.Equal(1.5, direction.V, 6);

            CSensorPoint point = (CSensorPoint)Translate(Execute("mp")).Result;
            Assert.Equal(1.0, point.Hz, 6);
            Assert.Equal(10.0, point.Dist, 6);

            // V between 135 and 225 degrees cannot be reached: ESensorError.VOutOfRange 3153
            CResponse response = Translate(Execute("pa 21:1.000000e+000 22:3.141593e+000"));
            Assert.True(response.IsError);
            Assert.Equal(ESensorError.VOutOfRange, response.ErrorCode);
        }

        [Fact]
        public void ChangeFaceTurnsTheSensorIntoFaceTwo()
        {
            // The simulator starts in face 1, and cf switches it to face 2.
            Assert.Equal("gf: 40:1", Execute("gf"));
            Assert.Equal("cf: !", Execute("cf"));
            Assert.Equal("gf: 40:2", Execute("gf"));
            Assert.Equal(EPositionFace.Two, (EPositionFace)Translate(Execute("gf")).Result);
        }

        [Fact]
        public void PinStatusFollowsTheSetPin()
        {
            // The pin status is 0 before a pin is set and 3 after "pin s 1234". Clearing with the
            // right pin is acknowledged, while a wrong pin throws from Execute instead of
            // producing an error answer.
            Assert.Equal(0, (int)Translate(Execute("pin x")).Result);
            Assert.Equal("pin: !", Execute("pin s 1234"));
            Assert.Equal("pin: 602:3", Execute("pin x"));
            Assert.Equal("pin: !", Execute("pin c 1234"));
            CExceptionCommandInterface error = Assert.Throws<CExceptionCommandInterface>(() => Execute("pin c 1111"));
            Assert.Equal(CmdID.IdeInvalidParameterValue, error.ExceptionID);
        }

        [Fact]
        public void HeightIndexIsHalfTheExcessOfBothFacesOverTheFullCircle()
        {
            // V face one 1.5, face two 2 PI - 1.5 + 2 * 0.0002: index error 0.0002 on top of the index 0.001
            string command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "ci 26:{0:e} 86:{1:e} 1000:{2:e}",
                1.5, 2.0 * Math.PI - 1.5 + 0.0004, 0.001);
            CResponse response = Translate(Execute(command));
            Assert.False(response.IsError);
            Assert.Equal(0.0012, (double)response.Result, 5);
        }

        /// <summary>
        /// The simulator's server on its command port: connections from 127.0.0.1 are the listener's own
        /// shutdown channel, so the client connects to the host's own address.
        /// </summary>
        [Fact]
        public void ServerAnswersCommandsAndErrorsOnItsCommandPort()
        {
            IPAddress host = HostAddress();
            Assert.NotNull(host);

            // ports[0] is the command port and ports[1] the event port.
            int[] ports = FreePorts(2);
            CSimSensorFactory factory = new CSimSensorFactory("SimulatorTests", ports, LogManager.GetLogger("SimulatorTests"), null);
            factory.Start();
            try
            {
                using (Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // The receive timeout makes Ask fail after 10 seconds instead of hanging if no
                    // answer comes.
                    client.ReceiveTimeout = 10000;
                    client.Connect(new IPEndPoint(host, ports[0]));

                    Assert.Equal("a: !", Ask(client, "a"));
                    Assert.Equal("get: 12:-1", Ask(client, "get 12"));
                    // An unknown command goes back over the socket as an "@E" answer carrying the
                    // numeric exception ID; nothing is thrown on the client side.
                    Assert.Equal("xyz: @E" + CmdID.IdeCommandUnsupported, Ask(client, "xyz"));
                    // Only the Hz pair is sent, and the following ma shows Hz 1.0.
                    Assert.Equal("pa: !", Ask(client, "pa 21:1.000000e+000"));
                    CSensorDirection direction = (CSensorDirection)Translate(Ask(client, "ma")).Result;
                    Assert.Equal(1.0, direction.Hz, 6);
                }
            }
            finally
            {
                // Terminate runs even when an assertion fails, so the factory's ports are released
                // for later tests.
                factory.Terminate();
            }
        }

        [Fact]
        public void HzIsTheAxisPositionAndTheWlanChannelTheOneLastSet()
        {
            Execute("pa 21:1.000000e+000 22:1.500000e+000");
            // get 21 reads the Hz axis position that pa has just set.
            Assert.Equal(1.0, (double)Translate(Execute("get 21")).Result, 6);
            // The WLAN channel starts at the configured value, and after "set 101:11" get 101
            // returns 11.
            Assert.Equal(CConfiguration.Instance.SystemSettings.WlanChannel, (int)Translate(Execute("get 101")).Result);
            Assert.Equal("set: !", Execute("set 101:11"));
            Assert.Equal("get: 101:11", Execute("get 101"));
        }

        /// <summary>
        /// One client after the other: the first one's session ends when it closes its channels, so the next one gets
        /// its own, and the live image has the size whose centre (320, 240) the image server announces.
        /// </summary>
        [Fact]
        public void ClientsInTurnGetASessionAndLiveImagesOfTheAnnouncedSize()
        {
            IPAddress host = HostAddress();
            int[] ports = FreePorts(2);
            // The UDP command port is set to the TCP command port number before the factory
            // starts, and the image request below is sent to that same number over UDP.
            CConfiguration.Instance.SystemSettings.UdpCmdPort = ports[0];
            CSimSensorFactory factory = new CSimSensorFactory("SimulatorTests", ports, LogManager.GetLogger("SimulatorTests"), null);
            factory.Start();
            try
            {
                // Each round disposes its three sockets before the next round connects, so the
                // second client connects only after the first has closed its channels.
                for (int client = 0; client < 2; client++)
                {
                    using (Socket command = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    using (Socket events = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                    using (UdpClient image = new UdpClient())
                    {
                        command.ReceiveTimeout = image.Client.ReceiveTimeout = 10000;
                        command.Connect(new IPEndPoint(host, ports[0]));
                        // "im R" is sent before the image request, and the server must acknowledge
                        // it.
                        Assert.Equal("im: !", Ask(command, "im R"));
                        events.Connect(new IPEndPoint(host, ports[1]));
                        image.Send(new[] { (byte)'I' }, 1, new IPEndPoint(host, ports[0]));
                        IPEndPoint sender = null;
                        byte[] answer = image.Receive(ref sender);
                        // The first 64 bytes are the header, and the remaining bytes must decode
                        // as a 640x480 picture.
                        using (System.Drawing.Image picture = System.Drawing.Image.FromStream(new System.IO.MemoryStream(answer, 64, answer.Length - 64)))
                        {
                            Assert.Equal(new System.Drawing.Size(640, 480), picture.Size);
                        }
                    }
                }
            }
            finally
            {
                factory.Terminate();
            }
        }
    }
}
