/*
 * Answers UDP datagrams for the simulated sensor according to their first byte. 'I' asks for a
 * live image, while 'T' and anything else are echoed back to the sender. A live image reply is a
 * 64-byte big-endian header, followed by a JPEG frame from a film of pictures loaded at
 * construction. Frames play forward and then backward in turn, and the horizontal angle follows
 * the frame index. Logging and ignoring of image requests follow the flags on the owning sensor
 * interface.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using CyleNor.Core.Communication;
using CyleNor.Core.Imaging;
using CyleNor.Sensor.HardwareInterface;


namespace CyleNor.Sensor.Simulator
{
	internal class CUdpImageServer : CUdpListener
	{
		/// <summary>
		/// owner must be the sensor implementation, since OnDataReceived casts it to one.
		/// </summary>
		public CUdpImageServer(object owner, string name, int[] ports, string loggerName) : base(name, ports, loggerName)
		{
			_owner = owner;

			DataRecv += OnDataReceived;

			LoadFilmPics();

			_index = 0;
			_step = 1;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The handler is removed only on explicit disposal, and _disposed makes the pictures be
		/// released once; the base is disposed on every call.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if(!_disposed)
			{
				if (disposing)
				{
					DataRecv -= OnDataReceived;
				}

				DisposeFilmPics();

				_disposed = true;
			}

			base.Dispose();
		}

		/// <summary>
		/// Returns true only when reading or replying threw; every other path returns false.
		/// </summary>
		private bool OnDataReceived(IListener listener, Socket readableSocket)
		{
			bool failure = false;

			CSimSensorImplementation _simSensorImpl = (CSimSensorImplementation)_owner;
			CSimSensorInterface _simSensorIface = (CSimSensorInterface)_simSensorImpl.GetInterface();

			// Both flags are read once, so the whole request is handled with one consistent
			// setting.
			bool log = _simSensorIface.LogLiveImageRequests;
			bool ignore = _simSensorIface.IgnoreLiveImageRequests;

			// time measures between reception of requests
			DateTime prevTime = _socketReadable;
			_socketReadable = DateTime.UtcNow;

			if (log)
			{
				_simSensorImpl.Logger.Info( $"live image request period={(_socketReadable - prevTime).TotalMilliseconds}ms");
			}

			try
			{
				// read incoming data
				byte[] readBuffer = new byte[512];
				// Placeholder endpoint that ReceiveFrom replaces with the sender's address, which
				// all replies then use.
				EndPoint peerEP = new IPEndPoint(IPAddress.Any, 0);

				int readBytes = readableSocket.ReceiveFrom(readBuffer, ref peerEP);

				if (readBytes > 0)
				{
					// check incoming packet state (live video)
					if (readBuffer[0] == 'I')
					{
						if (log)
						{
							_simSensorImpl.Logger.Info( $"recv[{peerEP}]: {(char)readBuffer[0]}");
						}

						if (!ignore)
						{
							DateTime marshalTime = DateTime.UtcNow;

							double hz, v, niHz, niV;

							// Example: with 10 frames and _index 5, hz = -0.5 - 0.5 * (π/2) / 1.3
							// + 2π ≈ 5.18; at _index 0 it is about 5.78.
							hz = -0.5 - _index / (double)_filmPics.Count * (Math.PI / 2.0) / 1.3 + (2.0 * Math.PI);
							v = 1.5;
							niHz = hz;
							niV = v;

							short orientation;

							// Orientation is 1 for face Two and 0 for any other face.
							if (_simSensorIface.SensorData.Face == EPositionFace.Two)
								orientation = 1;
							else
								orientation = 0;

							byte[] msg = Marshal(hz, v, niHz, niV, 320, 240, orientation, SelectImage());

							DateTime sendTime = DateTime.UtcNow;
							readableSocket.SendTo(msg, peerEP);

							if (log)
							{
								_simSensorImpl.Logger.Info( $"send[{peerEP}]: buf_size={msg.Length}, marshal-time={(sendTime - marshalTime).TotalMilliseconds}");
							}
						}
						else if (log)
							_simSensorImpl.Logger.Info($"send[{peerEP}]: ignored");
					}
						// check ping packet
					else if (readBuffer[0] == 'T')
					{
						// Ping packets are logged regardless of the log flag, then echoed with
						// only the bytes received.
						_simSensorImpl.Logger.Info($"recv[{peerEP}]: {(char)readBuffer[0]}");
						// send back received packet
						readableSocket.SendTo(readBuffer, readBytes, SocketFlags.None, peerEP);
					}
					else
					{
						// Unknown packets are logged as hex of the received bytes and echoed like
						// a ping.
						_simSensorImpl.Logger.Info($"recv[{peerEP}]: {BitConverter.ToString(readBuffer, 0, readBytes)}");

						// send back received packet
						readableSocket.SendTo(readBuffer, readBytes, SocketFlags.None, peerEP);

						_simSensorImpl.Logger.Info("echo reply sent");
					}
				}
			}
			catch (Exception ex)
			{
				_simSensorImpl.Logger.Error($"error in CUdpImageServer::OnDataReceived!", ex);
				failure = true;
			}

			return failure;
		}

		/// <summary>
		/// Four 8-byte doubles and three 2-byte shorts fill 38 bytes, and zero padding brings the
		/// header to 64. The JPEG starts at offset 64, so the buffer is exactly 64 plus the image
		/// length.
		/// </summary>
		private byte[] Marshal(double hz, double v, double niHz, double niV, short x, short y, short orientation, Bitmap bmp)
		{
			byte[] coarse_hz = Marshal(hz);
			byte[] coarse_v = Marshal(v);
			byte[] ni_hz = Marshal(niHz);
			byte[] ni_v = Marshal(niV);
			byte[] x_cam = Marshal(x);
			byte[] y_cam = Marshal(y);
			byte[] orient = Marshal(orientation);

			byte[] image = CImageConverter.ImageToByteArr(bmp, ImageFormat.Jpeg);

			byte[] buffer = new byte[64 + image.Length];
			int index = 0;

			AddBuffer(ref buffer, ref index, coarse_hz);
			AddBuffer(ref buffer, ref index, coarse_v);
			AddBuffer(ref buffer, ref index, ni_hz);
			AddBuffer(ref buffer, ref index, ni_v);
			AddBuffer(ref buffer, ref index, x_cam);
			AddBuffer(ref buffer, ref index, y_cam);
			AddBuffer(ref buffer, ref index, orient);

			PadBuffer(ref buffer, ref index, 64 - index);

			AddBuffer(ref buffer, ref index, image);

			return buffer;
		}

		private void PadBuffer(ref byte[] buffer, ref int index, int size)
		{
			byte[] empty = new byte[size];

			Array.Copy(empty, 0, buffer, index, empty.Length);
			index += size;
		}

		/// <summary>
		/// Copies data at index and advances index past it; Marshal sizes the buffer so every copy
		/// fits.
		/// </summary>
		private void AddBuffer(ref byte[] buffer, ref int index, byte[] data)
		{
			Array.Copy(data, 0, buffer, index, data.Length);
			index += data.Length;
		}

		private byte[] Marshal(short value)
		{
			byte[] result = BitConverter.GetBytes(value);

			// Reversing on little-endian hosts makes the bytes big-endian on every host.
			if (BitConverter.IsLittleEndian)
				Array.Reverse(result);

			return result;
		}

		private byte[] Marshal(double value)
		{
			byte[] result = BitConverter.GetBytes(value);

			if (BitConverter.IsLittleEndian)
				Array.Reverse(result);

			return result;
		}

		private Bitmap SelectImage()
		{
			// Ping-pong playback: with 3 frames the indices run 0, 1, 2, 1, 0, 1 and so on.
			if (_index == _filmPics.Count - 1)
				_step = -1;
			else if (_index == 0)
				_step = 1;

			Bitmap image = (Bitmap)_filmPics[_index];
			// a film of one picture shows it on every request
			if (_filmPics.Count > 1)
				_index += _step;

			return image;
		}

		private void LoadFilmPics()
		{
			_filmPics = new List<Image>();

			// Files are read as Picture 90.jpg, Picture 91.jpg and so on up to the first missing
			// number, so a gap ends the film.
			int pic = 90;
			string fileName = "Picture " + pic + ".jpg";
			string fullFilePath = Path.Combine("./images/pics", fileName);

			while (File.Exists(fullFilePath))
			{
				_filmPics.Add(new Bitmap(fullFilePath));
				pic++;

				fileName = "Picture " + pic + ".jpg";
				fullFilePath = Path.Combine("./images/pics", fileName);
			}

			// no film pictures found: the live image is a blank placeholder of the size whose centre (320, 240) is announced
			if (_filmPics.Count == 0)
				_filmPics.Add(new Bitmap(640, 480));
		}

		private void DisposeFilmPics()
		{
			foreach (var image in _filmPics)
			{
				image.Dispose();
			}

			_filmPics.Clear();
			_filmPics = null;
		}

		private List<Image> _filmPics;
		private int _index;
		private int _step;
		private readonly object _owner;
		private bool _disposed;
		/// <summary>
		/// Set at construction, so the first logged request period is measured from then.
		/// </summary>
		private DateTime _socketReadable = DateTime.UtcNow;
	}
}
