/*
 * Tests the line-based command protocol from both ends. The first test makes a loopback TCP
 * listener play the sensor and connects a CCommandInterpreter to it through a CConnector. For each
 * command, it reads the line the interpreter writes and checks its exact text, then parses that
 * line with the sensor-side CParser built on CSimCommandFactory. It then writes an answer back and
 * has the interpreter translate it. The other tests feed lines straight into CParser: sensor-side
 * command lines with letter parameters, answers that become typed results, and error answers or
 * malformed lines that become error responses or CExceptionCommandInterface with a specific ID.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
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
    public class SensorProtocolTests : CTestEnvironment
    {
        public SensorProtocolTests() : base(ETestSetup.None)
        {
        }

        /// <summary>
        /// Plays the sensor's side of one exchange: it writes the answer line and waits up to 5000
        /// ms on the sync object returned by the interpreter call that sent the command. It then
        /// lets the interpreter translate what arrived. Send must come first, because the wait has
        /// nothing to receive until the answer is on the socket.
        /// </summary>
        private static CResponse Answer(CCommandInterpreter p_Interpreter, SyncObject<CMessage> p_Sync, Socket p_Sensor, string p_Response)
        {
            Send(p_Sensor, p_Response);
            p_Sync.Synchronize(5000);
            return p_Interpreter.Translate(p_Sync);
        }

        [Fact]
        public void ClientCommandsAreWrittenAsTheSensorReadsThemAndItsAnswersAreTranslated()
        {
            // The caller's culture is saved here and restored in the finally block, even if an
            // assertion fails, so the thread is left as it was found.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture keeps the decimal point in written and parsed numbers such as
            // 1.500000e+000 independent of the machine's settings.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Port 0 lets the operating system choose a free port; the chosen port is read back
            // from LocalEndpoint before connecting.
            TcpListener sensor = new TcpListener(IPAddress.Loopback, 0);
            sensor.Start();
            CConnector connector = new CConnector();
            try
            {
                int port = ((IPEndPoint)sensor.LocalEndpoint).Port;
                // The connection name "cmd" is the same name given to the interpreter below, which
                // is how the interpreter finds this connection in the connector.
                SyncObject connect = connector.CreateConnection("cmd", AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, "127.0.0.1", port);
                // AcceptSocket blocks until the connector's connection arrives, and only then does
                // the test wait on the connector's sync object.
                using (Socket sensorSide = sensor.AcceptSocket())
                {
                    connect.Synchronize(5000);
                    CCommandInterpreter interpreter = new CCommandInterpreter(LogManager.GetLogger("test"), "cmd", connector, null);
                    CParser sensorParser = new CParser(new CSimCommandFactory());

                    // both axes, incline corrected angles: ids 21 (Hz) and 22 (V)
                    SyncObject<CMessage> sync = interpreter.PositionAbsolute(1.5, 1.0, EPositionAngle.Corrected);
                    // Angles go out as the id of the axis and angle type, a colon, and a value
                    // with a six-digit mantissa and a three-digit exponent, e.g. 1.5 becomes
                    // 1.500000e+000.
                    string line = ReadLine(sensorSide);
                    Assert.Equal("pa 21:1.500000e+000 22:1.000000e+000", line);
                    // Parsing the written line with the sensor-side parser checks that the sensor
                    // reads back the same angle type and the same angle for each axis.
                    CCmdPositionAbsolute pa = (CCmdPositionAbsolute)sensorParser.Translate(line);
                    Assert.Equal(ECommand.PositionAbsolute, pa.Command);
                    Assert.Equal(EPositionAngle.Corrected, pa.AngleType);
                    Assert.Equal(1.5, pa.AnglesToMove[EPositionAxis.Horizontal]);
                    Assert.Equal(1.0, pa.AnglesToMove[EPositionAxis.Vertical]);
                    // An answer made of the command keyword, a colon and "!" carries no values and
                    // translates to a non-error response for that command.
                    CResponse response = Answer(interpreter, sync, sensorSide, "pa: !");
                    Assert.Equal(ECommand.PositionAbsolute, response.Command);
                    Assert.False(response.IsError);

                    // one axis, not incline corrected angle: id 24 (NiV); the sensor refuses the target
                    sync = interpreter.PositionRelative(EPositionAxis.Vertical, -0.25, EPositionAngle.NotCorrected);
                    line = ReadLine(sensorSide);
                    // A negative value keeps its sign and the exponent shifts down, so -0.25 is
                    // written as -2.500000e-001 under id 24.
                    Assert.Equal("pr 24:-2.500000e-001", line);
                    CCmdPositionRelative pr = (CCmdPositionRelative)sensorParser.Translate(line);
                    Assert.Equal(EPositionAngle.NotCorrected, pr.AngleType);
                    // Only the axis that was sent appears in AxesToMove, so a one-axis command
                    // yields a one-element list.
                    Assert.Equal(new List<EPositionAxis> { EPositionAxis.Vertical }, pr.AxesToMove);
                    Assert.Equal(-0.25, pr.Angle(EPositionAxis.Vertical));
                    // "@E" followed by digits makes the response an error, and the digits become
                    // its ErrorCode, compared here with the enum value.
                    response = Answer(interpreter, sync, sensorSide, "pr: @E3153");
                    Assert.True(response.IsError);
                    Assert.Equal(ESensorError.VOutOfRange, response.ErrorCode);

                    // the level mode goes out as its protocol letter
                    sync = interpreter.SetLevelMode(ELevelMode.Calibrate);
                    Assert.Equal("lm C", ReadLine(sensorSide));
                    Assert.False(Answer(interpreter, sync, sensorSide, "lm: !").IsError);

                    // axis letter and velocity
                    sync = interpreter.SetPositionVelocity(EPositionAxis.Horizontal, 50);
                    line = ReadLine(sensorSide);
                    // The velocity is written as a plain integer after the axis letter, without
                    // the exponent format used for angles.
                    Assert.Equal("pv H 50", line);
                    CCmdSetPositionVelocity pv = (CCmdSetPositionVelocity)sensorParser.Translate(line);
                    Assert.Equal(EPositionAxis.Horizontal, pv.Axis);
                    Assert.Equal(50, pv.Velocity);
                    // The answer is not checked, but it is still sent so that this command's
                    // exchange completes before the next command goes out.
                    Answer(interpreter, sync, sensorSide, "pv: !");

                    // a value is asked for by its identifier number and read back typed
                    sync = interpreter.GetValue(EDataIdentifier.SN);
                    // GetValue writes the identifier as its number; the answer repeats that number
                    // before the colon, and the value comes back boxed as an int.
                    Assert.Equal("get 12", ReadLine(sensorSide));
                    response = Answer(interpreter, sync, sensorSide, "get: 12:4711");
                    Assert.Equal(ECommand.GetValue, response.Command);
                    Assert.Equal(4711, (int)response.Result);

                    // Abort is called while the sensor socket is still open, before the finally
                    // block disposes the connector and stops the listener.
                    interpreter.Abort();
                }
            }
            finally
            {
                connector.Dispose();
                sensor.Stop();
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SensorSideParsesAxisResolutionAndModeLetters()
        {
            // With a command factory, lines without a colon after the keyword are turned into
            // sensor-side command objects.
            CParser parser = new CParser(new CSimCommandFactory());

            // Each single letter selects an enum value: B for both axes, V for the view finder
            // resolution, and R for the enabled live image mode.
            CCmdPositionGo go = (CCmdPositionGo)parser.Translate("pg B");
            Assert.Equal(EPositionAxis.Both, go.Axis);
            Assert.Equal(ECommand.PositionGo, go.Command);

            CCmdImageSnap snap = (CCmdImageSnap)parser.Translate("is V");
            Assert.Equal(EImageResolution.ViewFinder, snap.ImageResolution);

            CCmdSetImageMode mode = (CCmdSetImageMode)parser.Translate("im R");
            Assert.Equal(EImageMode.LiveImageEnabled, mode.ImageMode);
        }

        [Fact]
        public void ResponseValuesAreReadIntoTheirDataIdentifiers()
        {
            // The parser is built without a command factory; every line in this test is an answer,
            // with a colon after the keyword.
            CParser parser = new CParser(null);

            // as the simulator answers ma/mp: Hz 21, V 22, NiHz 23, NiV 24, Dist 31, compensator state 75
            CResponse ma = (CResponse)parser.Translate("ma: 21:1.570796e+000 22:7.853982e-001 23:1.570800e+000 24:7.854000e-001 75:1");
            Assert.Equal(ECommand.MeasureAngle, ma.Command);
            CSensorDirection direction = (CSensorDirection)ma.Result;
            // The third argument is the number of decimal places compared, matching the six or
            // seven digits the value text carries.
            Assert.Equal(1.570796, direction.Hz, 6);
            Assert.Equal(0.7853982, direction.V, 7);
            Assert.Equal(1.5708, direction.NiHz, 6);
            Assert.Equal(0.7854, direction.NiV, 6);
            Assert.Equal(1, direction.CompensatorState);

            // The mp answer adds id 31 for the distance, so 1.234500e+001 becomes Dist 12.345.
            CSensorPoint point = (CSensorPoint)((CResponse)parser.Translate("mp: 21:1.000000e+000 22:2.000000e+000 23:1.000000e+000 24:2.000000e+000 31:1.234500e+001 75:5")).Result;
            Assert.Equal(12.345, point.Dist, 6);
            Assert.Equal(5, point.CompensatorState);

            CSensorIncline incline = (CSensorIncline)((CResponse)parser.Translate("mi: 70:1.000000e-003 71:-2.000000e-003 72:3.000000e-003 75:1")).Result;
            Assert.Equal(0.001, incline.IHz, 9);
            Assert.Equal(-0.002, incline.ILen, 9);
            Assert.Equal(0.003, incline.ICross, 9);

            CSensorRawDirection raw = (CSensorRawDirection)((CResponse)parser.Translate("mra: 25:3.000000e+000 26:4.000000e+000")).Result;
            Assert.Equal(3.0, raw.RawHz);
            Assert.Equal(4.0, raw.RawV);

            CSensorTemperatures temperatures = (CSensorTemperatures)((CResponse)parser.Translate("gt: 51:1.900000e+001 52:2.000000e+001 53:2.100000e+001")).Result;
            Assert.Equal(19.0, temperatures.HzSensor);
            Assert.Equal(20.0, temperatures.VSensor);
            Assert.Equal(21.0, temperatures.EdmSensor);

            CSensorBatteryState battery = (CSensorBatteryState)((CResponse)parser.Translate("gb: 55:1.800000e+001 56:6")).Result;
            Assert.Equal(18.0, battery.Voltage);
            Assert.Equal(6, battery.ChargingLevel);

            // Motor states come back as a list in id order, 521 then 522, with 1 read as Moving
            // and 0 as Stopped.
            List<EAxisState> motors = (List<EAxisState>)((CResponse)parser.Translate("gms: 521:1 522:0")).Result;
            Assert.Equal(new List<EAxisState> { EAxisState.Moving, EAxisState.Stopped }, motors);

            Assert.Equal(EPositionFace.Two, ((CResponse)parser.Translate("gf: 40:2")).Result);
            // A '#' after the colon marks a text value, returned as a string; without it, id 8 is
            // read as a double.
            Assert.Equal("127.0.0.1", ((CResponse)parser.Translate("get: 1:#127.0.0.1")).Result);
            Assert.Equal(1234.5, (double)((CResponse)parser.Translate("get: 8:1.234500e+003")).Result);

            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xD9 };
            // Ids 210 and 211 give the crosshair point, and the Base64 text after "201:#" is
            // decoded back into the same four bytes.
            CSnapImage image = (CSnapImage)((CResponse)parser.Translate("is: 210:320 211:240 201:#" + Convert.ToBase64String(jpeg))).Result;
            Assert.Equal(new Point(320, 240), image.Crosshair);
            Assert.Equal(jpeg, image.Data);

            CResponse ok = (CResponse)parser.Translate("cf: !");
            Assert.Equal(ECommand.ChangeFace, ok.Command);
            Assert.False(ok.IsError);
        }

        [Fact]
        public void ErrorAnswersAndMalformedLinesAreReported()
        {
            CParser parser = new CParser(new CSimCommandFactory());

            // the sensor's own error: no distance measured
            CResponse error = (CResponse)parser.Translate("mp: @E0101");
            Assert.Equal(ECommand.MeasurePolar, error.Command);
            Assert.True(error.IsError);
            Assert.Equal(101, error.ErrorCode);
            Assert.Null(error.Result);

            CExceptionCommandInterface e;
            // Each malformed line maps to its own exception ID: a stray '?' is a lexical error,
            // and a missing colon between id and value is a syntax error.
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("ma: 21:1.000000e+000 ?"));
            Assert.Equal(CmdID.IdeLexicalError, e.ExceptionID);
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("ma: 21 1.000000e+000"));
            Assert.Equal(CmdID.IdeSyntaxError, e.ExceptionID);
            // An unknown id, or values on an answer that takes none, is rejected while the line is
            // read rather than ignored.
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("ma: 999:1.000000e+000"));
            Assert.Equal(CmdID.IdeInvalidDataId, e.ExceptionID);
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("cf: 40:1"));
            Assert.Equal(CmdID.IdeCommandUnsupported, e.ExceptionID);
            // An unknown axis letter is a bad value, while a missing velocity or a third angle
            // pair on pa is a wrong parameter count.
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("pg X"));
            Assert.Equal(CmdID.IdeInvalidParameterValue, e.ExceptionID);
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("pv H"));
            Assert.Equal(CmdID.IdeInvalidParameterCount, e.ExceptionID);
            e = Assert.Throws<CExceptionCommandInterface>(() => parser.Translate("pa 21:1.000000e+000 22:2.000000e+000 23:3.000000e+000"));
            Assert.Equal(CmdID.IdeInvalidParameterCount, e.ExceptionID);
        }
    }
}
