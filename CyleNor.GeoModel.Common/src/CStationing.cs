using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// A stationing measurement comparing secure points with measured points.
	/// </summary>
	public class CStationing : CMeasurement
	{
		#region "members"
		private EStationingType _StationingType;
		private double _Tolerance;
		private CSensorLocation _OldSensorLocation;
		private CSensorLocation _NewSensorLocation;
		private IList<CSecurePoint> _SecurePoints;
		private IList<CSensorPoint> _MeasuredPoints;
		private bool _Passed = false;
		private static int _StationCheckCounter = 0;
		#endregion

		/// <summary>
		/// Gets or sets the type of the stationing.
		/// </summary>
		/// <value>The type of the stationing.</value>
		public virtual EStationingType StationingType
		{
			get { return _StationingType; }
			set { _StationingType = value; }
		}

		/// <summary>
		/// Gets or sets the tolerance.
		/// </summary>
		/// <value>The tolerance.</value>
		public virtual double Tolerance
		{
			get { return _Tolerance; }
			set { _Tolerance = value; }
		}

		/// <summary>
		/// Gets or sets the old sensor location.
		/// </summary>
		/// <value>The old sensor location.</value>
		public virtual CSensorLocation OldSensorLocation
		{
			get { return _OldSensorLocation; }
			set { _OldSensorLocation = value; }
		}

		/// <summary>
		/// Gets or sets the new sensor location.
		/// </summary>
		/// <value>The new sensor location.</value>
		public virtual CSensorLocation NewSensorLocation
		{
			get { return _NewSensorLocation; }
			set { _NewSensorLocation = value; }
		}

		/// <summary>
		/// Gets or sets the secure points.
		/// </summary>
		/// <value>The secure points.</value>
		public virtual IList<CSecurePoint> SecurePoints
		{
			get { return _SecurePoints; }
			set { _SecurePoints = value; }
		}

		/// <summary>
		/// Gets or sets the measured points.
		/// </summary>
		/// <value>The measured points.</value>
		public virtual IList<CSensorPoint> MeasuredPoints
		{
			get { return _MeasuredPoints; }
			set { _MeasuredPoints = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CStationing"/> is passed.
		/// </summary>
		/// <value><c>true</c> if passed; otherwise, <c>false</c>.</value>
		public virtual bool Passed
		{
			get { return _Passed; }
			set { _Passed = value; }
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CStationing"/> class.
		/// For persistence needs.
		/// </summary>
		protected CStationing()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="CStationing"/> class.
		/// </summary>
		/// <param name="p_Type">The p_ type.</param>
		/// <param name="p_OldSensorLocation">The p_ old sensor location.</param>
		/// <param name="p_NewSensorLocation">The p_ new sensor location.</param>
		/// <param name="p_SecurePoints">The p_ secure points.</param>
		/// <param name="p_MeasuredPoints">The p_ measured points.</param>
		public CStationing(EStationingType p_Type, CSensorLocation p_OldSensorLocation,
			CSensorLocation p_NewSensorLocation, IList<CSecurePoint> p_SecurePoints,
			IList<CSensorPoint> p_MeasuredPoints, double p_Tolerance, bool p_Passed) : base(DateTime.UtcNow)
		{
			_StationingType = p_Type;
			_OldSensorLocation = p_OldSensorLocation;
			_NewSensorLocation = p_NewSensorLocation;
			_SecurePoints = p_SecurePoints;
			_MeasuredPoints = p_MeasuredPoints;
			_Tolerance = p_Tolerance;
			_Passed = p_Passed;
		}

		/// <summary>
		/// Gets the sensor point array.
		/// </summary>
		/// <param name="p_SensorPoints">The p_ sensor points.</param>
		/// <returns></returns>
		private static CSensorPoint[] GetSensorPointArray(IList<CSensorPoint> p_SensorPoints)
		{
			CSensorPoint[] array = new CSensorPoint[p_SensorPoints.Count];
			for (int loopCount = 0; loopCount < p_SensorPoints.Count; loopCount++)
			{
				array[loopCount] = p_SensorPoints[loopCount];
			}
			return array;
		}

		/// <summary>
		/// Determines whether the measurement contains the specified measurement.
		/// </summary>
		/// <param name="p_Measurement">The p_ measurement.</param>
		public override bool Contains(CMeasurement p_Measurement)
		{
			bool contains = false;
			CSecurePoint secureModelPoint = p_Measurement as CSecurePoint;
			if (secureModelPoint != null)
			{
				contains = _SecurePoints.Contains(secureModelPoint);
			}

			return contains;
		}

		/// <summary>
		/// Determines, which points are outliers
		/// </summary>
		/// <returns>true, if the corresponding secure point is an outlier</returns>
		public virtual IList<bool> GetOutliers()
		{
			List<bool> outliers = new List<bool>();
			CFreeStation freeStation = new CFreeStation();
			CModelPoint[] modelPoints = CSecurePoint.GetSecureModelPoints(_SecurePoints);
			CSensorPoint[] sensorPoints = GetSensorPointArray(_MeasuredPoints);
			try
			{
				CSensorLocation sensorLoc1;
				ResidualT[] horD;
				ResidualT[] slopeD;
				ResidualT[] hDiff;
				freeStation.CalcFreeStation(modelPoints, sensorPoints, _Tolerance, out sensorLoc1, out horD, out slopeD, out hDiff);
				for (int pointCount = 0; pointCount < modelPoints.Length; pointCount++)
				{
					outliers.Add(horD[pointCount].Outlier || slopeD[pointCount].Outlier || hDiff[pointCount].Outlier);
				}
			}
			catch
			{
				for (int index = outliers.Count; index < modelPoints.Length; index++)
				{
                    outliers.Add(true); // mark all remaining points as outliers
				}
			}
			return outliers;
		}

		/// <summary>
		/// Determines the valid secure points according to the free station calculated.
		/// </summary>
		/// <returns>the secure points which have not been outliers.</returns>
		public virtual IList<CSecurePoint> GetValidSecurePoints()
		{
			var secureModelpoints = new List<CSecurePoint>();
			IList<bool> outliers = GetOutliers();
			for (int index = 0; index < this._SecurePoints.Count; index++)
			{
				if (!outliers[index])
				{
					secureModelpoints.Add(this._SecurePoints[index]);
				}
			}
			return secureModelpoints;
		}

		/// <summary>
		/// Adjusts the nested measurement references.
		/// </summary>
		/// <param name="p_Measurements">The p_ measurements.</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			List<CSecurePoint> securePoints = new List<CSecurePoint>();
			foreach (CSecurePoint secureModelPoint in this._SecurePoints)
			{
				CMeasurement measurement = FindInList(secureModelPoint.Id, p_Measurements);
				securePoints.Add(measurement as CSecurePoint);
			}
			this._SecurePoints = securePoints;
			List<CSensorPoint> pointMeasurements = new List<CSensorPoint>();
			foreach (CSensorPoint sensorPoint in this._MeasuredPoints)
			{
				pointMeasurements.Add(sensorPoint);
			}
			this._MeasuredPoints = pointMeasurements;
		}

		/// <summary>
		/// Computes the measurement's dimension on the given projection.
		/// </summary>
		/// <param name="p_Transformation">The p_ transformation.</param>
		/// <returns></returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return null;
		}

		/// <summary>
		/// Computes the measurement's dimension.
		/// </summary>
		/// <returns></returns>
		public override CDimension3D GetDimension()
		{
			return null;
		}

		/// <summary>
		/// Sets the counter maintained in the class.
		/// </summary>
		/// <param name="p_Value">The p_ value.</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_StationCheckCounter = p_Value;
		}

		/// <summary>
		/// Gets the string id specific to this type of measurement.
		/// </summary>
		/// <returns></returns>
		protected override string GetTypeSpecificId()
		{
			return "_SC_" + (++_StationCheckCounter).ToString("0000");
		}

		/// <summary>
		/// Tests for logical equality (except the Id).
		/// </summary>
		/// <param name="p_Measurement">The p_ measurement.</param>
		/// <returns></returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CStationing measurement = p_Measurement as CStationing;
			if (measurement == null || !base.IsSame(p_Measurement) || _StationingType != measurement._StationingType
				|| this._SecurePoints.Count != measurement._SecurePoints.Count || this._MeasuredPoints.Count != measurement._MeasuredPoints.Count)
			{
				return false;
			}
			for (int index = 0; index < this._SecurePoints.Count; index++)
			{
				if (!this._SecurePoints[index].Equals(measurement._SecurePoints[index]))
				{
					return false;
				}
			}
            for (int index = 0; index < this._MeasuredPoints.Count; index++)
            {
            	if (!this._MeasuredPoints[index].Equals(measurement._MeasuredPoints[index]))
                {
                	return false;   
                }
            }
			return true;
		}

		/// <summary>
		/// Determines whether the measurement and all nested measurements are in the specified projection.
		/// </summary>
		/// <param name="p_Projection">The projection.</param>
		/// <param name="p_Measurements">The measurements.</param>
		/// <returns>
		/// 	<c>true</c> if the specified projection is in projection; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return false;
		}

		/// <summary>
		/// Sets the counter.
		/// </summary>
		/// <param name="p_Value">The value.</param>
		internal static void SetCounter(int p_Value)
		{
			CStationing._StationCheckCounter = p_Value;
		}
	}
}
