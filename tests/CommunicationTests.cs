/*
 * Tests TCP messaging end to end between a CTcpListener on the server side and a CConnector on the
 * client side, each with its own CTcpForwarder for sending and CTcpReceiver for receiving. The
 * first test sends a message from the client to the listener and a reply back to the client. That
 * reply is addressed by the connection key captured when the listener accepts the socket. The
 * second test starts two asynchronous sends back to back. ConnectionMonitorTests checks that a
 * connector's monitor releases its internal port when it stops. Each test takes a free port and
 * cleans up in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Communication;
using CyleNor.Core.Configuration;
using log4net;
using Xunit;
using static CyleNor.Tests.TestSupport;

namespace CyleNor.Tests
{
    public class CommunicationTests
    {
        private static readonly ILog _Logger = LogManager.GetLogger("CommunicationTests");

        [Fact]
        public void AMessageSentByTheClientReachesTheListenerAndTheAnswerComesBack()
        {
            // FreePorts(1) yields one free port; the listener takes an array of ports, so it is
            // wrapped in a one-element array.
            int port = FreePorts(1)[0];
            // the listener keeps 127.0.0.1 for its own shutdown channel; clients come in on the host's address
            IPAddress hostAddress = HostAddress();
            Assert.NotNull(hostAddress);
            string host = hostAddress.ToString();

            // The receiver for "cmd" and the server forwarder are built on the listener and their
            // handlers are attached before Start, so nothing can arrive before the test is ready
            // to record it.
            CTcpListener listener = new CTcpListener("test listener", new[] { port }, _Logger);
            CTcpReceiver serverReceiver = new CTcpReceiver(_Logger, "cmd", listener);
            CTcpForwarder serverForwarder = new CTcpForwarder(_Logger, listener);
            string client = null;
            CMessage received = null;
            ManualResetEvent gotMessage = new ManualResetEvent(false);
            // Returning true accepts the connection; the stored key is the only way the server
            // forwarder can address its reply to this client.
            listener.ConnectionAccept += (p_Listener, p_Socket) => { client = CTcpListener.Key(p_Socket); return true; };
            // The event lets the test thread wait, with a timeout, for the message to arrive.
            serverReceiver.MessageReceived += (p_Sender, p_Message) => { received = p_Message; gotMessage.Set(); };
            listener.Start();

            CConnector connector = new CConnector();
            try
            {
                // Synchronize(2000) waits up to two seconds and, as the next assertion shows,
                // throws when the connection attempt failed.
                connector.CreateConnection("sensor", AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, host, port).Synchronize(2000);
                // a second connection under the same name fails and leaves the first one working
                SyncObject again = connector.CreateConnection("sensor", AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, host, port);
                Assert.ThrowsAny<System.Exception>(() => again.Synchronize(2000));
                Assert.True(connector.HasConnection("sensor"));
                // A forwarder built on the connector sends over the connection registered under
                // the name "sensor".
                new CTcpForwarder(_Logger, connector).SendMsg("sensor", new CMessage("get 12", "sensor"));

                // WaitOne returns false on timeout, so a lost message fails the test instead of
                // hanging it.
                Assert.True(gotMessage.WaitOne(2000));
                Assert.Equal("get 12", received.Payload);

                serverForwarder.SendMsg(client, new CMessage("get: 12:4711", "cmd"));
                // ReceiveMsg reads the reply synchronously from the "sensor" connection.
                CMessage answer = new CTcpReceiver(_Logger, "sensor", connector).ReceiveMsg();
                Assert.Equal("get: 12:4711", answer.Payload);
            }
            finally
            {
                // The connector is closed before the listener is terminated.
                connector.Dispose();
                listener.Terminate();
            }
        }

        [Fact]
        public void TwoAsynchronousSendsInARowBothComplete()
        {
            int port = FreePorts(1)[0];
            CTcpListener listener = new CTcpListener("test listener", new[] { port }, _Logger);
            // Every connection is accepted, and no receiver is attached: the test checks only that
            // both sends complete, not what arrives.
            listener.ConnectionAccept += (p_Listener, p_Socket) => true;
            listener.Start();

            CConnector connector = new CConnector();
            try
            {
                connector.CreateConnection("sensor", AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, HostAddress().ToString(), port).Synchronize(2000);
                CTcpForwarder forwarder = new CTcpForwarder(_Logger, connector);
                SyncObject first, second;
                // the second send starts before the first send's callback has run
                lock (forwarder)
                {
                    first = forwarder.AsyncSendMsg("sensor", new CMessage("get 12", "sensor"));
                    second = forwarder.AsyncSendMsg("sensor", new CMessage("get 13", "sensor"));
                }
                // Each send gets its own two-second wait; the second one is awaited first.
                second.Synchronize(2000);
                first.Synchronize(2000);
            }
            finally
            {
                connector.Dispose();
                listener.Terminate();
            }
        }
    }

    [Collection("CyleNor singletons")]
    public class ConnectionMonitorTests : CTestEnvironment
    {
        /// <summary>
        /// ETestSetup.Configuration provides the CConfiguration.Instance whose TcpCmdPort the test
        /// changes.
        /// </summary>
        public ConnectionMonitorTests() : base(ETestSetup.Configuration)
        {
        }

        [Fact]
        public void MonitoringStopsAndStartsAgainOnTheSameInternalPort()
        {
            // the monitor's internal channel listens on TcpCmdPort + 2
            CConfiguration.Instance.SystemSettings.TcpCmdPort = FreePorts(1)[0] - 2;
            CConnector connector = new CConnector();
            try
            {
                // If the free port was 50002, TcpCmdPort becomes 50000 and the monitor listens on
                // 50002.
                connector.MonitorConnections();
                connector.UnmonitorConnections();
                // a reconnect monitors again: the stopped monitor has to have given its port back
                connector.MonitorConnections();
                Assert.True(connector.IsMonitoring);
                connector.UnmonitorConnections();
                // disposing a monitoring connector stops its monitor, which closes its internal channel
                connector.MonitorConnections();
                connector.Dispose();
                using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // With nothing listening on that loopback port after Dispose, the connect
                    // attempt is refused and throws.
                    Assert.Throws<SocketException>(() => probe.Connect(IPAddress.Loopback, CConfiguration.Instance.SystemSettings.TcpCmdPort + 2));
                }
            }
            finally
            {
                // On the success path this is the connector's second Dispose, so the test also
                // requires that repeated disposal does not throw.
                connector.Dispose();
            }
        }
    }
}
