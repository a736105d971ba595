/*
 * Holds the latest live image received from the sensor as a datagram, together with the direction,
 * crosshair and orientation sent with it. Set checks the datagram, reads its big-endian header and
 * copies the image payload into one of two preallocated ring buffers; Get returns the header
 * values and a buffer taken from the ring. Both lock on the instance, and every successful Set
 * raises LiveImageChanged with a cloned direction while still holding that lock.
 */
using System;
using System.Drawing;
using System.IO;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.Sensor.SystemInterface
{
	internal class CLiveImage : ILiveImage, IDisposable
	{
		/// <summary>
		/// One reusable image slot: a fixed-size byte array plus the count of its bytes that belong
		/// to the current image.
		/// </summary>
		private class ImageData
		{
			private readonly byte[] _Data;

			/// <summary>
			/// Bytes past this count may be left over from an earlier, larger image, since the
			/// array is reused.
			/// </summary>
			private int _ValidDataSize;

			public byte[] Data
			{
				get
				{
					return _Data;
				}
			}

			public int DataSize
			{
				get
				{
					return _ValidDataSize;
				}
				set
				{
					_ValidDataSize = value;
				}
			}

			public ImageData(int p_BufferSize)
			{
				_Data = new byte[p_BufferSize];
				_ValidDataSize = 0;
			}
		}

		private bool _Disposed;

		private readonly CSensorDirection _Direction;

		private Point _Crosshair;

		private int _Orientation;

		private RingBuf<ImageData> _Images;

		private MemoryStream _MemoryStream;

		public event LiveImageChangedHandler LiveImageChanged;

		public CLiveImage()
		{
			// Two slots with a write timeout of 1, each preallocated at 65536 bytes to match the
			// payload limit checked in Unmarshal.
			InitImageBuffers(2, 1);
			_MemoryStream = new MemoryStream(65536);
			_Direction = new CSensorDirection();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Set(byte[] p_RawData, int p_Size)
		{
			// Holding the lock keeps a concurrent Get from seeing header fields and image from
			// different datagrams.
			lock (this)
			{
				Unmarshal(p_RawData, p_Size);
			}
		}

		public void Get(out CSensorDirection p_Direction, out Point p_Crosshair, out int p_Orientation, out byte[] p_Blob, out int p_BlobSize)
		{
			lock (this)
			{
				// Cloned because the shared field is overwritten in place by the next Set.
				p_Direction = _Direction.Clone();
				p_Crosshair = _Crosshair;
				p_Orientation = _Orientation;
				// Data is the slot's own array, so p_BlobSize, not the array length, gives the
				// valid byte count.
				ImageData imageData = _Images.Get();
				p_Blob = imageData.Data;
				p_BlobSize = imageData.DataSize;
			}
		}

		private void Unmarshal(byte[] p_Datagram, int p_Size)
		{
			// Rejects a null datagram, one shorter than the header, a size beyond the array, or a
			// payload over 65536 bytes.
			if (p_Datagram == null || p_Size < Definitions.UDP_HEADER_SIZE || p_Size > p_Datagram.Length || p_Size - Definitions.UDP_HEADER_SIZE > 65536)
			{
				throw new ExceptionInvalidParameter("CyleNor.Sensor.SystemInterface", ID.IdeUdpDatagram);
			}
			// Fields are read in fixed order from index 0, each call advancing p_Index: four
			// doubles (32 bytes) then three shorts (6 bytes), 38 bytes in all.
			int p_Index = 0;
			double p_Hz = UnmarshalDouble(p_Datagram, ref p_Index);
			double p_V = UnmarshalDouble(p_Datagram, ref p_Index);
			double p_NiHz = UnmarshalDouble(p_Datagram, ref p_Index);
			double p_NiV = UnmarshalDouble(p_Datagram, ref p_Index);
			short p_X = UnmarshalShort(p_Datagram, ref p_Index);
			short p_Y = UnmarshalShort(p_Datagram, ref p_Index);
			short p_Orientation = UnmarshalShort(p_Datagram, ref p_Index);
			Set(p_Hz, p_V, p_NiHz, p_NiV, p_X, p_Y, p_Orientation, p_Datagram, Definitions.UDP_HEADER_SIZE, p_Size - Definitions.UDP_HEADER_SIZE);
		}

		private double UnmarshalDouble(byte[] p_Datagram, ref int p_Index)
		{
			byte[] array = new byte[8];
			Array.Copy(p_Datagram, p_Index, array, 0, 8);
			// Values arrive most significant byte first, so little-endian hosts reverse them; for
			// example, bytes 00 01 become 01 00 and read as short 1.
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(array);
			}
			p_Index += 8;
			return BitConverter.ToDouble(array, 0);
		}

		private short UnmarshalShort(byte[] p_Datagram, ref int p_Index)
		{
			byte[] array = new byte[2];
			Array.Copy(p_Datagram, p_Index, array, 0, 2);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(array);
			}
			p_Index += 2;
			return BitConverter.ToInt16(array, 0);
		}

		private void InitImageBuffers(int p_NoOfBuffers, int p_WriteTimout)
		{
			_Images = new RingBuf<ImageData>(p_NoOfBuffers, p_WriteTimout);
			for (int i = 0; i < p_NoOfBuffers; i++)
			{
				_Images[i] = new ImageData(65536);
			}
		}

		private void Notify()
		{
			if (this.LiveImageChanged != null)
			{
				this.LiveImageChanged(this, _Direction.Clone());
			}
		}

		private void Set(double p_Hz, double p_V, double p_NiHz, double p_NiV, short p_X, short p_Y, short p_Orientation, byte[] p_ImageBuffer, int p_StartIndex, int p_Size)
		{
			_Direction.Hz = p_Hz;
			_Direction.V = p_V;
			_Direction.NiHz = p_NiHz;
			_Direction.NiV = p_NiV;
			_Crosshair.X = p_X;
			_Crosshair.Y = p_Y;
			_Orientation = p_Orientation;
			// Header values are stored first; the slot is filled and its size recorded before Put
			// returns it, and Notify runs last.
			ImageData imageData = _Images.NextWritable();
			Array.Copy(p_ImageBuffer, p_StartIndex, imageData.Data, 0, p_Size);
			imageData.DataSize = p_Size;
			_Images.Put(imageData);
			Notify();
		}

		private void Dispose(bool p_Disposing)
		{
			// The flag is set even when called with false, so later calls release nothing twice.
			if (!_Disposed && p_Disposing)
			{
				_MemoryStream.Dispose();
				_MemoryStream = null;
			}
			_Disposed = true;
		}
	}
}
