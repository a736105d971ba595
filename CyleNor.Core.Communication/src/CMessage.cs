namespace CyleNor.Core.Communication
{
    /// <summary>
    /// Represent a text message.
    /// </summary>
    /// <remarks>
    /// See [CyleNor.Core.Communication_Spec.doc][3.2.4.2.1] V2.9x.
    /// </remarks>
    public class CMessage
    {
        private string _Payload;
        private string _ChannelName;

        /// <summary>
        /// Initializes a new instance of the <see cref="CMessage"/> class.
        /// </summary>
        public CMessage(string p_Payload, string p_ChannelName)
        {
            _Payload = p_Payload;
            _ChannelName = p_ChannelName;
        }
        
        public string ChannelName
        {
            get { return _ChannelName; }
            set { _ChannelName = value; }
        }
        
        public string Payload
        {
            get { return _Payload; }
            set { _Payload = value; }
        }
    }
}
