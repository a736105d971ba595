using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	public class CLine : CMeasurement
	{
		#region Fields
		private CPoint _StartPoint;
		private CPoint _EndPoint;

		private static int _LineCounter;
		#endregion Fields

		#region Properties
		public virtual CPoint StartPoint {
			get {
				return _StartPoint;
			}
			set {
				_StartPoint = value;
			}
		}

		public virtual CPoint EndPoint {
			get {
				return _EndPoint;
			}
			set {
				_EndPoint = value;
			}
		}

		public static int Counter {
			get {
				return _LineCounter;
			}
		}
		#endregion Properties

		#region Initialization
		
		public CLine(CPoint p_StartPoint, CPoint p_EndPoint) : base(DateTime.UtcNow) {
			_StartPoint = p_StartPoint;
			_EndPoint = p_EndPoint;
		}

		public CLine(CTemporaryLine p_TempLine) : base(DateTime.UtcNow) {
			_StartPoint = p_TempLine.StartPoint;
			_EndPoint = p_TempLine.EndPoint;
		}

		protected CLine() {
		}
		#endregion Initialization

		#region Implementation of CMeasurement
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_LineCounter = p_Value;	
		}
		

		public override bool IsSame(CMeasurement p_Measurement)
		{
			CLine otherLine = p_Measurement as CLine;
			if ((otherLine == null) || (!base.IsSame(p_Measurement)) || (_StartPoint == null) != (otherLine._StartPoint == null) || (_StartPoint != null && otherLine._StartPoint != null && !_StartPoint.Equals(otherLine._StartPoint)) || (_EndPoint == null) != (otherLine._EndPoint == null) || (_EndPoint != null && otherLine._EndPoint != null && !_EndPoint.Equals(otherLine._EndPoint))) {
				return false;
			}
			return true;
		}
		
		
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			if (_StartPoint != null) {
				CMeasurement findMeasurement = FindInList(_StartPoint.Id, p_Measurements);
				_StartPoint = findMeasurement as CPoint;
			}
			if (_EndPoint != null) {
				CMeasurement findMeasurement = FindInList(_EndPoint.Id, p_Measurements);
				_EndPoint = findMeasurement as CPoint;
			}
		}
		
		
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation) {
			return _StartPoint.GetDimension2D(p_Transformation) + _EndPoint.GetDimension2D (p_Transformation);
		}

		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements) {
			return (_StartPoint.IsInProjection(p_Projection, p_Measurements) && _EndPoint.IsInProjection(p_Projection, p_Measurements));
		}

		public override CDimension3D GetDimension() {
			return _StartPoint.GetDimension() + _EndPoint.GetDimension();
		}
		
		// overridden BaseClass CMeasurement
		protected override string GetTypeSpecificId() {
			return @"_L_" + (++_LineCounter).ToString(@"0000");		// example: _L_0001
		}
		#endregion Implementation of CMeasurement

		#region Implementation of CResultProvider
		
		/// <summary>
		/// Get neighbour angles [°], distances (slope, horizontal, vertical) [m], slope angle [rad] and height [m]
		/// </summary>
		/// <param name="p_Context"></param>
		/// <param name="p_Projection"></param>
		/// <returns></returns>
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection) {
			List<CResult> resultList;
			
			CCadBuilder cadBuilder = p_Context.GetFirstBuilder() as CCadBuilder;
			if (cadBuilder != null){										
				resultList = cadBuilder.GetResults(p_Context, p_Projection);	
			} else {
				resultList = new List<CResult>();
				if (p_Projection != null && p_Projection.IsGroundView)
				{
					double angleLeft;
					double angleRight;
					CLine leftLine;
					CLine rightLine;					
					
					GetNeighbourLinesAndAngles(p_Context, p_Projection, out leftLine, out angleLeft, out rightLine, out angleRight);
					resultList.Add(new CResult(@"ANGLELEFT", EResultValueType.eAngle, Math.Abs(angleLeft)));												
					resultList.Add(new CResult(@"ANGLERIGHT", EResultValueType.eAngle, Math.Abs(angleRight)));												
				}	
				
				resultList.Add(new CResult(@"DISTSLOPE", EResultValueType.eDistance, GetSlopeDist()));
				resultList.Add(new CResult(@"DISTHOR", EResultValueType.eDistance, GetHorDist()));
				resultList.Add(new CResult(@"DISTVERT", EResultValueType.eDistance, GetVertDist()));
				resultList.Add(new CResult(@"SLOPE", EResultValueType.eSlope, GetSlopeAngle()));				
				
				CReferenceHeight referenceHeight = (CReferenceHeight) (p_Context.GetFirstMeasurement(typeof(CReferenceHeight)));
				if (referenceHeight != null)
				{
					resultList.Add(new CResult(@"HEIGHT", EResultValueType.eDistance, _EndPoint.ModelPoint.H));
				}
				
			}
			return resultList;
		}
		#endregion Implementation of CResultProvider

		#region Methods

		/// <summary>
		/// Gets the middle point (model) of the line, or null if not 3D model point
		/// </summary>
		/// <returns></returns>
		public virtual CModelPoint GetMiddlePoint()
		{			
			CModelPoint startPoint = _StartPoint.ModelPoint;
			CModelPoint endPoint = _EndPoint.ModelPoint;
			if (startPoint == null || endPoint == null) {
				return null;
			}
			CModelPoint middlePoint = new CModelPoint((startPoint.East + endPoint.East) / 2,
				(startPoint.North + endPoint.North) / 2,
				(startPoint.H+ endPoint.H) / 2);
			return middlePoint;
		}
		
		
		public virtual double GetHorDist() {
			return _StartPoint.ModelPoint.GetHorDist(_EndPoint.ModelPoint);
		}

		public virtual double GetVertDist() {
			return _StartPoint.ModelPoint.GetVertDist(_EndPoint.ModelPoint);
		}

		public virtual double GetSlopeDist() {
			return _StartPoint.ModelPoint.GetSlopeDist(_EndPoint.ModelPoint);
		}

		public virtual double GetProjectedDist(ITransformation3DTo2D p_Projection) {
			try {
				CPoint2D startPoint2D = _StartPoint.ModelPoint.ToPoint2D(p_Projection);
				CPoint2D endPoint2D = _EndPoint.ModelPoint.ToPoint2D(p_Projection);
				return startPoint2D.GetDistance(endPoint2D);
			} catch {
				return double.NaN;
			}
		}
		
		public virtual double GetSlopeAngle() {
			return _StartPoint.ModelPoint.GetSlopeAngle(_EndPoint.ModelPoint);
		}
		
		/// <summary>
		/// Calculates the angle at start left and right of this line to to neighbor lines.
		/// </summary>
		/// <param name="p_Context"></param>
		/// <param name="p_LeftLine"></param>
		/// <param name="p_Transformation"></param>
		/// <param name="p_LeftAngle"></param>
		/// <param name="p_RightAngle"></param>
		public virtual void GetNeighbourLinesAndAngles(CMeasurementCollection p_Context, ITransformation3DTo2D p_Transformation, out CLine p_LeftLine, out double p_LeftAngle, out CLine p_RightLine, out double p_RightAngle) {
			
			p_LeftAngle = Double.NaN;
			p_RightAngle = Double.NaN;
			p_LeftLine = null;
			p_RightLine = null;
			
			if (!p_Transformation.IsGroundView) {
				return;
			}
			
			List<CLine> allLines = GetLinesFromPoint(_StartPoint, p_Context, true, true);
			if (allLines.Count > 1) {
				allLines.Remove(this);
				CPoint startPoint = _StartPoint;
				CPoint endPoint = _EndPoint;
				foreach (CLine line in allLines) {
					CPoint nextPoint = startPoint.Equals(line.EndPoint) ? line.StartPoint : line.EndPoint;
					double diffAngle = startPoint.ModelPoint.GetAngle(endPoint.ModelPoint, nextPoint.ModelPoint, p_Transformation);
					if (!Double.IsNaN(diffAngle)) {
						double angleLeft = (diffAngle >= 0.0 ? diffAngle : diffAngle + 2 * Math.PI);
						double angleRight = (diffAngle <= 0.0 ? diffAngle : diffAngle - 2 * Math.PI);
						if (Double.IsNaN(p_LeftAngle) || angleLeft < p_LeftAngle) {
							p_LeftAngle = angleLeft;
							p_LeftLine = line;
						}
						if (Double.IsNaN(p_RightAngle) || angleRight > p_RightAngle) {
							p_RightAngle = angleRight;
							p_RightLine = line;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Gets a list of lines that the given point belongs to
		/// </summary>
		/// <param name="p_Point">Point to search for</param>
		/// <param name="p_Context"></param>
		/// <param name="p_ConsiderStartPoint">Include the line if the point is the start point of the line</param>
		/// <param name="p_ConsiderEndPoint">Include the line if the point is the end point of the line</param>
		/// <returns>A list of matching lines</returns>
		public static List<CLine> GetLinesFromPoint(CPoint p_Point, CMeasurementCollection p_Context, bool p_ConsiderStartPoint, bool p_ConsiderEndPoint)
		{	
			return p_Context.GetLinesFromPoint(p_Point, p_ConsiderStartPoint, p_ConsiderEndPoint);
		}
		
		/// <summary>
		/// Returns the line angle [rad] in the project plane.
		/// </summary>
		/// <param name="p_Projection"></param>
		/// <returns></returns>
		public double GetLineAngle(CProjection p_Projection)
		{			
			CPoint2D leftPoint = p_Projection.Transform(StartPoint.ModelPoint);
			CPoint2D rightPoint = p_Projection.Transform(EndPoint.ModelPoint);
			return leftPoint.GetAngle(rightPoint);
		}		
		#endregion Methods
		
		#region Untestable methods
		/// <summary>
		/// This method is for unit tests.
		/// There is no way to test static functions directly since no instance methods are available
		/// to access the variables directly.
		/// In order to call this method from a unit test, one already has to test the whole class.
		/// In C#, the only way to interoperate with static methods is through properties or methods.
		/// Alternative: make counter non-static and instance properties.
		/// Risk: the property may be called by somewhat else
		/// </summary>
		/// <param name="p_Value"></param>
		internal static void SetCounter(int p_Value) {
			_LineCounter = p_Value;
		}
		#endregion Untestable methods
	}
}
