/*
 * Tests the sensor's system interface: the live image object that splits UDP datagrams, the UDP
 * client that requests images, and the values and notifications of CSensorData. CLiveImage and
 * CUdpSender are found by name in the assembly that holds CSensorData and are created by
 * reflection, including non-public constructors. Datagram builds the header-plus-image layout that
 * is fed both directly to Set and by server threads on the loopback. The UDP tests wait on a
 * ManualResetEvent set from LiveImageChanged and always call Terminate on the sender in a finally
 * block.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using log4net;
using Xunit;

namespace CyleNor.Tests
{
    public class SensorSystemTests
    {
        /// <summary>
        /// This assembly handle is used to look up the CLiveImage and CUdpSender types by their
        /// full names.
        /// </summary>
        private static readonly Assembly SystemInterface = typeof(CSensorData).Assembly;

        // live image datagram: 64 byte header (Hz, V, NiHz, NiV as big-endian doubles, crosshair x, y and
        // orientation as big-endian shorts), then the image bytes
        private static byte[] Datagram(double p_Hz, double p_V, short p_X, short p_Y, short p_Orientation, byte[] p_Image)
        {
            // The four doubles take 32 bytes and the three shorts take 6, so bytes 38 to 63 stay
            // zero; a 5-byte image gives a 69-byte datagram.
            byte[] datagram = new byte[64 + p_Image.Length];
            int index = 0;
            // NiHz and NiV are written 0.001 above Hz and V so that a test can tell them apart,
            // e.g. Hz 1.25 gives NiHz 1.251.
            foreach (double value in new[] { p_Hz, p_V, p_Hz + 0.001, p_V + 0.001 })
            {
                byte[] bytes = BitConverter.GetBytes(value);
                // BitConverter uses the machine's byte order, so the bytes are reversed on
                // little-endian machines to produce the big-endian layout.
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                bytes.CopyTo(datagram, index);
                index += 8;
            }
            foreach (short value in new[] { p_X, p_Y, p_Orientation })
            {
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                bytes.CopyTo(datagram, index);
                index += 2;
            }
            p_Image.CopyTo(datagram, 64);
            return datagram;
        }

        private static ILiveImage NewLiveImage()
        {
            // The second argument, true, lets Activator use a non-public parameterless
            // constructor.
            return (ILiveImage)Activator.CreateInstance(SystemInterface.GetType("CyleNor.Sensor.SystemInterface.CLiveImage", true), true);
        }

        [Fact]
        public void LiveImageDatagramIsSplitIntoDirectionCrosshairAndImage()
        {
            ILiveImage image = NewLiveImage();
            CSensorDirection notified = null;
            image.LiveImageChanged += (p_Sender, p_Direction) => notified = p_Direction;

            // The length passed with the datagram, 69, is the 64-byte header plus the 5 image
            // bytes.
            image.Set(Datagram(1.25, 1.5, 320, 240, 1, new byte[] { 1, 2, 3, 4, 5 }), 69);

            CSensorDirection direction;
            Point crosshair;
            int orientation;
            byte[] blob;
            int size;
            image.Get(out direction, out crosshair, out orientation, out blob, out size);
            Assert.Equal(1.25, direction.Hz);
            Assert.Equal(1.5, direction.V);
            Assert.Equal(1.251, direction.NiHz, 9);
            Assert.Equal(new Point(320, 240), crosshair);
            Assert.Equal(1, orientation);
            // Size counts only the image bytes, and the blob may be longer, so only its first size
            // bytes are compared.
            Assert.Equal(5, size);
            byte[] received = new byte[size];
            Array.Copy(blob, received, size);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, received);
            Assert.NotNull(notified);
            Assert.Equal(1.5, notified.V);

            // a datagram shorter than the header is a bad datagram (10423) and leaves the image as it was
            ExceptionInvalidParameter bad = Assert.Throws<ExceptionInvalidParameter>(() => image.Set(new byte[10], 10));
            // A 10-byte datagram is shorter than the 64-byte header.
            Assert.Equal(CyleNor.Sensor.SystemInterface.ID.IdeUdpDatagram, bad.ExceptionID);
        }

        [Fact]
        public void UdpClientRequestsImagesAndFeedsTheLiveImage()
        {
            // a stand-in image server on the loopback answers each 'I' request with one datagram
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                byte[] request = null;
                // The server thread receives one request, records its bytes, and answers the
                // sender's endpoint with one datagram whose Hz is 0.5.
                Thread serverThread = new Thread(() =>
                {
                    IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                    request = server.Receive(ref client);
                    byte[] answer = Datagram(0.5, 1.0, 10, 20, 0, new byte[100]);
                    server.Send(answer, answer.Length, client);
                });
                // As a background thread, it cannot keep the test process alive if Receive never
                // returns.
                serverThread.IsBackground = true;
                serverThread.Start();

                ILiveImage image = NewLiveImage();
                ManualResetEvent changed = new ManualResetEvent(false);
                image.LiveImageChanged += (p_Sender, p_Direction) => changed.Set();

                Type senderType = SystemInterface.GetType("CyleNor.Sensor.SystemInterface.CUdpSender", true);
                // The arguments are a name, a logger, the live image to feed, the server host and
                // port, and two timing values.
                object sender = Activator.CreateInstance(senderType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "test.UdpSender", LogManager.GetLogger("test"), image, "127.0.0.1", port, 1000, 2000 }, null);
                senderType.GetMethod("Start", Type.EmptyTypes).Invoke(sender, null);
                try
                {
                    // Terminate runs in the finally block, so the sender is stopped even when the
                    // event does not come within 5 seconds.
                    Assert.True(changed.WaitOne(5000));
                }
                finally
                {
                    senderType.GetMethod("Terminate", Type.EmptyTypes).Invoke(sender, null);
                }
                // The request is read only after the event, and by then the server thread has
                // received it and sent its answer.
                Assert.Equal(new byte[] { (byte)'I' }, request);

                CSensorDirection direction;
                Point crosshair;
                int orientation;
                byte[] blob;
                int size;
                image.Get(out direction, out crosshair, out orientation, out blob, out size);
                Assert.Equal(0.5, direction.Hz);
                Assert.Equal(new Point(10, 20), crosshair);
                // The 100 zero bytes sent after the header arrive as an image size of 100.
                Assert.Equal(100, size);
            }
        }

        [Fact]
        public void UdpClientDropsAnImageThatArrivesAfterItsRequestTimedOut()
        {
            // the stand-in image server answers the first request only after the client's timeout (Hz 0.25),
            // every later request at once (Hz 0.5)
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)server.Client.LocalEndPoint).Port;
                // The first request is answered only after 1500 ms, with Hz 0.25; every later
                // request is answered at once with Hz 0.5. The catch ends the loop when the server
                // socket is disposed at the end of the test.
                Thread serverThread = new Thread(() =>
                {
                    try
                    {
                        IPEndPoint client = new IPEndPoint(IPAddress.Any, 0);
                        server.Receive(ref client);
                        Thread.Sleep(1500);
                        byte[] late = Datagram(0.25, 1.0, 10, 20, 0, new byte[100]);
                        server.Send(late, late.Length, client);
                        byte[] answer = Datagram(0.5, 1.0, 10, 20, 0, new byte[100]);
                        while (true)
                        {
                            server.Receive(ref client);
                            server.Send(answer, answer.Length, client);
                        }
                    }
                    catch (Exception)
                    {
                        // the server is closed at the end of the test
                    }
                });
                serverThread.IsBackground = true;
                serverThread.Start();

                ILiveImage image = NewLiveImage();
                CSensorDirection first = null;
                ManualResetEvent changed = new ManualResetEvent(false);
                // Only the first notification is kept and signalled, so later images cannot
                // overwrite the direction under test.
                image.LiveImageChanged += (p_Sender, p_Direction) => { if (first == null) { first = p_Direction; changed.Set(); } };

                Type senderType = SystemInterface.GetType("CyleNor.Sensor.SystemInterface.CUdpSender", true);
                object sender = Activator.CreateInstance(senderType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "test.UdpSender", LogManager.GetLogger("test"), image, "127.0.0.1", port, 100, 1000 }, null);
                senderType.GetMethod("Start", Type.EmptyTypes).Invoke(sender, null);
                try
                {
                    Assert.True(changed.WaitOne(5000));
                }
                finally
                {
                    senderType.GetMethod("Terminate", Type.EmptyTypes).Invoke(sender, null);
                }
                // the second request is answered with its own image, not with the late one of the first
                Assert.Equal(0.5, first.Hz);
            }
        }

        [Fact]
        public void SensorDirectionTakesCompensatorStateAndFaceFromSensorData()
        {
            // AxisData returns an interface, so it is cast to CAxisData to set the angle directly.
            CSensorData data = new CSensorData();
            ((CAxisData)data.AxisData(EPositionAxis.Horizontal)).Angle = 0.75;
            ((CAxisData)data.AxisData(EPositionAxis.Vertical)).Angle = 1.5;

            data.LevelMode = ELevelMode.Enabled;
            // The compensator state follows LevelMode: Enabled gives Dual here, and Disabled gives
            // Single.
            Assert.Equal((int)CSensorDirection.EInclinedMode.Dual, data.SensorDirection.CompensatorState);
            Assert.Equal(0.75, data.SensorDirection.Hz);
            // With V at 1.5, below pi, the telescope is in face One.
            Assert.Equal(EPositionFace.One, data.Face);

            data.LevelMode = ELevelMode.Disabled;
            Assert.Equal((int)CSensorDirection.EInclinedMode.Single, data.SensorDirection.CompensatorState);

            // V beyond 180 deg: telescope in the second face
            ((CAxisData)data.AxisData(EPositionAxis.Vertical)).Angle = 4.5;
            Assert.Equal(EPositionFace.Two, data.Face);
        }

        [Fact]
        public void SensorDataReportsStateChangesOnceAndKeepsWarningBitsOfEvents()
        {
            CSensorData data = new CSensorData();
            int notifications = 0;
            ESensorState last = ESensorState.Undefined;
            // Undefined states are not counted, so only real state changes add to the count.
            data.SensorDataChanged += (p_Sender, p_State) =>
            {
                if (p_State != ESensorState.Undefined)
                {
                    notifications++;
                    last = p_State;
                }
            };

            data.State = ESensorState.Ready;
            // Setting the same state again raises no second notification, so Ready, Ready,
            // OffLevel gives two.
            data.State = ESensorState.Ready;
            data.State = ESensorState.OffLevel;
            Assert.Equal(2, notifications);
            Assert.Equal(ESensorState.OffLevel, last);

            // "EvMsg: sW 1" sets the off-level warning, "EvMsg: cW 1" clears it again
            data.Set(new CSensorEventSystemMessage(ESystemMessage.Warning, 1, true).GetSystemWarning());
            data.Set(new CSensorEventSystemMessage(ESystemMessage.Warning, 2, true).GetSystemWarning());
            Assert.True(data.IsSet(ESystemWarning.OffLevel));
            // 6 is 2 + 4, which fits warning numbers 1 and 2 setting bit values 1 << 1 and 1 << 2.
            Assert.Equal((ushort)6, data.GetWarnings());
            // Clearing warning 1 removes only its bit and leaves warning 2 set.
            data.Clear(new CSensorEventSystemMessage(ESystemMessage.Warning, 1, false).GetSystemWarning());
            Assert.False(data.IsSet(ESystemWarning.OffLevel));
            Assert.True(data.IsSet(ESystemWarning.LevelSensorInitializing));

            // a reset after disconnecting forgets them
            data.Reset();
            Assert.Equal((ushort)0, data.GetWarnings());
            Assert.Equal(ESensorState.Undefined, data.State);
        }
    }
}
