using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	public class CPoint : CMeasurement, IPoint
	{
		#region Fields
		// A point must have at least a model point
		private CModelPoint _ModelPoint;
		
		// This reference is for info purposes
		// It should not "drive" the result calculation
		// Result calculation is driven by the model point
		// Example: if a point is smoothed, the 
		// model point is smoothed but not the sensor point
		// When a point is moved, the model point is moved
		// but not the sensor point
		private CSensorPoint _SensorPoint;
		
		// This reference is for info purposes
		private CSensorLocation _SensorLocation;		
		
		// An offset given by (measured) tapes		
		private double _Offset;

		private static int _PointCounter;
		#endregion Fields
		
		#region Properties
		public virtual CModelPoint ModelPoint {
			get {
				return _ModelPoint;
			}
			set {
				_ModelPoint = value;
			}
		}
		
		public virtual CSensorPoint SensorPoint {
			get	{
				return _SensorPoint;
			}
			set	{
				_SensorPoint = value;
			}
		}
		
		public virtual CSensorLocation SensorLocation {
			get	{
				return _SensorLocation;
			}
			set {
				_SensorLocation = value;
			}
		}

		public virtual double Offset {
			get {
				return _Offset;
			}
			set	{
				_Offset = value;
			}
		}
		
		
		public static int Counter {
			get	{
				return _PointCounter;
			}
		}
		
		#endregion Properties

		#region Initialization

		/// <summary>
		/// To be used by clients who created a model point already counting the correct offset from the ruler.
		/// </summary>
		/// <param name="p_SensorPoint"></param>
		/// <param name="p_ModelPoint"></param>
		public CPoint(CSensorPoint p_SensorPoint, CModelPoint p_ModelPoint) : this(p_SensorPoint, p_ModelPoint, null) {
			_SensorPoint = p_SensorPoint;
			_ModelPoint = p_ModelPoint;
		}

		
		/// <summary>
		/// To be used by clients who create a model point already taking offsets into account.
		/// </summary>
		/// <param name="p_ModelPoint"></param>
		public CPoint(CModelPoint p_ModelPoint) : this(null, p_ModelPoint, null) {
		}
		
		
		public CPoint(CSensorPoint p_SensorPoint, CSensorLocation p_SensorLocation) : this(p_SensorPoint, new CModelPoint(p_SensorPoint, p_SensorLocation), p_SensorLocation) {			
		}

		public CPoint(CSensorPoint p_SensorPoint, CModelPoint p_ModelPoint, CSensorLocation p_SensorLocation) : base(DateTime.UtcNow) {
			_SensorPoint = p_SensorPoint;
			_SensorLocation = p_SensorLocation;
			_ModelPoint = p_ModelPoint;
		}

		
		public CPoint(CModelPoint p_ModelPoint, CPoint[] p_SamplePoints) : base(DateTime.UtcNow) {
			
			if (p_SamplePoints == null || p_SamplePoints.Length == 0)
			{
				_ModelPoint = p_ModelPoint;
				return;
			}
			
			CPoint samplePoint = GetBestSamplePoint(p_SamplePoints);
			_ModelPoint = p_ModelPoint;
			_SensorLocation = samplePoint.SensorLocation;
			_SensorPoint = new CSensorPoint(p_ModelPoint, samplePoint._SensorLocation, samplePoint.SensorPoint);
		}
		
		
		private CPoint(DateTime p_CreationTime) : base(p_CreationTime) {
		}

		protected CPoint() {
		}		
		#endregion Initialization

		#region Implementation of CMeasurement
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_PointCounter = p_Value;	
		}
		
		// overridden BaseClass CMeasurement
		protected override string GetTypeSpecificId() {
			return @"_" + (++_PointCounter).ToString(@"0000");		// example: _0001
		}		
		
		public override bool IsSame(CMeasurement p_Measurement)
		{
			CPoint otherPoint = p_Measurement as CPoint;
			if ((otherPoint == null) || (!base.IsSame(p_Measurement)) || (_ModelPoint == null) != (otherPoint._ModelPoint == null) || (_ModelPoint != null && otherPoint._ModelPoint != null && !_ModelPoint.Equals(otherPoint._ModelPoint)) || (_SensorPoint == null) != (otherPoint._SensorPoint == null) || (_SensorPoint != null && otherPoint._SensorPoint != null && !_SensorPoint.Equals(otherPoint._SensorPoint)) || (_SensorLocation == null) != (otherPoint._SensorLocation == null) || (_SensorLocation != null && otherPoint._SensorLocation != null && !_SensorLocation.Equals(otherPoint._SensorLocation))) {
				return false;
			}
			return true;
		}
		
		public virtual bool IsDummy {
			get	{
				return (_ModelPoint == null && _SensorPoint == null && _SensorLocation == null);
			}
		}
		
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)	{
			return _ModelPoint.ToPoint2D(p_Transformation).GetDimension();
		}
		
		public override CDimension3D GetDimension() {
			return new CDimension3D(_ModelPoint.East, _ModelPoint.North, _ModelPoint.H, 0, 0, 0);
		}

		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)	{
			return p_Projection.IsInProjection(_ModelPoint);
		}

		#endregion Implementation of CMeasurement

		#region Static
		public static CPoint DummyPoint() {
			return new CPoint(DateTime.Now) {
				Deleted = true
			};
		}
		#endregion
		
		#region Untestable methods
		/// <summary>
		/// This method is for unit tests. There is no way to test static functions directly. See SetCounter in CLine for explanation.
		/// </summary>
		/// <param name="p_Value"></param>
		internal static void SetCounter(int p_Value)
		{
			_PointCounter = p_Value;
		}				
		#endregion Untestable methods

		
		public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
		{
			List<CResult> resultList = new List<CResult>();
				
			CCadBuilder cadBuilder = p_Context.GetFirstBuilder() as CCadBuilder;
			if (cadBuilder != null){										
				resultList = cadBuilder.GetResults(p_Context, p_Projection);	
				
			} else {
				AddResultNormalDistance (resultList, p_Context);
				AddResultHeight (resultList, p_Context);
			}
			
			return resultList;
		}

		private void AddResultHeight(List<CResult> p_Results, CMeasurementCollection p_Context)
		{
			CReferenceHeight referenceHeight = (CReferenceHeight) (p_Context.GetFirstMeasurement(typeof(CReferenceHeight)));
			if (referenceHeight != null)
			{
				p_Results.Add(new CResult(@"HEIGHT", EResultValueType.eDistance, _ModelPoint.H));
			}
		}
		
		private void AddResultNormalDistance(List<CResult> p_Results, CMeasurementCollection p_Context)
		{
			CProjectionSetOutBuilder projectionBuilder = p_Context.GetLastMeasurement<CProjectionSetOutBuilder>();
			
			CProjectionSetOutItem projectionSetOutItem = null;
			CAlignment alignment = null;
			
			if (projectionBuilder != null) {
				projectionSetOutItem = projectionBuilder.GetItem(this);
				alignment = projectionBuilder.Alignement;
			}
			else
			{
				CProjectionSetOut projectionSetOut = p_Context.GetContainingSetOut(this);
				if (projectionSetOut != null)
				{
					projectionSetOutItem = projectionSetOut.GetItem(this);
					alignment = projectionSetOut.Alignment;
				}
			}
			
			
			if (projectionSetOutItem != null)
			{
				double normal,c;
				projectionSetOutItem.GetDeviation(alignment, p_Context, out c, out normal);
				p_Results.Add(new CResult(@"DISTNORMAL", EResultValueType.eDistance, normal));
			}
		}
		
		/// <summary>
		/// Return the point with largest inclination according to the inclination axis
		/// </summary>
		/// <param name="p_Points"></param>
		/// <returns></returns>
		private static CPoint GetBestSamplePoint(CPoint[] p_Points)
		{
			CPoint result = p_Points[0];
			
			double inclinationAxisLength = GetIncliantionAxisLength(result);
			foreach(CPoint point in p_Points)
			{
				if (GetIncliantionAxisLength(point) > inclinationAxisLength)
				{
					result = point;   
					inclinationAxisLength = GetIncliantionAxisLength(point);
				}   
			}   
			
			return result;
		}
		private static double GetIncliantionAxisLength (CPoint p_Point)
		{
			CVector inclinationAxis = p_Point._SensorPoint.GetInclinationAxis();
			if (inclinationAxis != null)
			{
				return inclinationAxis.Length;
			}
			return 0;
		}
	}
}
