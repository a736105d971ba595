using System;
using System.IO.Ports;
using System.Threading;

namespace CyleNor.Core.Communication
{
	using AsyncSubsystem;
    using Configuration;
	using Core;
	using ExceptionManagement;
	using log4net;

	/// <summary>
	/// a message based serial interface
	/// </summary>
	public class CSerialPortInterface:IDisposable
	{
		#region fields
        /// <summary>
        /// the logger instance this class writes information to
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger( Enum.GetName( typeof( EPackages ), EPackages.Communication ) );
	    #endregion
		
		#region events
		/// <summary>
		/// implements message receiver
		/// </summary>
		public event MessageReceivedHandler MessageReceived;
		#endregion
		
		#region properties
		/// <summary>
		/// Gets or sets baud rate for serial port
		/// </summary>
		public int BaudRate
		{
			get {return _SerialPort.BaudRate;}
			set {_SerialPort.BaudRate = value;}
		}
		
		/// <summary>
		/// Gets or sets parity checking protocol for serial port
		/// </summary>
		public Parity Parity
		{
			get {return _SerialPort.Parity;}
			set {_SerialPort.Parity = value;}
		}
		#endregion
		
		#region constructor
		/// <summary>
		/// constructs the instance and initializes the encapsulated serial port instance
		/// </summary>
		public CSerialPortInterface( string p_PortName, int p_BaudRate, Parity p_Parity, int p_DataBits, StopBits p_StopBits, Handshake p_HandShake, string p_NewLine )
		{
			_SerialPort = new SerialPort( p_PortName, p_BaudRate, p_Parity, p_DataBits, p_StopBits );
			_SerialPort.WriteTimeout = 1000;
			_SerialPort.ReadTimeout = 1000;
			_SerialPort.NewLine = p_NewLine;
			_SerialPort.Handshake = p_HandShake;
			_SerialPort.DataReceived += OnDataReceived;
			_SerialPort.Open();

			// Mono's SerialPort never raises DataReceived: there the received data is polled
			if( Type.GetType( "Mono.Runtime" ) != null )
			{
				Thread poller = new Thread( PollReceivedData );
				poller.IsBackground = true;
				poller.Start( _SerialPort );
			}
		}
		#endregion

		#region IDisposable
		/// <summary>
		/// disposes the encapsulated serial port instance
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
		
		#region marshalling
		/// <summary>
		/// produces object message from string
		/// </summary>
		/// <param name="p_Data"></param>
		/// <returns></returns>
		private CMessage Unmarshal( string p_Data )
		{
			return new CMessage( p_Data, _SerialPort.PortName );
		}
		#endregion
		
		#region methods
		/// <summary>
		/// delivers the given message to the encapsulated serial port instance 
		/// </summary>
		/// <param name="p_Message"></param>
		public void Deliver( CMessage p_Message )
		{
			_Logger.Debug( string.Format( "Deliver: sender={0} payload={1}", p_Message.ChannelName, p_Message.Payload ) );
			
			string enc = Marshal( p_Message );
			lock( _SerialPort )
			{
				_SerialPort.WriteLine( enc );
			}
		}

		/// <summary>
		/// Close the port and reopen the port
		/// </summary>
		public void Reset()
		{
			try
			{
				lock( _SerialPort )
				{
					_Logger.Info( string.Format( "resetting serial interface {0}", _SerialPort.PortName ) );
					_SerialPort.Close();
					_SerialPort.Open();
				}
			}
			catch( Exception e )
			{
				_Logger.Error( string.Format( "failed to reset serial interface {0}", _SerialPort.PortName ), e );
			}
		}

		/// <summary>
		/// produces string message from object
		/// </summary>
		/// <param name="p_Message"></param>
		/// <returns></returns>
		private string Marshal( CMessage p_Message )
		{
			return p_Message.Payload;
		}
		#endregion
		
		#region callback method - called in the context of another thread - synchronized access
		private void OnDataReceived( Object p_Sender, SerialDataReceivedEventArgs p_EventArgs )
		{
			lock( _SerialPort )
			{
				try
				{
					while( _SerialPort.BytesToRead > 0 )
					{
						string raw = _SerialPort.ReadLine();
						
						CMessage msg = Unmarshal( raw );
						
						MessageReceivedHandler handler = new MessageReceivedHandler( this.OnMessageReceived );
						handler.BeginInvoke( this, msg, null, null );
					}					
				}
				catch( Exception e )
				{
					_Logger.Error( "unhandled exception caught in OnDataReiceived", e );
				}
			}
		}
		
		private void PollReceivedData( object p_SerialPort )
		{
			SerialPort port = (SerialPort)p_SerialPort;
			while( !_Disposed )
			{
				try
				{
					if( port.IsOpen && port.BytesToRead > 0 )
					{
						OnDataReceived( port, null );
					}
				}
				catch( Exception e )
				{
					_Logger.Error( "polling the serial interface failed", e );
				}
				Thread.Sleep( 20 );
			}
		}
		#endregion
		
		#region OnMessageReceived - called in the context of another thread - asynchron invokation
		private void OnMessageReceived( object p_Sender, CMessage p_Message )
		{
			lock (this)
			{
				_Logger.Debug( string.Format( "OnMessageReceived: sender={0} payload={1}", p_Message.ChannelName, p_Message.Payload ) );
				
				try
				{
					if( null!=MessageReceived)
					{
						MessageReceived( p_Sender, p_Message );
					}
					else
					{
						_Logger.Warn( "no event handler attached toSerialPortInterface.MessageReceived event!" );
					}
				}
				catch( Exception e )
				{
					_Logger.Error( "unhandled exception caught in OnMessageReceived", e );
				}
			}
		}
		#endregion

		#region private fields
		/// <summary>
		/// the encapsulated serial port instance
		/// </summary>
		private SerialPort _SerialPort;
		
		/// <summary>
		/// flag that indicates wheater dispose method was called before 
		/// </summary>
		private bool _Disposed;
		#endregion

		#region private methods
		private void Dispose( bool p_Disposing )
		{
			if( !_Disposed )
			{
				lock( _SerialPort )
				{
					_SerialPort.DataReceived -= OnDataReceived;
					_SerialPort.Close();
					_SerialPort.Dispose();	
				}
				_SerialPort = null;
				_Disposed = true;
			}
		}
		#endregion
	}
}
