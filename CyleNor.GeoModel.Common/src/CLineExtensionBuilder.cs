using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;


namespace CyleNor.GeoModel.Common
{
   
    /// <summary>
    /// 	Calculates a Line Extension, given an existing line
    /// and the desired lenght of extension. It creates automatically
    /// a camera measurement for the adjusted measurement and a normal
    /// measurement between the two points.
    /// </summary>
    public class CLineExtensionBuilder : CCadBuilder
    {
       
        private CLine _Line;

        /// <summary>
        /// 	Gets the line containing the constructed point.
        /// </summary>
        public CLine Line
        {
            get { return _Line; }
        }

        public double Length
        {
            get { return _Length; }
        }

        #region Constructors

        public CLineExtensionBuilder(CLine p_Line)
        {
            _Line = p_Line;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Sets the extension length and marks the builder as modified
        /// </summary>
        public void SetLength(double p_Length)
        {
            _Length = p_Length;
            SetModified();
        }

       
        /// <summary>
        /// 	True if the length is a valid (if the length has been set by the user).
        /// </summary>
        public bool IsValidLength()
        {
            return (!double.IsNaN(_Length));
        }


        /// <summary>
        /// As for FootingPointBuilder, we need to add two measurements
        /// </summary>
        public override IList<CMeasurement> ToMeasurements(CMeasurementFile p_MeasurementFile)
        {
            var privateMeasurementCollection = p_MeasurementFile.Measurements;
            var measurements = new List<CMeasurement>();
            var constructedPoint = GetEndPoint(_Line, _Length);
            var finalPoint = privateMeasurementCollection.GetSamePoint(constructedPoint);
            if (finalPoint == null)
            {
                var samplingArray = p_MeasurementFile.GetSamplePoints(new[]{_Line.StartPoint, _Line.EndPoint});
                finalPoint = new CPoint(constructedPoint, samplingArray) {MeasurementKind = EMeasurementKind.Cad};
                measurements.Add(finalPoint);
            }
            if (privateMeasurementCollection.GetLine(_Line.EndPoint, finalPoint, true) == null 
                && !finalPoint.ModelPoint.IsInSphere(_Line.EndPoint.ModelPoint, 1e-5))
            {
                var extensionLine = new CLine(_Line.EndPoint, finalPoint) {MeasurementKind = EMeasurementKind.Cad};
                measurements.Add(extensionLine);
            }

            return measurements;
        }

        public CModelPoint GetEndPoint(CLine p_Line, double p_Length)
        {
            var linePortion = GetLinePortion(p_Line, p_Length / p_Line.GetSlopeDist());
            if (linePortion != null)
            {
                return new CModelPoint(p_Line.EndPoint.ModelPoint, linePortion);
            }
            return null;
        }

        /// <summary>
        /// No consistency check because the result can have an infinite number of solutions
        /// </summary>
        public override bool ConsistencyCheck(CMeasurementCollection p_Context)
        {
            return true;
        }

        /// <param name = "p_Context">   
        /// Used in case the results depend (completely or partially) on another point or line or plane contained in the point collection.
        /// </param>
        /// <param name = "p_Projection"> 
        /// The projection, used when a measurement contains 2D results.
        /// </param>
        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            var resultList = new List<CResult>();

            if (double.IsNaN(_Length))
            {
                resultList.Add(new CResult(
                                   "DISTSLOPE", 
                                   EResultValueType.eDistance,
                                   double.PositiveInfinity));
            }
            else
            {
                resultList.Add(new CResult(
                                   "DISTSLOPE", 
                                   EResultValueType.eDistance, 
                                   _Length));
            }
            
            return resultList;
        }

        /// <summary>
        /// This building depends on the line
        /// </summary>
        public override bool Contains(CMeasurement p_Measurement)
        {
            return _Line != null && _Line.Equals(p_Measurement);
        }

        /// <summary>
        /// Returns the dimension of the point for which the extension has been 
        /// calculated
        /// </summary>
        public override CDimension3D GetDimension()
        {
            if (!IsValidLength())
            {
                return null;
            }

            var extensionPoint = GetEndPoint(_Line, _Length);
            return new CDimension3D(extensionPoint.East, extensionPoint.North, extensionPoint.H, 0, 0, 0);
        }

        /// <summary>
        /// Returns the dimension in 2d of the point for which the extension has been 
        /// calculated        
        /// </summary>
        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            if (!IsValidLength())
            {
                return null;
            }
            var extensionPoint = GetEndPoint(_Line, _Length);
            var point2 = p_Transformation.Transform(extensionPoint);
            return new  CDimension2D(point2.X, point2.Y, 0, 0);
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            CLineExtensionBuilder._LineExtensionBuilderCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            return "_LEB_" + (++_LineExtensionBuilderCounter).ToString("0000");
        }

        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            _Line = (CLine)FindInList(_Line.Id, p_Measurements);
        }

        /// <summary>
        /// The measurements changed, there is no need to change the builder
        /// </summary>
        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }

        #endregion Methods

        #region Fields

        private static int _LineExtensionBuilderCounter;

        private double _Length = double.NaN;
       
        #endregion Fields
    }
}
