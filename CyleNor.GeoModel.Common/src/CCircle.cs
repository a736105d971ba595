using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	///  Common information about a circle
	/// </summary>
	public class CCircle : CMeasurement
	{
		/// <summary>Circle center</summary>
		private CPoint		_Center;
		/// <summary>Circle radius</summary>
		private double		_Radius;
		/// <summary>Counter of created circles</summary>
		private static int	_CircleCounter;

		/// <summary>
		/// Center of the circle
		/// </summary>
		public virtual CPoint Center 
		{ 
			get { return _Center; } 
			set { _Center = value; }
		}

		/// <summary>
		/// Radius of the circle in meters. If the radius is negative the circle is not 
		/// defined.
		/// </summary>
		public virtual double Radius 
		{ 
			get { return _Radius; } 
			set { _Radius = value; }
		}

		/// <summary>
		/// Get the diameter of the circle in meters. If the diameter is negative the circle is not 
		/// defined.
		/// </summary>
		public virtual double Diameter { get { return _Radius * 2.0; } }

		/// <summary>
		/// Protected constructor for using of "Abstract Factory" pattern
		/// </summary>
		protected CCircle()
		{
		}

		/// <summary>
		/// Creates a circle
		/// </summary>
		/// <param name="p_Center">center point</param>
		/// <param name="p_Radius">radius</param>
		public CCircle(	CPoint p_Center,
						double p_Radius)
			: base(DateTime.UtcNow)
		{
			_Center = p_Center;
			_Radius = p_Radius;
		}

		/// <summary>
		/// Sets the nested measuremens. The lists to search
		/// is given by the measurements itself.
		/// </summary>
		/// <param name="p_Measurements">the measurements to search</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{

			_Center = FindInList(_Center.Id, p_Measurements) as CPoint;
		}

		/// <summary>
		/// Sets the type specific circle counter which serves as part of the ID
		/// </summary>
		/// <param name="p_Value">The value of the type specific circle counter. </param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_CircleCounter = p_Value;
		}
 
		/// <summary>
		/// Returns a string which is added to the general ID string and guarantees unambiguity of the measurement ID.
		/// </summary>
		/// <returns>Circle specific part of the measurement ID string.</returns>
		protected override string GetTypeSpecificId()
		{
			return "_C_" + (++_CircleCounter).ToString("0000");
		}

		/// <summary>
		/// Tests if two measurements are the same
		/// </summary>
		/// <param name="p_Measurement">the second measurement</param>
		/// <returns>boolean</returns>
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CCircle circle = p_Measurement as CCircle;
			if ((circle == null) || (!base.IsSame(p_Measurement)) ||
				(_Radius != circle._Radius) || (!_Center.Equals(circle._Center)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Evaluates the dimension of the measurement
		/// </summary>
		/// <returns>The measurements dimension</returns>
		public override CDimension3D GetDimension()
		{
			CDimension3D res = _Center.GetDimension();
			res = res.Extend(-_Radius, -_Radius, -_Radius);
			return res.Extend(_Radius, _Radius, _Radius);
		}

		/// <summary> 
		///  Evaluates the dimension of the measurement within
		///  a projection.
		/// </summary>
		/// <param name="p_Transformation">the projection the measurement is resolved in</param>
		/// <returns>The measurements dimension</returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			CDimension2D res = _Center.GetDimension2D(p_Transformation);
			res = res.Extend(-_Radius, -_Radius);
			return res.Extend(_Radius, _Radius);
		}

		/// <summary>
		/// Checks if the measurement or parts of it are contained with in
		/// a projection.
		/// </summary>
		/// <param name="p_Projection">the projection to check</param>
		/// <param name="p_Measurements">the measurments known</param>
		/// <returns>boolean</returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return _Center.IsInProjection(p_Projection, p_Measurements);
		}

		/// <summary>
		/// Calculates the results of this measurement. <paramref name="p_Context"/> is the
		/// list of known measurements for one wp/projection. This is used to check Constraints and
		/// Active Point flags.
		/// </summary>
		/// <param name="p_Context">the measurements of a wp</param>
		/// <param name="p_Projection">the projection to resolve model points</param>
		/// <returns>the results; can be empty</returns>
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
		{
			return new List<CResult>{
				new CResult("DIAMETER", EResultValueType.eDistance, Diameter),
				new CResult("CIRCLEAREA", EResultValueType.eArea, GetArea()),
				new CResult("CIRCUMFERENCE", EResultValueType.eDistance, GetCircumference()),
				new CResult("HEIGHT", EResultValueType.eDistance, _Center.ModelPoint.H)
			};
		}

		/// <summary>
		/// Gets the area of the circle
		/// </summary>
		/// <returns>the area</returns>
		private double GetArea()
		{
			return Math.PI * _Radius * _Radius;
		}

		/// <summary>
		/// Gets the circumference of the circle
		/// </summary>
		/// <returns>the circumference</returns>
		private double GetCircumference()
		{
			return Math.PI * _Radius * 2.0;
		}

		/// <summary>
		/// Searches for a circle of a given point
		/// </summary>
		/// <param name="p_Center">the center</param>
		/// <param name="p_Context">the context to search in</param>
		/// <returns>the circle or null</returns>
		public static CCircle FindCircleOfPoint(CPoint p_Center, IList<CMeasurement> p_Context)
		{
			foreach (CMeasurement measurement in p_Context)
			{
				if ((measurement is CCircle) && (((CCircle)measurement).Center.Equals(p_Center)))
				{
					return ((CCircle)measurement);
				}
			}

			return null;
		}

		/// <summary>
		/// Setter of _CircleCounter 
		/// </summary>
		/// <param name="p_Value">the new counter value</param>
		internal static void SetCounter(int p_Value)
		{
			_CircleCounter = p_Value;
		}
	}
}
