using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;


namespace CyleNor.GeoModel.Common
{


    /// <summary>
    /// A class containing the targeted point and the measured point, used to 
    /// store targeted points which have not been measured as well. 
    /// </summary>
    public class CProjectionSetOutItem  : CIdentifiedObject
    {
        #region Properties
        public virtual CPoint2D TargetedPoint
        {
            get { return _TargetedPoint; }
            set { _TargetedPoint = value; }
        }

        public virtual String MeasuredPointId
        {
            get { return _MeasuredPointId; }
            set { _MeasuredPointId = value; }
        }
        #endregion Properties

        #region Constructors

        public CProjectionSetOutItem(CPoint2D p_TargetedPoint) : this(p_TargetedPoint, null)
        {
        }

        public CProjectionSetOutItem(CPoint2D p_TargetedPoint, String p_MeasuredPointId)
        {
            _TargetedPoint = p_TargetedPoint;
            _MeasuredPointId = p_MeasuredPointId;
        }

        protected CProjectionSetOutItem()
        {
            //required for serialization
        }
        #endregion Constructors

        #region Methods

        public virtual void GetDeviation(CAlignment p_Alignment, CMeasurementCollection p_Context,
                                         out double p_DeviationOnPlane, out double p_DeviationFromPlane)
        {
            var projectionSurface = p_Alignment.ProjectionSurface;
            var targetedPoint3D = projectionSurface.Projection.GetPoint3D(_TargetedPoint);            
            CModelPoint measuredPoint3D = null;            
            if (!String.IsNullOrEmpty(_MeasuredPointId))
            {                
                measuredPoint3D = ((CPoint)p_Context.Find(_MeasuredPointId)).ModelPoint;
            }
            projectionSurface.Projection.Plane.GetDeviation(targetedPoint3D, measuredPoint3D,
                                               out p_DeviationOnPlane, out p_DeviationFromPlane);
        }

        #endregion Methods

        #region Fields

        private CPoint2D _TargetedPoint;
        private String _MeasuredPointId;
        #endregion Fields
    }

    /// <seealso cref="CAlignment"/>
    public class CProjectionSetOut : CMeasurement
    {
        #region Properties

        public virtual CAlignment Alignment
        {
            get { return _Alignment; }
            set {
                _Alignment = value; 
            }
        }

        /// <summary>
        /// Contains the points where user wants to set out the projection of the alignment that has 
        /// been defined for the projection set out.
        /// </summary>
        public virtual IList<CProjectionSetOutItem> TargetedPoints
        {
            get { return _TargetedPoints; }
            set { _TargetedPoints = value; }
        }
        #endregion Properties

        /// <summary>
        /// Contains the points where user wants to set out the projection of the alignment that has 
        /// been defined for the projection set out.
        /// </summary>
        private IList<CProjectionSetOutItem> _TargetedPoints = new List<CProjectionSetOutItem>();

        #region Constructors
        
        /// <summary>
        /// Required for serialization
        /// </summary>
        protected CProjectionSetOut()
        {
        }

        /// <param name="p_Alignement"> The alignment we want to set out. </param>
        /// <param name="p_TargetedPoints">
        /// A list containing the points where user wants to set out the projection of the alignment. 
        /// The points still need to be assigned to a plane and projected onto the projection.
        /// </param>
        public CProjectionSetOut(CAlignment p_Alignement, IList<CProjectionSetOutItem> p_TargetedPoints)
            : base(DateTime.UtcNow)
        {
            _Alignment = p_Alignement;
            _TargetedPoints = p_TargetedPoints;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Returns the list of all results derived from the current measurement.
        /// </summary>
        /// <param name = "p_Context">   
        /// Used in case the results depend (completely or partially) on another point or line or plane contained in the point collection.
        /// </param>
        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            if (_Alignment == null || _Alignment.ProjectionSurface == null)
            {               
                return new List<CResult> ();
            }

            var projectionSurface = _Alignment.ProjectionSurface;
            var resultList = new List<CResult>
                {
                    new CResult("SCANOUTLINE", EResultValueType.eDistance, projectionSurface.GetScanOutline()),
                    new CResult("SCANAREA", EResultValueType.eArea, projectionSurface.GetScanArea()),
                    new CResult("SLOPE", EResultValueType.eSlope, projectionSurface.GetScanSlope()),
                    new CResult("SCANVOLUME", EResultValueType.eVolume, GetScanVolume(p_Context))
                };
            return resultList;
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _ProjectionSetOutCounter = p_Value;
        }

        protected override string GetTypeSpecificId()
        {
            return "_PS_" + (++_ProjectionSetOutCounter).ToString("0000");
        }

        /// <summary>
        /// Each projection set out is always accompanied by a MeasuredPoint, which
        /// represents the point along the border of the polygon.
        /// </summary>
        public override void SetMeasurementFile(string p_MeasurementFileName)
        {
            base.SetMeasurementFile(p_MeasurementFileName);
            for (var i = 0; i < _TargetedPoints.Count; i++)
            {
                if (!String.IsNullOrEmpty(_TargetedPoints[i].MeasuredPointId))
                {
                    var lastSlashIndex = _TargetedPoints[i].MeasuredPointId.LastIndexOf('/');
                    string measuredID;
                    if (lastSlashIndex >= 0)
                    {
                        measuredID = p_MeasurementFileName + _TargetedPoints[i].MeasuredPointId.Substring(lastSlashIndex);
                    }
                    else
                    {
                        measuredID = p_MeasurementFileName + "/" + _TargetedPoints[i].MeasuredPointId;
                    }
                    _TargetedPoints[i] = new CProjectionSetOutItem(_TargetedPoints[i].TargetedPoint, measuredID);
                }
            }
        }

