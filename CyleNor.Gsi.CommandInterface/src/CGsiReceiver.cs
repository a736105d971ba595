/*
 * Connects a serial port to GSI command parsing. The constructor subscribes to the port's
 * MessageReceived, and each incoming payload is parsed by CGsiParser. The resulting command,
 * including one built from a parse error, is raised through this class's own MessageReceived
 * event. Dispose detaches from the port, after which no further messages are handled.
 */
using System;
using log4net;
using CyleNor.Core.Communication;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    /// user interface class for receiving (hence "deserializing" and posting events) over serial interface 
    /// commands in GSI messages
    /// posts events when commands are processed, command requests are served
    /// </summary>
    public class CGsiReceiver : IDisposable
    {
        #region member fields

        private CGsiParser _gsiParser;
        private CSerialPortInterface _serialPortInterface;
        private bool _disposed;

        /// <summary>
        /// specifies a GSI command event
        /// </summary>
        public event GsiMessageReceivedHandler MessageReceived;

        #endregion

        #region construction

        /// <summary>
        /// The port is dereferenced at once, so a null argument throws here.
        /// </summary>
        public CGsiReceiver(CSerialPortInterface serialPort)
        {
            _serialPortInterface = serialPort;
            _serialPortInterface.MessageReceived += OnMessageReceived;
            _gsiParser = new CGsiParser();
        }

        #endregion

        #region interface IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region private methods

        private void OnMessageReceived(object sender, CMessage message)
        {
            // Payloads are parsed only when someone listens; with no subscriber, the message is
            // dropped with a warning instead of being parsed.
            if (MessageReceived != null)
            {
                var gsiCommand = _gsiParser.GetCommand(message.Payload);
                MessageReceived(this, gsiCommand);
            }
            else
            {
                Logger.Warn("no event handler attached to GsiReceiver.MessageReceived event!");
            }
        }

        /// <summary>
        /// The _disposed flag makes repeated calls do nothing; only the disposing path unsubscribes
        /// from the port, which stops OnMessageReceived from being called.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                {
                    _serialPortInterface.MessageReceived -= OnMessageReceived;
                    _serialPortInterface = null;
                    _gsiParser = null;
                }
                _disposed = true;
            }            
        }

        #endregion

        #region internal fields

        /// <summary>
        /// The logger is named after the EPackages.GsiInterface member and is shared by all
        /// receivers.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.GsiInterface));

        #endregion
    }
}
