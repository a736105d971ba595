/*
 * Records a timestamped measurement error that carries an error id, a sensor error id, and
 * optionally a snapshot image and a sensor direction. Ids come from a static counter shared by
 * every error instance. Comparison is overridden, and geometry queries report nothing because an
 * error has no shape.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	public class CMeasurementError : CMeasurement
	{
		private uint _ErrorId;
		public virtual uint ErrorId
		{
			get { return _ErrorId; }
			set { _ErrorId = value; }
		}

		private uint _SensorErrorId;
		public virtual uint SensorErrorId
		{
			get { return _SensorErrorId; }
			set { _SensorErrorId = value; }
		}

		/// <summary>
		/// Asks the stored persistent image for a bitmap on each read, and gives null when no
		/// snapshot was supplied.
		/// </summary>
		public virtual Bitmap Snapshot
		{
			get { return (_PersistentImage == null) ? null : _PersistentImage.GetBitmap(); }
		}

		private CSensorDirection _SensorDirection;
		public virtual CSensorDirection SensorDirection
		{
			get { return _SensorDirection; }
			set { _SensorDirection = value; }
		}

		private CPersistentImage _PersistentImage;
		public virtual CPersistentImage PersistentImage
		{
			get { return _PersistentImage; }
			protected set { _PersistentImage = value; }
		}


		protected CMeasurementError()
		{
		}

        public CMeasurementError(uint p_ErrorId, uint p_SensorErrorId)
            :this(p_ErrorId, p_SensorErrorId, (Bitmap)null, (CSensorDirection)null)
        {
        }

		/// <summary>
		/// The creation time is the current UTC time. A null snapshot leaves PersistentImage null
		/// instead of wrapping nothing.
		/// </summary>
		public CMeasurementError(uint p_ErrorId, uint p_SensorErrorId, Bitmap p_Snapshot, CSensorDirection p_SensorDirection)
            :base(DateTime.UtcNow)
		{
			_ErrorId = p_ErrorId;
            _SensorErrorId = p_SensorErrorId;

            if (p_Snapshot != null)
            {
                _PersistentImage = new CPersistentImage(p_Snapshot);
            }
			_SensorDirection = p_SensorDirection;
		}

		private static int _ErrorCounter = 0;
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_ErrorCounter = p_Value;
		}
		/// <summary>
		/// Pre-increments the shared counter, so after SetTypeSpecificCounter(41) the next suffix
		/// is "_E_0042". Values above 9999 simply print wider.
		/// </summary>
		protected override string GetTypeSpecificId()
		{
			return "_E_" + (++_ErrorCounter).ToString("0000");
		}

		/// <summary>
		/// Matches only another error whose base fields and all four error fields agree.
		/// object.Equals treats two null images, or two null directions, as equal.
		/// </summary>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CMeasurementError _Meas = p_Measurement as CMeasurementError;
			if (_Meas == null)
				return false;

			if (base.IsSame(p_Measurement) == false)
				return false;
			if (_ErrorId != _Meas._ErrorId)
				return false;
			if (object.Equals(_PersistentImage, _Meas._PersistentImage) == false)
				return false;
			if (object.Equals(_SensorDirection, _Meas._SensorDirection) == false)
				return false;
			if (_SensorErrorId != _Meas._SensorErrorId)
				return false;
            
			return true;
		}

		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return null;
		}

		public override CDimension3D GetDimension()
		{
			return null;
		}

		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return false;
		}

		internal static void SetCounter(int p_Value)
		{
			_ErrorCounter = p_Value;
		}
	}
}
