using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// Defines an area on a measurable object delimited by an outline and which may be extruded by
    /// a given height or by a given slope height.
    /// </summary>
    public class CAreaVol : CMeasurement
    {
        #region attributes
        /// <summary>The boundary lines making up the measured area, the last one must be conncected to the first one.</summary>
        private IList<CLine> _BorderLines;

        /// <summary> volume height</summary>
        private double _Height;

        /// <summary>Slope volume height</summary>
        private double _SlopeHeight;

        /// <summary>Sequence to which this instance belongs to (might be null).</summary>
        private CSequence _Sequence;

        /// <summary>Incremental for each AreVol object</summary>
        private static int _AreaVolCounter;
        #endregion

        #region properties
        /// <summary>The border lines making up the measured area</summary>
        public virtual IList<CLine> BorderLines
        {
            get { return _BorderLines; }
            set { _BorderLines = value; }
        }

        /// <summary>Height above or below measured area</summary>
        public virtual double Height
        {
            get { return _Height; }
            set { _Height = value; }
        }

        /// <summary>(from <= v1.3.0 only): Slope height above or below measured area</summary>
        public double SlopeHeight
        {
            get { return _SlopeHeight; }
            set { _SlopeHeight = value; }
        }

        /// <summary>Sequence to which this instance belongs to (might be null).</summary>
        public virtual CSequence Sequence
        {
            get { return _Sequence; }
            set { _Sequence = value; }
        }
        #endregion 

        #region privates
        protected CAreaVol()
        {
        }
        #endregion

        #region construction / destruction
        /// <summary>Initilaizes a new instance of CAreaVol</summary>
        /// <param name="p_BorderLines">the boder lines that make up the Area</param>
        public CAreaVol(IList<CLine> p_BorderLines)
            : base(DateTime.UtcNow)
        {
            _BorderLines = p_BorderLines;
        }

        /// <summary>Sets the static counter</summary>
        internal static void SetCounter(int p_Value)
        {
            _AreaVolCounter = p_Value;
        }

        /// <summary>Sets the measurement type specific counter</summary>
        public override void SetTypeSpecificCounter(int p_Value)
        {
            _AreaVolCounter = p_Value;
        }
        #endregion

        #region overrides

        public override bool IsSame(CMeasurement p_Measurement)
        {
            CAreaVol l_AreaVol = p_Measurement as CAreaVol;
            if (l_AreaVol == null || !base.IsSame(p_Measurement) || _Height != l_AreaVol._Height || _SlopeHeight != l_AreaVol._SlopeHeight || _BorderLines.Count != l_AreaVol._BorderLines.Count)
            {
                return false;
            }

            for (Int32 i = 0; i < _BorderLines.Count; i++)
            {
                if (!_BorderLines[i].Equals(l_AreaVol._BorderLines[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>Refreshes all nested measurements, e.g. area vols' child elements</summary>
        /// <param name="p_Measurements">List of measurements a parent belongs to (or null if the measurement is a root node itself)</param>
        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            IList<CLine> l_NewBorderLines = new List<CLine>();

            CMeasurement l_Measurement;
            foreach (CLine l_BorderLine in _BorderLines)
            {
                l_Measurement = CMeasurement.FindInList(l_BorderLine.Id, p_Measurements);
                l_NewBorderLines.Add(l_Measurement as CLine);
            }
            _BorderLines = l_NewBorderLines;

            if (_Sequence != null)
            {
                _Sequence = (CSequence)CMeasurement.FindInList(_Sequence.Id, p_Measurements);
            }
        }

        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            CDimension2D l_ReturnValue = null;
            foreach (CMeasurement l_Measurement in _BorderLines)
            {
                l_ReturnValue += l_Measurement.GetDimension2D(p_Transformation);
            }

            return l_ReturnValue;
        }

        /// <summary>Determines if all children are in the specified projection</summary>
        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            foreach (CLine l_BorderLine in _BorderLines)
            {
                if (!l_BorderLine.StartPoint.IsInProjection(p_Projection, p_Measurements)
                ||  !l_BorderLine.EndPoint.IsInProjection(p_Projection, p_Measurements))
                {
                    return false;
                }
            }

            return true;
        }

        public override CDimension3D GetDimension()
        {
            CDimension3D l_ReturnValue = null;
            foreach (CMeasurement l_Measurement in _BorderLines)
            {
                l_ReturnValue += l_Measurement.GetDimension();
            }

            return l_ReturnValue;
        }

        /// <summary>gets a new id for the current type</summary>
        protected override string GetTypeSpecificId()
        {
            return "_F_" + (++_AreaVolCounter).ToString("0000");
        }

        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            List<CResult> l_ReturnValue = new List<CResult>
                                              {
                                                  new CResult("OUTLINESLOPE", EResultValueType.eDistance, GetSlopeOutline()),
                                                  new CResult("OUTLINEHOR", EResultValueType.eDistance, GetHorizontalOutline()),
                                                  new CResult("HORAREA", EResultValueType.eArea, GetHorizontalArea()),
                                                  new CResult("SLOPEAREA", EResultValueType.eArea, GetSlopeArea()),
                                                  new CResult("SLOPE", EResultValueType.eSlope, GetPlaneSlope()),
                                                  new CResult("SLOPEORIENTATION", EResultValueType.eAngle, GetSlopeOrientation()),
                                                  new CResult("VOLUME", EResultValueType.eVolume, GetVolume()),
                                                  new CResult("VOLHEIGHT", EResultValueType.eDistance, _Height),
                                                  new CResult("SLOPEVOL", EResultValueType.eVolume, GetSlopeVolume()),
                                                  new CResult("SLOPEHEIGHT", EResultValueType.eDistance, _SlopeHeight)
                                              };

            return l_ReturnValue;
        }

        /// <summary>
        /// Gets the plane fitted to the border lines
        /// </summary>
        /// <returns></returns>
        public virtual CPlane GetSlopePlane()
        {
            return COutlineHelper.GetSlopePlane(_BorderLines);
        }

        /// <summary>
        /// Gets plane slope in RAD
        /// </summary>
        /// <returns></returns>
        public virtual double GetPlaneSlope()
        {
            CPlane l_TestPlane = GetSlopePlane();
            return l_TestPlane.GetSlope(); // in RAD
        }

        /// <summary>
        /// Gets the slope orientation.
        /// </summary>
        /// <returns></returns>
        public virtual double GetSlopeOrientation()
        {
            CPlane l_TestPlane = CPlane.UpRightPlane(GetSlopePlane());
            double l_Orientation = Math.Atan2(l_TestPlane.Normal.DeltaEast, l_TestPlane.Normal.DeltaNorth);
            while (l_Orientation < 0)
            {
                l_Orientation += 2 * Math.PI;
            }
            return l_Orientation;
        }

        /// <summary>
        /// Returns area projected to <see cref="CProjectionPlane" />.XY
        /// </summary>
        /// <returns></returns>
        public virtual double GetHorizontalArea()
        {
            return COutlineHelper.GetHorizontalArea(_BorderLines);
        }

        /// <summary>
        /// Returns area of fitted plane
        /// </summary>
        /// <returns></returns>
        public virtual double GetSlopeArea()
        {
            return COutlineHelper.GetSlopeArea(_BorderLines);
        }

        /// <summary>
        /// Gets the volume based on horizontal area and height
        /// </summary>
        /// <returns></returns>
        public virtual double GetVolume()
        {
            if (Math.Abs(_Height) > 0.00001)
            {
                return GetHorizontalArea() * _Height;
            }
            return Double.NaN;
        }

        /// <summary>
        /// Gets the volume based on slope area and height
        /// </summary>
        /// <returns></returns>
        public virtual double GetSlopeVolume()
        {
            if (Math.Abs(_SlopeHeight) > 0.00001)
            {
                return GetSlopeArea() * _SlopeHeight;
            }
            return Double.NaN;
        }

        public virtual double GetSlopeOutline()
        {
            return COutlineHelper.GetSlopeOutline(_BorderLines);
        }

        public virtual double GetHorizontalOutline()
        {
            double l_ReturnValue = 0.0;

            foreach (CLine l_Line in _BorderLines)
            {
                l_ReturnValue += l_Line.GetHorDist();
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// Gets all vertices.
        /// </summary>
        /// <returns></returns>
        public virtual CPoint[] GetAllVertices()
        {
            List<CPoint> l_Points = new List<CPoint>();

            CLine l_CurrentLine = _BorderLines[0];
            l_Points.Add(l_CurrentLine.StartPoint);

            CPoint l_ConnectionPoint = l_CurrentLine.EndPoint;
            while (!ReferenceEquals(l_ConnectionPoint, l_Points[0]))
            {
                l_Points.Add(l_ConnectionPoint);
                l_CurrentLine = GetNeighbourBorderLine(l_CurrentLine, l_ConnectionPoint);
                if (l_CurrentLine == null)
                {
                    break;
                }

                if (l_ConnectionPoint.Equals(l_CurrentLine.StartPoint))
                {
                    l_ConnectionPoint = l_CurrentLine.EndPoint;
                }
                else
                {
                    l_ConnectionPoint = l_CurrentLine.StartPoint;
                }
            }

            return l_Points.ToArray();
        }

        /// <summary>
        /// Gets the neighbour border line.
        /// </summary>
        /// <param name="p_BoderLine">The border line to get the neighbour for.</param>
        /// <param name="p_ConnectionPoint">The connection point of the exisitng line where to connect.</param>
        /// <returns>Wil be null if no neighbour is found.</returns>
        private CLine GetNeighbourBorderLine(CLine p_BoderLine, CPoint p_ConnectionPoint)
        {
            CLine l_ReturnValue = null;

            foreach (CLine l_Line in _BorderLines)
            {
                if ((p_ConnectionPoint.Equals(l_Line.StartPoint) || p_ConnectionPoint.Equals(l_Line.EndPoint)) && (!l_Line.Equals(p_BoderLine)))
                {
                    l_ReturnValue = l_Line;
                    break;
                }
            }

            return l_ReturnValue;
        }

        /// <summary>
        /// Gets the projected vertices.
        /// </summary>
        /// <param name="p_Projection">The projection to project the vertices to.</param>
        /// <returns></returns>
        public virtual CPoint2D[] GetProjectedVertices(ITransformation3DTo2D p_Projection)
        {
            return COutlineHelper.GetProjectedVertices(_BorderLines, p_Projection);
        }

        /// <summary>
        /// Gets the center.
        /// </summary>
        /// <param name="p_Projection">The projection.</param>
        /// <returns></returns>
        public virtual CPoint2D GetCenter(ITransformation3DTo2D p_Projection)
        {
            CPoint2D[] l_Points = GetProjectedVertices(p_Projection);

            if (l_Points == null || l_Points.Length == 0)
            {
                return null;
            }

            return CPolygon2D.GetCenter(l_Points);
        }

        /// <summary>
        /// Determines whether this polygon contains the specified measurement.
        /// </summary>
        /// <param name="p_Measurement">The point to check for containment.</param>
        /// <returns>
        /// 	<c>true</c> if it contains the specified measurement; otherwise, <c>false</c>.
        /// </returns>
        public override bool Contains(CMeasurement p_Measurement)
        {
            foreach (CLine l_Line in _BorderLines)
            {
                if (l_Line.Equals(p_Measurement))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Determines whether this instance contains the specified point as one of its vertices</summary>
        /// <param name="p_Point">The point to check</param>
        /// <returns><c>true</c> if this instance contains the specified point; otherwise, <c>false</c>.</returns>
        public bool ContainsVertex(CPoint p_Point)
        {
            if (p_Point != null)
            {
                foreach (CLine l_Line in _BorderLines)
                {
                    if (l_Line.StartPoint.Equals(p_Point) || l_Line.EndPoint.Equals(p_Point))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the given border lines are the same as the <see cref="BorderLines"/> of this instance.
        /// </summary>
        /// <param name="p_BoderLines">The lines to check</param>
        /// <returns><c>true</c> if this object's border lines are the same as the given list</returns>
        public virtual bool HasSameBorder(IList<CLine> p_BoderLines)
        {
            if (_BorderLines.Count != p_BoderLines.Count)
            {
                return false;
            }

            foreach (CLine l_BorderLine in p_BoderLines)
            {
                if (!Contains(l_BorderLine))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion
    }
}
