/*
 * Builds a hidden target point from ruler measurements taken by a sensor placed at the model
 * origin. In standard mode, two marks on the ruler are measured, their spacing is checked against
 * the mark distance, and the target lies one ruler length from the first mark along the
 * first-to-second direction. In custom mode, the target lies RulerOffset beyond the second mark in
 * that direction. In vertical mode, the target is placed as soon as the first point arrives.
 * AddFirstPoint must precede AddSecondPoint, because the second step reads the first model point.
 * State is derived from which points are set, and ToSensorPoint converts a finished target back to
 * polar sensor values.
 */
using System;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
	public class CHiddenPointBuilder : CMeasurementBuilder
	{
		#region Fields
		private double _RulerLength;
		private readonly double _RulerMarkDistance;
		private readonly double _Tolerance;
		private readonly double _RulerOffset;
		private readonly bool _Vertical;
		// The sensor location to use when constructing the point
		private readonly CSensorLocation _SensorLocation;
		
		// The points measured on the ruler
		private CModelPoint _FirstPoint;
		private CModelPoint _SecondPoint;
		// The hidden target point
		private CModelPoint _ModelPoint;

		private CSensorPoint _FirstSensorPoint;

		/// <summary>
		/// Static, so all builders share it; GetTypeSpecificId pre-increments it, so after
		/// SetTypeSpecificCounter(5) the next id is _HPB_0006.
		/// </summary>
		private static int _HiddenPointBuilderCounter;
		#endregion Fields

		#region Properties
		public double RulerOffset  {
			get {
				return _RulerOffset;
			}
		}
		
		public EHiddenPointBuilderState State {
			get	{
				return GetState();
			}
		}
		
		#endregion Properties

		#region Initialization
		
		/// <summary>
		/// Constructor for the ruler
		/// </summary>
		/// <param name="p_RulerLength"></param>
		/// <param name="p_RulerMarkDistance"></param>
		/// <param name="p_Tolerance"></param>
		public CHiddenPointBuilder(double p_RulerLength, double p_RulerMarkDistance, double p_Tolerance) : base(DateTime.UtcNow) {
			MeasurementKind = EMeasurementKind.OffsetRuler;
			// Model points are computed against a sensor location at the origin, so ToSensorPoint
			// can measure from (0,0,0).
			_SensorLocation = new CSensorLocation(new CModelPoint(0,0,0),0); // definition of zero point
			_RulerLength = p_RulerLength;
			_RulerMarkDistance = p_RulerMarkDistance;
			_Tolerance = p_Tolerance;
		}
		
		
		/// <summary>
		/// Constructor for the ruler
		/// </summary>
		/// <param name="p_RulerOffset"></param>
		/// <param name="p_Vertical"></param>
		public CHiddenPointBuilder(double p_RulerOffset, bool p_Vertical) : base(DateTime.UtcNow) {
			MeasurementKind = p_Vertical ? EMeasurementKind.OffsetVerticalRuler : EMeasurementKind.OffsetCustomRuler;
			_SensorLocation = new CSensorLocation(new CModelPoint(0,0,0),0); // definition of zero point
			_RulerOffset = p_RulerOffset;
			_Vertical = p_Vertical;
		}
		#endregion Initialization

		#region Implementation of CMeasurementBuilder
		// overridden BaseClass CMeasurementBuilder
		protected override string GetTypeSpecificId() {
			return @"_HPB_" + (++_HiddenPointBuilderCounter).ToString(@"0000");		// example: _HPB_0001
		}		
		
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_HiddenPointBuilderCounter = p_Value;
		}

		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation) {
			return null;
		}
		
		public override CDimension3D GetDimension()	{
			return null;
		}

		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)	{
			return false;
		}		
		#endregion Implementation of CMeasurementBuilder

		public void AddFirstPoint(CSensorPoint p_SensorPoint)
		{
			_FirstSensorPoint = p_SensorPoint;
			_FirstPoint = new CModelPoint(p_SensorPoint, _SensorLocation);	
			if (_Vertical)
			{
				BuildTargetPointForVerticalRuler();
			}
		}

		private void BuildTargetPointForVerticalRuler()
		{
			// Points straight down by RulerOffset: with an offset of 1.5 and a first point at
			// height 10, the target is at height 8.5.
			CVector vector = new CVector(0d,0d,-_RulerOffset);
			_ModelPoint = new CModelPoint(_FirstPoint,vector);	
		}
		
		public void AddSecondPoint(CSensorPoint p_SensorPoint)
		{
			_SecondPoint = new CModelPoint(p_SensorPoint, _SensorLocation);		
			// The standard-ruler constructor leaves _RulerOffset at zero, so only the offset
			// constructor reaches the custom branch.
			if (_RulerOffset > 0) {
				BuildTargetPointForCustomRuler();
			} else {
				BuildTagetPointForStandardRuler();
			}
		}

		private void BuildTargetPointForCustomRuler()
		{
			CVector vector = new CVector(_FirstPoint,_SecondPoint);
			// Example: marks 2.0 apart with an offset of 0.5 give a ruler length of 2.5, and the
			// vector is rescaled to 0.5, so the target sits 0.5 past the second mark.
			_RulerLength = vector.Length + _RulerOffset;
			vector = vector * (_RulerOffset / vector.Length);
			_ModelPoint = new CModelPoint(_SecondPoint,vector);						
		}
		
		private void BuildTagetPointForStandardRuler()
		{
			CVector vector = new CVector(_FirstPoint, _SecondPoint);
			// Example: a mark distance of 1.0 with a tolerance of 0.02 rejects a measured spacing
			// of 1.05 with error 10801, and no target is built.
			if (Math.Abs(vector.Length - _RulerMarkDistance) > _Tolerance)
			   {
			   	throw new CGeoModelException(@"CyleNor.GeoModel.Common", 10801u);
			   }			
			// Stretches the measured spacing to the full ruler length, e.g. a spacing of 1.0 and a
			// ruler length of 3.0 multiply the vector by 3.
			vector = vector * (_RulerLength / vector.Length);
			_ModelPoint = new CModelPoint(_FirstPoint,vector);						
		}


		/// <summary>
		/// Returns State to MeasureFirstPoint; _FirstSensorPoint and a _RulerLength already
		/// recomputed by the custom path are kept.
		/// </summary>
		public void Reset()
		{
			_FirstPoint = null;
			_SecondPoint = null;
			_ModelPoint = null;
		}
		
		/// <summary>
		/// Needs a built _ModelPoint. Azimuth runs from north toward east, while elevation is
		/// measured from the vertical: a target straight above gives 0, and one straight below
		/// gives π.
		/// </summary>
		public CSensorPoint ToSensorPoint() {
			CModelPoint zeroPoint = new CModelPoint(0,0,0);
			CVector vector = new CVector(zeroPoint, _ModelPoint);				
			
			double distance = vector.Length;
			double azimuth = Math.Atan2(vector.DeltaEast,vector.DeltaNorth);
			double elevation = Math.Atan2(_ModelPoint.GetHorDist(zeroPoint),vector.DeltaH);
			return new CSensorPoint(azimuth, elevation, distance , _FirstSensorPoint );
		}

		private EHiddenPointBuilderState GetState()
		{
			// No first point means MeasureFirstPoint; a first point without a target means
			// MeasureSecondPoint. A vertical ruler goes straight to Completed after AddFirstPoint.
			EHiddenPointBuilderState result = EHiddenPointBuilderState.MeasureFirstPoint;
			if (_FirstPoint != null)
			{
				if (_ModelPoint == null)
				{
					result = EHiddenPointBuilderState.MeasureSecondPoint;
				}
				else
				{
					result = EHiddenPointBuilderState.Completed;
				}
			}		  
			return result;
		}
		
		#region Untestable methods
		/// <summary>
		/// This method is for unit tests. There is no way to test static functions directly. See SetCounter in CLine for explanation.
		/// </summary>
		/// <param name="p_Value"></param>
		internal static void SetCounter(int p_Value)
		{
			_HiddenPointBuilderCounter = p_Value;
		}				
		#endregion Untestable methods
	}
}
