using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// The CProjectionSetOutBuilder class
	/// </summary>
	public class CProjectionSetOutBuilder : CMeasurementBuilder
	{
		#region Fields
		private CAlignment _Alignment;
		private IList<CProjectionSetOutItem> _TargetedPoints;
		private static int _ProjectionSetOutBuilderCounter;
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the optional alignment schema to be used for backsighting.
		/// </summary>
		/// <value>The alignment.</value>
		public CAlignment Alignement
		{
			get { return _Alignment; }
			set { _Alignment = value; }
		}

		/// <summary>
		/// All the points that contain the targeting information.
		/// </summary>
		/// <value>The targeted points.</value>
		public IList<CProjectionSetOutItem> TargetedPoints
		{
			get { return _TargetedPoints; }
			set { _TargetedPoints = value; }
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="CProjectionSetOutBuilder"/> class.
		/// </summary>
		/// <param name="p_Alignement">The alignement.</param>
		/// <param name="p_TargetedPoints">The targeted points.</param>
		public CProjectionSetOutBuilder(CAlignment p_Alignement, List<CProjectionSetOutItem> p_TargetedPoints)
			: base(DateTime.Now)
		{
			_Alignment = p_Alignement;
			_TargetedPoints = p_TargetedPoints;
		}
		#endregion

		/// <summary>
		/// Sets the type specific counter.
		/// </summary>
		/// <param name="p_Value">The p_ value.</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_ProjectionSetOutBuilderCounter = p_Value;
		}

		/// <summary>
		/// Adjusts the nested measurements.
		/// </summary>
		/// <param name="p_Measurements">The measurements.</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			CMeasurement measure = CMeasurement.FindInList(_Alignment.Id, p_Measurements);
			_Alignment = measure as CAlignment;

			List<CProjectionSetOutItem> targets = new List<CProjectionSetOutItem>();
			foreach (CProjectionSetOutItem target in _TargetedPoints)
			{
				targets.Add(target);
			}
			_TargetedPoints = targets;
		}

		/// <summary>
		/// Gets the type specific identifier.
		/// </summary>
		/// <returns></returns>
		protected override string GetTypeSpecificId()
		{
			string result = "_PSB_";

			result += (++_ProjectionSetOutBuilderCounter).ToString("0000");

			return result;
		}

		#region IMeasurement Members

		/// <summary>
		/// Gets the dimension.
		/// </summary>
		/// <returns></returns>
		public override CyleNor.Core.GeoMath.CDimension3D GetDimension()
		{
			return null;
		}

		/// <summary>
		/// Gets the dimension 2 D.
		/// </summary>
		/// <param name="p_Transformation"></param>
		/// <returns></returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return _Alignment.ProjectionSurface.GetDimension2D(p_Transformation);
		}

		/// <summary>
		/// Determines whether [is in projection] [the specified p_ projection].
		/// </summary>
		/// <param name="p_Projection"></param>
		/// <param name="p_Measurements"></param>
		/// <returns>
		/// 	<c>true</c> if [is in projection] [the specified p_ projection]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return true;
		}
		#endregion

		/// <summary>
		/// Adds the successful target.
		/// </summary>
		/// <param name="p_TargetedPoint">The targeted point.</param>
		/// <param name="p_MeasuredPoint">The measured point.</param>
		public void AddSuccessfulTarget(CPoint2D p_TargetedPoint, CPoint p_MeasuredPoint)
		{
			CProjectionSetOutItem item = new CProjectionSetOutItem(p_TargetedPoint, p_MeasuredPoint.Id);
			_TargetedPoints.Add(item);
		}

		/// <summary>
		/// Adds the failed target.
		/// </summary>
		/// <param name="p_TargetedPoint">The targeted point.</param>
		public void AddFailedTarget(CPoint2D p_TargetedPoint)
		{
			CProjectionSetOutItem item = new CProjectionSetOutItem(p_TargetedPoint);
			_TargetedPoints.Add(item);
		}

		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <param name="p_Point">The point.</param>
		/// <returns></returns>
		public CProjectionSetOutItem GetItem(CPoint p_Point)
		{
			for (int i = 0; i < _TargetedPoints.Count; i++)
			{
				CProjectionSetOutItem item = _TargetedPoints[i];
				if (item.MeasuredPointId == p_Point.Id)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Gets the failed cloud points.
		/// </summary>
		/// <returns></returns>
		public CPoint2D[] GetFailedCloudPoints()
		{
			List<CPoint2D> items = new List<CPoint2D>();
			foreach (CProjectionSetOutItem item in _TargetedPoints)
			{
				if (string.IsNullOrEmpty(item.MeasuredPointId))
				{
					items.Add(item.TargetedPoint);
				}
				else if (items.Contains(item.TargetedPoint))
				{
					items.Remove(item.TargetedPoint);
				}
			}
			return items.ToArray();
		}

		/// <summary>
		/// To the projection set out.
		/// </summary>
		/// <returns></returns>
		public CProjectionSetOut ToProjectionSetOut()
		{
			return new CProjectionSetOut(_Alignment, _TargetedPoints);
		}

		internal static void SetCounter(int p_Index)
		{
			_ProjectionSetOutBuilderCounter = p_Index;
		}
	}
}
