using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// A CAD builder which intersects two lines to form a point.
	/// </summary>
	public class CLineIntersectionBuilder : CCadBuilder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CLineIntersectionBuilder"/> class.
		/// </summary>
		/// <param name="p_FirstLine">The p_ first line.</param>
		public CLineIntersectionBuilder(CLine p_FirstLine)
		{
			this.FirstLine = p_FirstLine;
			this.SecondLine = null;
		}

		private CLine _FirstLine;
		/// <summary>
		/// The first line to intersect
		/// </summary>
		public CLine FirstLine 
		{
			get { return this._FirstLine; }
			set
			{
				this._FirstLine = value;
			}
		}

		private CLine _SecondLine;
		/// <summary>
		/// The second line to intersect
		/// </summary>
		public CLine SecondLine 
		{ 
			get { return this._SecondLine; }
			set
			{
				CLine newValue = this.FirstLine.Equals(value) ? null : value; // exclude same line intersection
				if (this.SecondLine != newValue)
				{
					this._SecondLine = newValue;
					this.ConstructPoint();
					this.SetModified();
				}
			}
		}

		private CModelPoint _ConstructedPoint;
		/// <summary>
		/// The point where the lines are intersecting
		/// </summary>
		public CModelPoint ConstructedPoint 
		{
			get { return this._ConstructedPoint; }
		}

		/// <summary>
		/// Gets the start point of the first line which has the shorter distance to the intersection point.
		/// </summary>
		/// <returns></returns>
		public CPoint GetFirstStartPoint()
		{
			return this.GetCloserPoint(this._FirstLine, this._ConstructedPoint);
		}

		/// <summary>
		/// Gets the start point of the second line which has the shorter distance to the intersection point.
		/// </summary>
		/// <returns></returns>
		public CPoint GetSecondStartPoint()
		{
			return this.GetCloserPoint(this._SecondLine, this._ConstructedPoint);
		}

		/// <summary>
		/// Gets the line's end point which is closher to the given point
		/// </summary>
		/// <param name="p_Line">The line</param>
		/// <param name="p_Point">The point</param>
		/// <returns>One of the ends of the line</returns>
		private CPoint GetCloserPoint(CLine p_Line, CModelPoint p_Point)
		{
			if (p_Line == null || p_Point == null)
			{
				return null;
			}
			if (p_Point.GetSlopeDist(p_Line.StartPoint.ModelPoint) < p_Point.GetSlopeDist(p_Line.EndPoint.ModelPoint))
			{
				return p_Line.StartPoint;
			}
			else
			{
				return p_Line.EndPoint;
			}
		}

		#region CPoint Construction

        /// <summary>
		/// Sets the constructed point.
		/// </summary>
        private void ConstructPoint()
        {
    	    if (this.SecondLine == null)
    	    {
    	        this._ConstructedPoint = null;
    	        return;
    	    }
            CVector firstDirection = new CVector(this.FirstLine.StartPoint.ModelPoint, this.FirstLine.EndPoint.ModelPoint);
            CVector secondDirection = new CVector(this._SecondLine.StartPoint.ModelPoint, this._SecondLine.EndPoint.ModelPoint);
            CVector secondDirectionNorm = new CVector(secondDirection.DeltaNorth, -secondDirection.DeltaEast, 0);
            CPlane plane = new CPlane(this.SecondLine.EndPoint.ModelPoint, secondDirectionNorm);
            CModelPoint intersection = plane.Intersection(this.FirstLine.EndPoint.ModelPoint, firstDirection, true);
            if (intersection != null && this.CheckDistance(intersection))
    	    {
        	    this._ConstructedPoint = intersection;
        	    return;
    	    }

    	    this._ConstructedPoint = null; // enforce the Rebuild command if the problem can't be solved with this method
        }
		#endregion
		#region CMeasurement

		/// <summary>
		/// Determines whether the measurement contains the specified measurement.
		/// </summary>
		/// <param name="p_Measurement">The p_ measurement.</param>
		public override bool Contains(CMeasurement p_Measurement)
		{
			return p_Measurement.Equals(this._FirstLine) || p_Measurement.Equals(this._SecondLine);
		}

		/// <summary>
		/// Reruns a list of specific, type dependable results with their values
		/// according to ISceneResultVisitor
		/// </summary>
		/// <param name="p_Context">The scene context.</param>
		/// <param name="p_Projection">The p_ projection.</param>
		/// <returns></returns>
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
		{
			List<CResult> results = new List<CResult>();
			double distHor = double.PositiveInfinity;
		    if (this._ConstructedPoint != null && this.SecondLine != null)
            {
                CModelPoint secondLinePoint = this.GetCloserPoint(this.SecondLine, this._ConstructedPoint).ModelPoint;
	            double distSlope = this._ConstructedPoint.GetSlopeDist(secondLinePoint);
	            double distH = this._ConstructedPoint.GetHorDist(secondLinePoint);
				if (distSlope > 1e-05)
				{
				    distHor = distH;
				}
        	}
		    results.Add(new CResult("DISTHOR", EResultValueType.eDistance, distHor));
			return results;
		}

        /// <summary>
        /// Converts this building object to one or more measurement results for the triggerer's measurement file
        /// </summary>
        /// <param name="p_MeasurementFile">The triggerer's measurement file</param>
        public override IList<CMeasurement> ToMeasurements(CMeasurementFile p_MeasurementFile)
        {
            IList<CMeasurement> measurements = new List<CMeasurement>();
			CMeasurementCollection context = p_MeasurementFile.Measurements;
            if (this._ConstructedPoint != null)
            {
                CPoint firstStartPoint = this.GetFirstStartPoint();
                CPoint secondStartPoint = this.GetSecondStartPoint();
                CPoint[] samplePoints = p_MeasurementFile.GetSamplePoints(new CPoint[] { this.FirstLine.StartPoint, this.FirstLine.EndPoint, this.SecondLine.StartPoint, this.SecondLine.EndPoint });
                CPoint intersectionPoint = context.GetSamePoint(this._ConstructedPoint);
                if (intersectionPoint == null)
                {
                    intersectionPoint = new CPoint(this._ConstructedPoint, samplePoints); // no same area
                    intersectionPoint.MeasurementKind = EMeasurementKind.Cad;
					measurements.Add(intersectionPoint);
                }
				CLine firstSegment;
				if (this.IsLineToBeAdded(firstStartPoint, intersectionPoint, context, out firstSegment))
                {
                    firstSegment = new CLine(firstStartPoint, intersectionPoint);
                    firstSegment.MeasurementKind = EMeasurementKind.Cad;
                    measurements.Add(firstSegment);
                }
				CLine secondSegment;
				if (this.IsLineToBeAdded(secondStartPoint, intersectionPoint, context, out secondSegment))
                {
                    secondSegment = new CLine(secondStartPoint, intersectionPoint);
                    secondSegment.MeasurementKind = EMeasurementKind.Cad;
                    measurements.Add(secondSegment);
                }
            }
            return measurements;
        }

		///<summary>
		/// Determines whether to add a line according to the start and endpoint. 
		/// If the same point in the measurement context is connected by two cross lines and another intersection point would be constructed, the new line is added.
		///</summary>
		///<param name="p_StartPoint">The start point.</param>
		///<param name="p_EndPoint">The end point.</param>
		///<param name="p_Context">The measurement context.</param>
		///<returns></returns>
		private bool IsLineToBeAdded(CPoint p_StartPoint, CPoint p_EndPoint, CMeasurementCollection p_Context)
		{
			CLine foundLine;
			return IsLineToBeAdded(p_StartPoint, p_EndPoint, p_Context, out foundLine);
		}

		///<summary>
		/// Determines whether to add a line according to the start and endpoint. 
		/// If the same point in the measurement context is connected by two cross lines and another intersection point would be constructed, the new line is added.
		///</summary>
		///<param name="p_StartPoint">The start point.</param>
		///<param name="p_EndPoint">The end point.</param>
		///<param name="p_Context">The measurement context.</param>
		///<param name="p_ExistingLine">The existing line if one is found, otherwise null is returned.</param>
		///<returns></returns>
		private bool IsLineToBeAdded(CPoint p_StartPoint, CPoint p_EndPoint, CMeasurementCollection p_Context, out CLine p_ExistingLine)
		{
			p_ExistingLine = null;
			if (p_StartPoint.Equals(p_EndPoint))
			{
				return false;
			}
			p_ExistingLine = p_Context.GetLine(p_StartPoint, p_EndPoint, true);
			bool newIntersectionOfExistingLine = p_ExistingLine != null;
			return !newIntersectionOfExistingLine;
		}

        /// <summary>
        /// Counts the number of new measurements that will be addes if the CAD builder
        /// is turned into normal points and lines.
        /// </summary>
        /// <param name="p_Context">The context.</param>
        /// <returns></returns>
        private int GetNewMeasurementsCount(CMeasurementCollection p_Context)
        {
            int count = 0;
            if (this._ConstructedPoint != null)
            {
                CPoint firstStartPoint = this.GetFirstStartPoint();
                CPoint secondStartPoint = this.GetSecondStartPoint();
                CPoint intersectionPoint = p_Context.GetSamePoint(this._ConstructedPoint);
                if (intersectionPoint == null)
                {
                    count = 3; // the intersection point and both segments
                } else
                {
                    if (this.IsLineToBeAdded(firstStartPoint, intersectionPoint, p_Context))
                    {
                        count++;
                    }
                    if (this.IsLineToBeAdded(secondStartPoint, intersectionPoint, p_Context))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

		/// <summary>
		/// Adjusts the nested measurements to operate within the given context.
		/// </summary>
		/// <param name="p_Measurements">The measurements.</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			this.FirstLine = (CLine)CMeasurement.FindInList(FirstLine.Id, p_Measurements);
			if (this._SecondLine != null)
			{
				this._SecondLine = (CLine)CMeasurement.FindInList(this._SecondLine.Id, p_Measurements);
			}
		}

		/// <summary>
		/// Performs a consistency check for this measurement on the existing measurement.
		/// This is useful for checks that are done while the given context is captured
		/// such as spatial overlapping of measurements.
		/// </summary>
		/// <param name="p_Context">The Context.</param>
		/// <returns></returns>
		public override bool ConsistencyCheck(CMeasurementCollection p_Context)
		{
			if (this._ConstructedPoint == null)
			{
				return false;
			}
            if (this.GetNewMeasurementsCount(p_Context) == 0)
            {
                return false;
            }
			return this.CheckDistance(this._ConstructedPoint);
		}

		/// <summary>
		/// Checks the distance between the intersection point and the ending points of the lines
		/// </summary>
		/// <param name="p_ConstructedPoint"></param>
		/// <returns>true, if the distance is below the allowed maximum</returns>
		private bool CheckDistance(CModelPoint p_ConstructedPoint)
		{
			return this.GetCloserPoint(this._FirstLine, p_ConstructedPoint).ModelPoint.GetSlopeDist(p_ConstructedPoint) < 100d
				&& this.GetCloserPoint(this._SecondLine, p_ConstructedPoint).ModelPoint.GetSlopeDist(p_ConstructedPoint) < 100d;
		}

        private static int _LineIntersectionBuilderCounter = 0;

		/// <summary>
		/// Sets the counter.
		/// </summary>
		/// <param name="p_Value">The p_ value.</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_LineIntersectionBuilderCounter = p_Value;
		}

		/// <summary>
		/// Gets the type specific string id.
		/// </summary>
		/// <returns></returns>
		protected override string GetTypeSpecificId()
		{
			return "_LIB_" + (++_LineIntersectionBuilderCounter).ToString("0000");
		}

		#endregion

		/// <summary>
		/// Determines wether the measurement is in the given projection
		/// </summary>
		/// <param name="p_Projection">The projection.</param>
		/// <param name="p_Measurements">The measurement context.</param>
		/// <returns>
		/// 	<c>true</c> if the specified projection is in projection; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			return true; // it's a gizmo
		}

        /// <summary>
		/// Gets the dimension
		/// </summary>
		/// <returns></returns>
		public override CDimension3D GetDimension()
		{
			CDimension3D dimension = null; 
			if (this._ConstructedPoint != null)
			{
				dimension = new CDimension3D(
					this._ConstructedPoint.East, 
					this._ConstructedPoint.North, 
					this._ConstructedPoint.H,
					0, 0, 0);
			}
			return dimension;
		}

		/// <summary>
		/// Gets the dimension on the given projection.
		/// </summary>
		/// <param name="p_Transformation">The projection</param>
		/// <returns></returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			CDimension2D dimension = null;
			if (this._ConstructedPoint != null)
			{
				CPoint2D projection = p_Transformation.Transform(this._ConstructedPoint);

				// IMPORTANT: Ensure the result has a height of 0:
				dimension = new CDimension2D(projection.X, projection.Y, 0, 0);
			}
			return dimension;
		}
	}
}
