/*
 * Serializes GSI responses and sends them: Send turns a CGsiResponse into a message with a builder
 * fixed to the GSI16 format and passes that message to the serial port's Deliver.
 */
using CyleNor.Core.Communication;

namespace CyleNor.Gsi.CommandInterface
{
    /// <summary>
    /// user interface for sending (hence "serializing" lets say) over serial interface 
    /// command responses
    /// </summary>
    public class CGsiSender
    {
        #region member fields

        private readonly CSerialPortInterface _serialPortInterface;
        private readonly CGsiResponseBuilder _replyBuilder;

        #endregion

        #region construction

        public CGsiSender(CSerialPortInterface serialPort)
        {
            _serialPortInterface = serialPort;
            // The format is set once here, and nothing in this class changes it after
            // construction.
            _replyBuilder = new CGsiResponseBuilder(EGsiFormat.GSI16);
        }

        #endregion

        #region public methods

        public void Send(CGsiResponse reply)
        {
            var message = _replyBuilder.CreateResponse(reply);
            _serialPortInterface.Deliver(message);
        }


        #endregion
    }
}
