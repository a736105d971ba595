/*
 * A measurement that stores one picture in a CPersistentImage wrapper, together with the id of an
 * associated point and a sensor direction. It never counts as visible in a projection and reports
 * no 2D or 3D dimension. Ids come from a static counter shared by all snapshots. When the
 * measurement file is set, the associated point id is rewritten to use the new file name as its
 * prefix.
 */
using System;using CyleNor.Core.GeoMath;
using System.Drawing;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Summary description for CSnapshot.
	/// </summary>
	public class CSnapshot  : CMeasurement
	{
		#region Private Members

		private CPersistentImage _PersistentImage;
		private string		_AssociatedPointId;
		/// <summary>
		/// Shared by every snapshot; incremented before each new id and reset by
		/// SetTypeSpecificCounter or SetCounter.
		/// </summary>
		private static int _SnapshotCounter;
		private CSensorDirection _Angle;

		#endregion

		#region Properties

        public virtual Bitmap Picture
        {
            get
            {
                if (_PersistentImage != null)
                {
                    return _PersistentImage.GetBitmap();
                }
                return null;
            }
            set
            {
                // Needs a non-null wrapper; the public constructor creates one, but the
                // PersistentImage setter can replace it with null.
                _PersistentImage.SetBitmap(value);
            }
        }

		public virtual string AssociatedPointId
		{
			get
			{
				return this._AssociatedPointId;
			}
			set
			{
				this._AssociatedPointId = value;
			}
		}

		public virtual CSensorDirection Angle
		{
			get
			{
				return this._Angle;
			}
			set
			{
				this._Angle = value;
			}
		}

		public virtual CPersistentImage PersistentImage
		{
			get
			{
				return this._PersistentImage;
			}
			set
			{
				this._PersistentImage = value;
			}
		}
		#endregion

		#region constructor destructor


		/// <summary>
		/// Protected constructor for persistent Library
		/// </summary>
		protected CSnapshot() : this(null, null, null)
		{
		}

		public CSnapshot(string p_PointId, Bitmap p_Picture, CSensorDirection p_Angle) : base(DateTime.UtcNow)
		{
			this._AssociatedPointId =  p_PointId;
			// Wrapped even when the picture is null, so the Picture setter has a target.
			this._PersistentImage   = new CPersistentImage(p_Picture);
			this._Angle				= p_Angle;
		}
		#endregion

		/// <summary>
		/// Returns always false, snapshots are never in a view!
		/// </summary>
		/// <param name="p_Projection"></param>
		/// <param name="p_Measurements"></param>
		/// <returns></returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			// Ignores both arguments.
			return false;
		}


		/// <summary>
		/// Chanoes the specific id part
		/// </summary>
		/// <param name="p_Value">identification number</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_SnapshotCounter = p_Value;
		}

		/// <summary>
		/// Compares two objects
		/// </summary>
		/// <param name="p_Measurement">CMeasurement</param>
		/// <returns>true if they are the same</returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CSnapshot ss = p_Measurement as CSnapshot;
			// The XOR rejects pairs where only one side is null, and values are compared only when
			// both sides are set; the point ids use string equality.
			if (ss==null || !base.IsSame(p_Measurement) 
				|| (this._PersistentImage==null ^ ss._PersistentImage==null)
				|| (this._PersistentImage!=null && ss._PersistentImage!=null && !this._PersistentImage.Equals(ss._PersistentImage))
				|| this._AssociatedPointId!=ss._AssociatedPointId
				|| (this._Angle==null ^ ss._Angle==null)
				||(this._Angle!=null && ss._Angle!=null && !this._Angle.Equals(ss._Angle)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the 2D dimension
		/// </summary>
		/// <param name="p_Transformation"></param>
		/// <returns>2D dimension</returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return null;
		}

        protected override string GetTypeSpecificId()
        {
            // A counter of 41 yields "_SS_0042", because the increment happens first.
            return ("_" + "SS" + "_" + (_SnapshotCounter += 1).ToString("0000"));
        }


		/// <summary>
		/// Returns the 3D dimension
		/// </summary>
		/// <returns>3D dimension</returns>
		public override CDimension3D GetDimension()
		{
			return null;
		}

        public override void SetMeasurementFile(string p_MeasurementFileName)
        {
            base.SetMeasurementFile(p_MeasurementFileName);

            // The associated id must not be null here. With the file name "new", "old/P_0003"
            // becomes "new/P_0003"; an id without a slash, or with a slash only at index 0, gets
            // "new/" prepended, so "/P" becomes "new//P".
            int i = this._AssociatedPointId.LastIndexOf('/');
            if (i > 0)
            {
                this._AssociatedPointId = p_MeasurementFileName + this._AssociatedPointId.Substring(i);
            }
            else
            {
                this._AssociatedPointId = p_MeasurementFileName + "/" + this._AssociatedPointId;
            }
        }


        /// <summary>
        /// Resets the shared counter without needing an instance, with the same effect as
        /// SetTypeSpecificCounter.
        /// </summary>
        internal static void SetCounter(int p_Value)
        {
            _SnapshotCounter = p_Value;
        }
	}
}