        public override bool IsSame(CMeasurement p_Measurement)
        {
            var comparedProjectionSetOut = p_Measurement as CProjectionSetOut;
            if (comparedProjectionSetOut == null 
                || !base.IsSame(p_Measurement)
                || !_Alignment.Equals(comparedProjectionSetOut._Alignment)
                || _TargetedPoints.Count != comparedProjectionSetOut._TargetedPoints.Count)
            {
                return false;
            }

            for (var i = 0; i < _TargetedPoints.Count; i++)
            {
                if (!_TargetedPoints[i].Equals(comparedProjectionSetOut._TargetedPoints[i]))
                {
                    return false;
                }
            }
            return true;
        }


        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {            
            return null;
        }

        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            var alignment = FindInList(_Alignment.Id, p_Measurements);
            _Alignment = alignment as CAlignment;
          
            // copies the list of targeted points
            var newTargetedPoints = new List<CProjectionSetOutItem>();
            foreach (var item in _TargetedPoints)
            {                
                newTargetedPoints.Add(item);
            }
            _TargetedPoints = newTargetedPoints;
        }

        /// <summary>
        /// No dimension is available for a projection set out
        /// </summary>
        public override CDimension3D GetDimension()
        {
            return null;
        }

        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }

        /// <summary>
        /// Returns the center of the BorderLines polygon
        /// </summary>
        public CPoint2D GetCenter(ITransformation3DTo2D p_Projection)
        {
            if (_Alignment == null || _Alignment.ProjectionSurface == null)
            {
                return null;
            }
            var points = COutlineHelper.GetProjectedVertices(_Alignment.ProjectionSurface.BorderLines, p_Projection);
            if (points == null
                || points.Length == 0)
            {
                return null;
            }

            var xTotal = 0.0;
            var yTotal = 0.0;
            foreach (var point in points)
            {
                xTotal += point.X;
                yTotal += point.Y;
            }
            return new CPoint2D(xTotal/points.Length, yTotal/points.Length);

        }

        public CProjectionSetOutItem GetItem(CPoint p_Point)
        {
            for (var i = 0; i < _TargetedPoints.Count; i++)
            {
                var item = _TargetedPoints[i];
                if (item.MeasuredPointId == p_Point.Id)
                {
                    return item;
                }
            }
            return null;
        }

        public List<CProjectionSetOutItem> GetNeighbours(CProjectionSetOutItem p_SetOutItem)
        {
            if (_Alignment == null || !(_Alignment.PointCloud is CGrid))
            {
                throw new ArgumentException();
            }
            var foundItems = new List<CProjectionSetOutItem>();
            var cellWidth = ((CGrid) _Alignment.PointCloud).Dx;
            var targetedPoint = p_SetOutItem.TargetedPoint;
            foreach (var item in TargetedPoints)
            {
                var dist = targetedPoint.GetDistance(item.TargetedPoint);
                if (dist > 1e-5 && Math.Abs(dist - cellWidth) < 1e-5)
                {
                    foundItems.Add(item);
                }
            }
            return foundItems;
        }

        /// <summary>
        /// Volume = d * A
        /// Where d = Mean height deviation
        /// A = X * Y
        /// X and Y are the relative distance between the points.
        /// If we know the amount of targeted points, we can get the absolute distance between each 
        /// of them, therefore the scan area.
        /// Scan VOLUME = Average height deviation * Scan Area
        /// </summary>
        public double GetScanVolume(CMeasurementCollection p_Context)
        {
            return Math.Abs(GetMeanDeviationFromPlane(p_Context) * _Alignment.ProjectionSurface.GetScanArea());
        }

        internal static void SetCounter(int p_Value)
        {
            CProjectionSetOut._ProjectionSetOutCounter = p_Value;
        }

        /// <summary>
        /// Mean height deviation is the average of all these distances between measured and targeted points.
        /// </summary>
        public double GetMeanDeviationFromPlane(CMeasurementCollection p_Context)
        {
            if (_Alignment == null)
            {
                return 0.0;
            }
            var totalDeviation = 0.0;
            var setOutItemsCount = 0;
            foreach (var item in _TargetedPoints)
            {
                double deviationOnPlane;
                double deviationFromPlane;
                item.GetDeviation(_Alignment, p_Context, out deviationOnPlane, out deviationFromPlane);
                if (!double.IsNaN(deviationFromPlane))
                {
                    totalDeviation += deviationFromPlane;
                    setOutItemsCount++;
                }
            }
            return setOutItemsCount == 0 ? 0.0 : totalDeviation / setOutItemsCount;
        }

        public override bool Contains(CMeasurement p_Measurement)
        {
            foreach (var targetedPoint in _TargetedPoints)
            {
                if (targetedPoint.MeasuredPointId == p_Measurement.Id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if the measurement is "measured", i.e. contains it and has been 
        /// assigned to a point in the targeted projection, otherwise false
        /// </summary>
        public virtual bool BorderContains(CMeasurement p_Measurement)
        {
            if (_Alignment == null
                || _Alignment.ProjectionSurface == null)
            {
                return false;
            }
            return _Alignment.ProjectionSurface.Contains(p_Measurement);
        }

        #endregion Methods

        #region Fields

        private CAlignment _Alignment;
        private static int _ProjectionSetOutCounter;

        #endregion Fields
    }
}
