/*
 * A measurement that stores a model point, a sensor point, an offset, a validity flag and two
 * images, a raw one and a reworked one, each held in a CPersistentImage wrapper. The Snapshot
 * properties read and write bitmaps through those wrappers, and the PersistentImage properties
 * expose the wrappers themselves for persistence. Ids come from a static counter shared by all
 * secure points. Dimensions and visibility come from the model point alone, and IsSame compares
 * the stored data field by field.
 */
using System;
using CyleNor.Core.GeoMath;
using System.Drawing;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Summary description for CSecurePoint.
	/// </summary>
	public class CSecurePoint : CMeasurement, IPoint
	{
		#region Private Members
		private CModelPoint		_ModelPoint;
		private CSensorPoint	_SensorPoint;
		private double			_Offset;
		private bool			_IsValid;
		private CPersistentImage _PersistentImageRaw;
		private CPersistentImage _PersistentImageReworked;
		/// <summary>
		/// Shared by every instance; GetTypeSpecificId increments it before use, and
		/// SetTypeSpecificCounter or SetCounter can reset it.
		/// </summary>
		private static int _SecurePointCounter;
		#endregion

		#region Properties

		public virtual CModelPoint ModelPoint
		{
			get
			{
				return this._ModelPoint;
			}
			set
			{
				this._ModelPoint = value;
			}
		}

		public virtual CSensorPoint SensorPoint
		{
			get
			{
				return this._SensorPoint;
			}
			set
			{
				this._SensorPoint = value;
			}
		}

		public virtual double Offset
		{
			get
			{
				return this._Offset;
			}
			set
			{
				this._Offset = value;
			}
		}

		public virtual bool IsValid
		{
			get
			{
				return this._IsValid;
			}
			set
			{
				this._IsValid = value;
			}
		}

		public virtual Bitmap SnapshotReworked
		{
			get
			{
				if (this._PersistentImageReworked != null)
					return this._PersistentImageReworked.GetBitmap();

				return null;
			}
			set
			{
				// Writes into the existing wrapper, so the wrapper must not be null; the public
				// constructor always creates one, but the PersistentImageReworked setter can
				// replace it with null.
				this._PersistentImageReworked.SetBitmap(value);
			}
		}

		public virtual Bitmap SnapshotRaw
		{
			get
			{
				if (_PersistentImageRaw!=null)
					return _PersistentImageRaw.GetBitmap();

				return null;
			}
			set
			{
				this._PersistentImageRaw.SetBitmap(value);
			}
		}

		public virtual CPersistentImage PersistentImageRaw
		{
			get
			{
				return this._PersistentImageRaw;
			}
			set
			{
				this._PersistentImageRaw = value;
			}
		}

		public virtual CPersistentImage PersistentImageReworked
		{
			get
			{
				return this._PersistentImageReworked;
			}
			set
			{
				this._PersistentImageReworked = value;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Protected constructor for persistent Library
		/// </summary>
		protected CSecurePoint() : this(null, null, null, null, EMeasurementKind.Manual, 0.0)
		{
		}

		public CSecurePoint(CModelPoint p_ModelPoint, 
							CSensorPoint p_SensorPoint, 
							Bitmap p_SnapshotRaw, 
							Bitmap p_SnapshotReworked, 
							EMeasurementKind p_MeasurementKind,
							double p_Offset) : base(DateTime.UtcNow)
		{
			this._ModelPoint	  = p_ModelPoint;
			this._SensorPoint	  = p_SensorPoint;

			this.MeasurementKind = p_MeasurementKind;
			this._Offset		  = p_Offset;
			// Both bitmaps are wrapped even when null, so the snapshot setters always have a
			// wrapper to write into after construction.
			this._PersistentImageRaw = new CPersistentImage(p_SnapshotRaw);
			this._PersistentImageReworked  = new CPersistentImage(p_SnapshotReworked);
		}
		#endregion

		/// <summary>
		/// Returns the 2D dimension
		/// </summary>
		/// <param name="p_Transformation"></param>
		/// <returns>2D dimension</returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			if (this._ModelPoint != null)
				return this._ModelPoint.ToPoint2D(p_Transformation).GetDimension();
			else
				return null;
		}

		/// <summary>
		/// Returns the 3D dimension
		/// </summary>
		/// <returns>3D dimension</returns>
		public override CDimension3D GetDimension()
		{
            // The result is built from the point's East, North and H values, with zero for the
            // remaining three arguments; without a model point the result is null.
            if (this._ModelPoint != null)
                return new CDimension3D(this._ModelPoint.East, this._ModelPoint.North, this._ModelPoint.H, 0d, 0d, 0d);
            else
                return null;
		}

		/// <summary>
		/// Changes the specific id part
		/// </summary>
		/// <param name="p_Value">identification number</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_SecurePointCounter = p_Value;
		}


        protected override string GetTypeSpecificId()
        {
            // Pre-increments the shared counter, so a counter of 6 yields "_SP_0007"; values above
            // 9999 simply print more digits.
            return ("_" + "SP" + "_" + (_SecurePointCounter += 1).ToString("0000"));
        }

		/// <summary>
		/// Compares two objects
		/// </summary>
		/// <param name="p_Measurement">CMeasurement</param>
		/// <returns>true if they are the same</returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CSecurePoint sp = p_Measurement as CSecurePoint;
			// Each nullable field is checked twice: the XOR rejects a pair where exactly one side
			// is null, and the next test compares values only when both sides are set.
			if (sp==null || !base.IsSame(p_Measurement)
				|| (this._ModelPoint==null ^ sp._ModelPoint==null)
				|| (this._ModelPoint!=null && sp._ModelPoint!=null && !this._ModelPoint.Equals(sp._ModelPoint))
				|| (this._SensorPoint==null ^ sp._SensorPoint==null)
				|| (this._SensorPoint!=null && sp._SensorPoint!=null && !this._SensorPoint.Equals(sp._SensorPoint))
				|| this._IsValid!=sp._IsValid
				|| (this._PersistentImageRaw==null ^ sp._PersistentImageRaw==null)
                || (this._PersistentImageRaw != null && sp._PersistentImageRaw != null && !this._PersistentImageRaw.Equals(sp._PersistentImageRaw))
				|| (this._PersistentImageReworked==null ^ sp._PersistentImageReworked==null)
				|| (this._PersistentImageReworked!=null && sp._PersistentImageReworked!=null && !this._PersistentImageReworked.Equals(sp._PersistentImageReworked))
				)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Is in the current projektion
		/// </summary>
		/// <param name="p_Projection"></param>
		/// <param name="p_Measurements"></param>
		/// <returns></returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			// Without a model point the measurement is never visible; otherwise the projection
			// alone decides.
			if (this._ModelPoint == null)
				return false;
			else
				return p_Projection.IsInProjection(this._ModelPoint);
		}

		public static CModelPoint[] GetSecureModelPoints(System.Collections.Generic.IList<CSecurePoint> p_SecurePoints)
		{
			// The result has the same length and order as the input, with null where a secure
			// point has no model point.
			CModelPoint[] result = new CModelPoint[p_SecurePoints.Count];

			for (int i = 0; i < p_SecurePoints.Count; i++)
				result[i] = p_SecurePoints[i].ModelPoint;

			return result;
		}

        internal static void SetCounter(int p_Value)
        {
            _SecurePointCounter = p_Value;
        }
	}
}
