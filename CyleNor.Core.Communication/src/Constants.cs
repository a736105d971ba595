namespace CyleNor.Core.Communication
{
	/// <summary>
	/// defines the set of constants
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// termination character Carriage Return
		/// </summary>
		public const char TERM_CR = '\r';
		/// <summary>
		/// termination character Line Feed
		/// </summary>
		public const char TERM_LF = '\n';
		/// <summary>
		/// termination characters Carriage Return Line Fead
		/// </summary>
		public static string TERM_CRLF = new string( new char[]{TERM_CR,TERM_LF} );
		
		/// <summary>
		/// the loop back interface ip addresse
		/// </summary>
		public const string LOOPBACK_INTERFACE = "127.0.0.1";
		
		/// <summary>
		/// the receive buffer size for terminal messages
		/// </summary>
		public const int RECV_BUFFER_SIZE = 512;
		
		/// <summary>
		/// the receive buffer size for TCP sockets
		/// </summary>
		public const int TCP_RECV_BUFFER_SIZE = 0x10000; // 64k
		
		/// <summary>
		/// the receive buffer size for UDP sockets
		/// </summary>
		public const int UDP_RECV_BUFFER_SIZE = 0x10000; // 64k
	}
}
