using System;
using System.Collections.Generic;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
    
    /// <summary>
    /// 	Calculates a Footing Point measurement, 
    /// given an existing line and a point in space.
    /// 	It creates automatically.
    /// - If the point to be footed is already on the line, it will not create anything.
    /// - If the point to be footed is not on the line, up to three measurements will be created:
    ///   the constructed point, the line from the closer line end point to the constructed point
    ///   and the line from the constructed point to the point to be footed.
    /// 	</summary>
    public class CFootingPointBuilder : CCadBuilder
    {    
        private readonly CLine _Line;
        private CPoint _PointToBeFooted;
        private CPoint _ClosestLinePoint;
        private CModelPoint _ConstructedPoint;
      
        public CPoint PointToBeFooted
        {
            get
            {
                return _PointToBeFooted;
            }
            set
            {
                if (!_Line.StartPoint.Equals(value)
                    && !_Line.EndPoint.Equals(value))
                {
                    _PointToBeFooted = value;
                }
                else
                {
                    _PointToBeFooted = null;
                }

                ConstructPoint();
                SetModified();
            }
        }

        /// <summary>
        /// 	Gets the line containing the constructed point.
        /// </summary>
        public CLine Line
        {
            get { return _Line; }
        }

        /// <summary>
        /// 	Gets the constructed point, i.e. the footing point.
        /// </summary>
        public CModelPoint ConstructedPoint
        {
            get { return _ConstructedPoint; }
        }
        
        #region Constructors
        public CFootingPointBuilder(CLine p_Line)
        {
            _Line = p_Line;
        }

        #endregion Constructors

        #region Methods

        private void ConstructPoint()
        {
            // first reset to the null value
            if (_PointToBeFooted == null)
            {
                _ConstructedPoint = null;
                return;
            }
            
            // based on the formula X = P1 + (a/b) * (P2-P1) 
            var lineVector = new CVector(
                _Line.StartPoint.ModelPoint,
                _Line.EndPoint.ModelPoint);
            
            var verticalLineVector = lineVector.Clone();
            verticalLineVector.DeltaH = 0.0;

            var verticalPlane = new CPlane(PointToBeFooted.ModelPoint, verticalLineVector);

            _ConstructedPoint = verticalPlane.Intersection(_Line.StartPoint.ModelPoint, lineVector, true);

            _ClosestLinePoint = GetCloserPoint();
        }

        public override CDimension3D GetDimension()
        {
            CDimension3D dimension3D = null;
            if (_ConstructedPoint != null)
            {
                dimension3D = new CDimension3D(
                    _ConstructedPoint.East,
                    _ConstructedPoint.North,
                    _ConstructedPoint.H,
                    0, 0, 0);
            }
            return dimension3D;
        }

        /// <summary>
        /// Defines the area shown in the CAD view
        /// </summary>
        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            CDimension2D dimension2D = null;
            if (_ConstructedPoint != null)
            {
                var point2D = p_Transformation.Transform(_ConstructedPoint);
                dimension2D = new CDimension2D(
                    point2D.X,
                    point2D.Y,
                    0, 0);
            }
            return dimension2D;
        }
        
        public override void SetTypeSpecificCounter(int p_Value)
        {
            CFootingPointBuilder._FootingPointBuilderCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            return "_FPB_" + (++_FootingPointBuilderCounter).ToString("0000");
        }

        public override bool Contains(CMeasurement p_Measurement)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A footing point consists of one constructed point, representing the footing point, and two
        /// continuous lines interconnecting it
        /// </summary>
        public override IList<CMeasurement> ToMeasurements(CMeasurementFile p_MeasurementFile)
        {
            var measurements = new List<CMeasurement>();

            var privateMeasurementCollection = p_MeasurementFile.Measurements;
            var closestLinePoint = (CPoint)privateMeasurementCollection.Find(_ClosestLinePoint);
            if (_ConstructedPoint != null)
            {
                var constructedPoint = privateMeasurementCollection.GetSamePoint(_ConstructedPoint);
                if (constructedPoint == null)
                {
                    var samplingArray = p_MeasurementFile.GetSamplePoints(new[]{_Line.StartPoint, _Line.EndPoint, _PointToBeFooted});
                    constructedPoint = new CPoint(_ConstructedPoint, samplingArray)
                        {
                            MeasurementKind = EMeasurementKind.Cad
                        };
                    measurements.Add(constructedPoint);
                }
                var line1 = privateMeasurementCollection.GetLine(closestLinePoint, constructedPoint, true);
                if (line1 == null)
                {
                    line1 = new CLine(closestLinePoint, constructedPoint) {MeasurementKind = EMeasurementKind.Cad};
                    measurements.Add(line1);
                }
                var line2 = privateMeasurementCollection.GetLine(constructedPoint, _PointToBeFooted, true);
                if (line2 == null)
                {
                    line2 = new CLine(constructedPoint, _PointToBeFooted) {MeasurementKind = EMeasurementKind.Cad};
                    measurements.Add(line2);
                }
            }
            return measurements;
        }

        /// <summary>
        /// If a line to be added matches one that is already present, it's not to be added
        /// </summary>
        private bool IsLineToBeAdded(CPoint p_StartPoint, CPoint p_EndPoint, CMeasurementCollection p_Context)
        {
            CLine dummy;
            return IsLineToBeAdded(p_StartPoint, p_EndPoint, p_Context, out dummy);
        }

        /// <summary>
        /// If a line to be added matches one that is already present, it's not to be added
        /// </summary>
        private bool IsLineToBeAdded(CPoint p_StartPoint, CPoint p_EndPoint, CMeasurementCollection p_Context, out CLine p_ExistingLine)
        {
            if (p_StartPoint.Equals(p_EndPoint))
            {
                p_ExistingLine = null;
                return false;
            }
            p_ExistingLine = p_Context.GetLine(p_StartPoint, p_EndPoint, true);
            return p_ExistingLine == null;
        }

        private int GetNewMeasurementsCount(CMeasurementCollection p_Context)
        {
            var count = 0;
            if (_ConstructedPoint != null)
            {
                var closestPoint = (CPoint)p_Context.Find(_ClosestLinePoint);
                var constructedPoint = p_Context.GetSamePoint(_ConstructedPoint);
                if (constructedPoint == null)
                {
                    // if the constructed point is not yet in the PrivateMeasurementCollection,
                    // all three measurements will be added
                    count = 3;
                }
                else
                {
                    if (IsLineToBeAdded(closestPoint, constructedPoint, p_Context))
                    {
                        count++;
                    }
                    if (IsLineToBeAdded(constructedPoint, _PointToBeFooted, p_Context))
                    {
                        count++;
                    }
                }
            }
            return count;
        }


        public CPoint GetCloserPoint()
        {
            CPoint dummy;
            return GetCloserPoint(out dummy);
        }

        public CPoint GetCloserPoint(out CPoint p_FartherPoint)
        {
            if (_ConstructedPoint == null
                || _Line == null)
            {
                p_FartherPoint = null;
                return null;
            }
            else
            {
                if (_Line.StartPoint.ModelPoint.GetSlopeDist(_ConstructedPoint) < _Line.EndPoint.ModelPoint.GetSlopeDist(_ConstructedPoint))
                {
                    p_FartherPoint = _Line.EndPoint;
                    return _Line.StartPoint;
                }
                else
                {
                    p_FartherPoint = _Line.StartPoint;
                    return _Line.EndPoint;
                }
            }
        }

        /// <param name = "p_Context">   
        /// Used in case the results depend (completely or partially) on another point or line or plane contained in the point collection.
        /// </param>
        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            var resultList = new List<CResult>();

            var deviation = double.PositiveInfinity;

            if (_ConstructedPoint != null)
            {
                // Distance between the constructed point and the point to be footed
                // can't be zero: there is always an infinite number of vertical lines that are
                // always perpendicular to a given line and intersect it in one point
                double horDist = _ConstructedPoint.GetHorDist(_PointToBeFooted.ModelPoint);
                if (Math.Abs(horDist) > 1e-5)
                {
                    deviation = horDist;
                }
            }

            resultList.Add(new CResult(
                               "DISTHOR",
                               EResultValueType.eDistance,
                               deviation));
           
            return resultList;
        }

        /// <summary>
        /// Returns false when there is no constructed point or nothing would be added, and
        /// when the constructed point is farther than the maximum constructed point distance
        /// from the closer line end point or from the point to be footed
        /// </summary>
        public override bool ConsistencyCheck(CMeasurementCollection p_Context)
        {
            if (_ConstructedPoint == null 
                || GetNewMeasurementsCount(p_Context) == 0)
            {
                return false;
            }
            else
            {
                return CheckDistance();
            }
        }

        private bool CheckDistance()
        {
            return (_ClosestLinePoint.ModelPoint.GetSlopeDist(_ConstructedPoint) < CFootingPointBuilder.MaxConstructedPointDistance)
                   && (_PointToBeFooted.ModelPoint.GetSlopeDist(_ConstructedPoint) < CFootingPointBuilder.MaxConstructedPointDistance);
        }

        /// <summary>
        ///  The automatic measurements have changed, we can simply recalculate the measurements
        /// </summary>
        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }
        #endregion Methods


        #region Fields
        private static int _FootingPointBuilderCounter;
        #endregion Fields
    }
}
