using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Tools;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// Class to support a CMeasurement collection.
    /// This is a Generic List of CMeasurement objects from the CyleNor.GeoModel.Common namespace.
    /// CMeasurementCollection extends List&lt;CMeasurement&gt; object with methods
    /// to find an object with a specific "Id".
    /// It is also possible to find the measurements with a specific type
    /// </summary>
    public class CMeasurementCollection : List<CMeasurement>
    {
        #region Methods
        public CMeasurementCollection() : base() { }
        public CMeasurementCollection(IEnumerable<CMeasurement> p_Measurements) : base()
        {
            if (p_Measurements != null)
            {
                foreach(CMeasurement measurement in p_Measurements)
                    Add(measurement);
            }
        }
        #endregion Methods
        #region Add methods
        /// <summary>
        /// Adds a Measurement to the list
        /// </summary>
        /// <param name="p_Measurment"></param>
        public void Add(CMeasurement p_Measurment)
        {
            lock (this)
            {
                base.Add(p_Measurment);
            }
        }
        /// <summary>
        /// Adds a Measurement and the measurements it contains to the list
        /// </summary>
        /// <param name="p_Measurement"></param>
        internal void AddCorrectedMeasurement(CMeasurement p_Measurement, String p_FileName)
        {
            lock (this)
            {
                p_Measurement.SetMeasurementFile(p_FileName);
                p_Measurement.AdjustNestedMeasurements(this);
                Add(p_Measurement);
            }
        }
        internal void AddCorrectedMeasurements(IList<CMeasurement> p_Measurements, String p_FileName)
        {
            lock (this)
            {
                foreach (CMeasurement measurement in p_Measurements)
                {
                    AddCorrectedMeasurement(measurement, p_FileName);
                }
            }
        }
        
        #endregion Add methods
        #region Delete methods
        internal virtual void PermanentlyDeleteMeasurement(CMeasurement p_Measurement)
        {
            String measurementId = p_Measurement.Id;
            CMeasurement temp;
            lock (this)
            {
                temp = Find(measurementId);
                if (temp != null)
                    Remove(temp);
            }
        }
        
        internal virtual void PermanentlyDeleteMeasurements(IList<CMeasurement> p_Measurements)
        {
            lock (this)
            {
                foreach (CMeasurement measurement in p_Measurements)
                {
                    PermanentlyDeleteMeasurement(measurement);
                }
            }
        }

        #endregion Delete methods
        #region Get methods
        
        public CDimension3D GetDimension()
        {
            CDimension3D dimension = null;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    if (!measurement.Deleted)
                    {
                        dimension += measurement.GetDimension();
                    }
                }
            }
            return dimension;
        }

        ///<summary>
        ///Returns the MeasurementCount of the model as the Count property of the collection
        ///where removes by caused of DoitToReRedoIt are deleted measurements.
        ///</summary>
        public virtual Int32 MeasurementCount
        {
            get
            {
                int count = 0;
                lock (this)
                {
                    foreach (CMeasurement measurement in this)
                    {
                        if (!measurement.Deleted)
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
        }

        public virtual Int32 RealMeasurementCount
        {
            get
            {
                int count = 0;
                lock (this)
                {
                    foreach (CMeasurement measurement in this)
                    {
                        if (!measurement.Deleted && !(measurement is CSnapshot) && !(measurement is CReferenceHeight)&& !(measurement is CMeasurementError) && !(measurement is CMeasurementBuilder))
                        {
                            count++;
                        }
                    }
                }
                return count;
            }
        }
        
        
        ///<summary>
        ///Returns the count of the measurements from the model, from the same type as those from the parameter.
        ///</summary>
        public Int32 GetMeasurementCount(Type p_MeasurementType)
        {
            int count = 0;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    if (!measurement.Deleted)
                    {
                        if (measurement.GetType() == p_MeasurementType)
                        {
                            count++;
                        }
                    }
                }
            }
            return count;
        }

        ///<summary>
        ///Finds a measurement using equals on ( Id | ShortId ).
        ///</summary>
        public CMeasurement Find(CMeasurement p_Measurement)
        {
            if(p_Measurement == null)
                return null;
            return Find(p_Measurement.Id);
        }
        
        ///<summary>
        ///Finds a measurement based on the id or the short id.
        ///</summary>
        public CMeasurement Find(String p_MeasurementId)
        {
            lock (this)
            {
                return Find(p_Measurement => p_MeasurementId.Length != p_Measurement.Id.Length ? p_MeasurementId.Equals(p_Measurement.GetShortId()) : p_MeasurementId.Equals(p_Measurement.Id));
            }
        }
        
        /// <summary>
        /// Returns a List of points at a distance less or equal than the Sphere radius from the input Point.
        /// </summary>
        /// <param name="p_SensorPoint">The center of the sphere.</param>
        /// <param name="p_Radius">The radius of the sphere.</param>
        /// <param name="p_SensorLocation">The current sensor location.</param>
        /// <returns>A list of points</returns>
        public List<CPoint> GetPointsInSphere(CSensorPoint p_SensorPoint, Double p_Radius, CSensorLocation p_SensorLocation)
        {
            if (p_SensorPoint == null)
                return new List<CPoint>();
            if (p_SensorLocation == null)
                return GetPointsInSphere(p_SensorPoint, p_Radius);
            CModelPoint modelPoint = new CModelPoint(p_SensorPoint, p_SensorLocation);
            return GetPointsInSphere(modelPoint, p_Radius);
        }

        public List<CPair<CPoint, Double>> GetSnappedPoints(CSensorPoint p_SensorPoint, Double p_Radius, CSensorLocation p_SensorLocation)
        {
            List<CPoint> inSphere = GetPointsInSphere(p_SensorPoint, p_Radius, p_SensorLocation);
            List<CPair<CPoint, Double>> snappedPoints = new List<CPair<CPoint, Double>>();
            if (p_Radius > 1e-5)
            {
                CModelPoint modelPoint = null;
                if (p_SensorLocation != null)
                    modelPoint = new CModelPoint(p_SensorPoint, p_SensorLocation);
                Double d;
                List<Double> distances = new List<Double>();
                lock (this)
                {
                    foreach (CPoint item in inSphere)
                    {
                        d = modelPoint == null ? 
                            p_SensorPoint.GetDist(item.SensorPoint) : 
                            modelPoint.GetSlopeDist(item.ModelPoint);

                        snappedPoints.Add(new CPair<CPoint, Double>(item, d));
                        distances.Add(d);
                    }
                }
                while (snappedPoints.Count > MaxSnappedPointCount)
                {
                    Int32 farthest = 0;
                    for (Int32 i = 1; i < distances.Count; i++)
                    {
                        if (distances[i] > distances[farthest])
                            farthest = i;
                    }
                    snappedPoints.RemoveAt(farthest);
                    distances.RemoveAt(farthest);
                }
            }
            return snappedPoints;
        }

        protected const Int32 MaxSnappedPointCount = 6;

        public CPoint GetSamePoint(CModelPoint p_ModelPoint)
        {
            IList<CPoint> pins = GetPointsInSphere(p_ModelPoint, 1e-5);
            if (pins.Count <= 0)
                return null;
            return pins[0];
        }

        /// <summary>
        /// Returns a List of points at a distance less or equal than the Sphere radius from the input Point.
        /// </summary>
        /// <param name="p_Point">The center point of the sphere.</param>
        /// <param name="p_Radius">The radius of the sphere.</param>
        /// <returns>A list of points</returns>
        public List<CPoint> GetPointsInSphere(CPoint p_Point, Double p_Radius)
        {
            return GetPointsInSphere(p_Point.ModelPoint, p_Radius);
        }

        /// <summary>
        /// Returns a list of points at a distance less or equal than the Sphere radius from the specified point.
        /// </summary>
        /// <param name="p_ModelPoint">The center point of the sphere.</param>
        /// <param name="p_Radius">The radius of the sphere.</param>
        /// <returns>A list of points.</returns>
        public List<CPoint> GetPointsInSphere(CModelPoint p_ModelPoint, Double p_Radius)
        {
            List<CPoint> points = new List<CPoint>();
            CPoint comparePoint;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    comparePoint = measurement as CPoint;
                    if ((comparePoint != null) && 
                        !comparePoint.Deleted && 
                        comparePoint.ModelPoint.IsInSphere(p_ModelPoint, p_Radius))
                    {
                        points.Add(comparePoint);
                    }
                }
            }
            return points;
        }

        /// <summary>
        /// Returns a list of points at a distance less or equal than the Sphere radius from the specified point.
        /// </summary>
        /// <param name="p_SensorPoint">The center point of the sphere.</param>
        /// <param name="p_Radius">The radius of the sphere.</param>
        /// <returns>A list of points.</returns>
        public List<CPoint> GetPointsInSphere(CSensorPoint p_SensorPoint, Double p_Radius)
        {
            List<CPoint> points = new List<CPoint>();
            CPoint comparePoint;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    comparePoint = measurement as CPoint;
                    if ((comparePoint != null) &&
                        !comparePoint.Deleted &&
                        comparePoint.SensorPoint.GetDist(p_SensorPoint) <= p_Radius)
                    {
                        points.Add(comparePoint);
                    }
                }
            }
            return points;
        }
        /// <summary>
        /// Checks if a number of at least p_MinCount measurements of this type are contained in the collection
        /// </summary>
        /// <param name="p_MeasurementType"></param>
        /// <param name="p_MinCount"></param>
        /// <returns></returns>
        public virtual Boolean HasMeasurementCount(Type p_MeasurementType, Int32 p_MinCount)
        {
            Int32 count = 0;
            lock (this)
            {
                for (Int32 i = 0; i < Count && count < p_MinCount; i++)
                {
                    if (!this[i].Deleted && this[i].GetType() == p_MeasurementType)
                    {
                        count++;
                    }
                }
            }
            return count >= p_MinCount;
        }

        ///<summary>
        ///Returns the first measurement with the same type as the measurement input parameter from the model,
        ///where the measurements caused by  DoitToReRedoIt are not considered.
        ///</summary>
        ///<param name="p_MeasurementType">Represents the type of measurement.</param>
        ///<returns>First measurement with the same type as the input parameter</returns>
        public virtual CMeasurement GetFirstMeasurement(Type p_MeasurementType)
        {
            return GetNextMeasurement(-1, p_MeasurementType);
        }
        
        ///<summary>
        ///Returns the first measurement from the model, where the measurements caused by
        ///DoitToReRedoIt are not considered.
        ///</summary>
        ///<returns>The first list measurement</returns>
        public virtual CMeasurement GetFirstMeasurement()
        {
            return GetNextMeasurement(-1, null);
        }
        
        ///<summary>
        ///Returns the last measurement with the same type as the measurement input parameter from the model,
        ///where the measurements caused by  DoitToReRedoIt are not considered.
        ///In case the collection contains a deleted error measurement, it will not be considered.
        ///</summary>
        ///<param name="p_MeasurementType">Represents the type of measurement.</param>
        ///<returns>Last measurement with the same type as the input parameter</returns>
        private CMeasurement GetLastMeasurement(Type p_MeasurementType)
        {
            CMeasurement measurement;
            lock (this)
            {
                measurement = GetPreviousMeasurement(Count, p_MeasurementType);
            }
            return measurement;
        }
        
        ///<summary>
        ///Returns the last measurement from the model.
        ///</summary>
        ///<returns>Last measuremet in model</returns>
        public virtual CMeasurement GetLastMeasurement()
        {
            CMeasurement measurement;
            lock (this)
            {
                measurement = Count > 0 ? this[Count - 1] : null;
            }
            return measurement;
        }

        public virtual T GetLastMeasurement<T>()
            where T : CMeasurement
        {
            return GetLastMeasurement(typeof(T)) as T;
        }
     
        ///<summary>
        ///Returns the previous measurement with the specified type and with
        ///an index less than the input parameter index from the model, where the measurements
        ///caused by DoitToReRedoIt are not considered.
        ///In case the collection contains a deleted error measurement, it will not be considered.
        /// </summary>
        ///<param name="p_Index">An index</param>
        ///<param name="p_MeasurementType">Represents the type of measurement.</param>
        ///<returns>Previous measurement with the specified type</returns>
        public virtual CMeasurement GetPreviousMeasurement(Int32 p_Index, Type p_MeasurementType)
        {
            lock (this)
            {
                for (Int32 i = p_Index - 1; i >= 0; i--)
                {
                    if (!this[i].Deleted)
                    {
                        if (p_MeasurementType == null || this[i].GetType() == p_MeasurementType)
                            return this[i];
                    }
                }
            }
            return null;
        }

        ///<summary>
        ///Returns the previous measurement with an index less than the index of the input
        ///parameter measurement from the model, where the measurements
        ///caused by DoitToReRedoIt are not considered.
        ///In case the collection contains a deleted error measurement, it will not be considered.
        ///</summary>
        ///<param name="p_Measurement">Represents the measurement which is located in the collection.</param>
        ///<returns>Previous measurement</returns>
        public virtual CMeasurement GetPreviousMeasurement(CMeasurement p_Measurement)
        {
            return GetPreviousMeasurement(IndexOf(p_Measurement), null);
        }
        
        ///<summary>
        ///Returns the previous measurement valid with the same type as the measurement class and with
        ///an index less than the measurement Index from the model, where the measurements
        ///caused by DoitToReRedoIt are not considered.
        ///In case the collection contains a deleted error measurement, it will not be considered.
        /// </summary>
        ///<param name="p_Measurement">Represents the measurement which is located in the collection.</param>
        ///<param name="p_MeasurementType">Represents the type of the measurement.</param>
        ///<returns>Previous measurement with the same type as the input parameter measurement</returns>
        public virtual CMeasurement GetPreviousMeasurement(CMeasurement p_Measurement, Type p_MeasurementType)
        {
            return GetPreviousMeasurement(IndexOf(p_Measurement), p_MeasurementType);
        }

        ///<summary>
        ///Returns the next measurement after the input parameter measurement
        ///</summary>
        ///<param name="p_Measurement">Represents the measurement which is located in the collection.</param>
        ///<returns>The next measurement</returns>
        public virtual CMeasurement GetNextMeasurement(CMeasurement p_Measurement)
        {
            return GetNextMeasurement(IndexOf(p_Measurement), null);
        }
        
        ///<summary>
        ///Returns the next measurement valid with the specified type after the input parameter measurement.
        ///In case the collection contains a deleted error measurement, it will not be considered.
        ///</summary>
        ///<param name="p_Measurement">Represents the measurement which is located in the collection.</param>
        ///<param name="p_MeasurementType">Represents the type of measurement.</param>
        ///<returns>The next measurement with the specified type</returns>
        public virtual CMeasurement GetNextMeasurement(CMeasurement p_Measurement, Type p_MeasurementType)
        {
            return GetNextMeasurement(IndexOf(p_Measurement), p_MeasurementType);
        }

        ///<summary>
        ///Returns the next measurement valid with the specified type from a position given
        ///by the parameter Index. In case the collection contains a deleted error measurement, it will not 
        ///be considered.
        ///</summary>
        ///<param name="p_MeasurementType">Represents the type of measurement.</param>
        ///<returns>The next measurement with the same type as the input parameter</returns>
        public virtual CMeasurement GetNextMeasurement(Int32 p_Index, Type p_MeasurementType)
        {
            lock (this)
            {
                for (Int32 i = p_Index + 1; i < Count; i++)
                {
                    if (!this[i].Deleted)
                    {
                        if (p_MeasurementType == null || this[i].GetType() == p_MeasurementType)
                            return this[i];
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// returns the first measurement builder from the collection
        /// </summary>
        /// <returns></returns>
        public virtual CMeasurementBuilder GetFirstBuilder()
        {
            lock (this)
            {
                for (Int32 i = 0; i < Count; i++)
                {
                    CMeasurementBuilder builder = this[i] as CMeasurementBuilder;
                    if (builder != null)
                    {
                        return builder;
                    }
                }
            }
            return null;
        }
        
        public virtual CMeasurementBuilder GetLastBuilder()
        {
            lock (this)
            {
                for (Int32 i = Count - 1; i >= 0; i--)
                {
                    CMeasurementBuilder builder = this[i] as CMeasurementBuilder;
                    if (builder != null)
                    {
                        return builder;
                    }
                }
            }
            return null;
        }
        ///<summary>
        ///Returns the neighbour line of a Line measurement, from the collection
        /// </summary>
        ///<param name="p_Line">Represents the line</param>
        ///<param name="p_ConnectionPoint">Represents the point that both Lines have in common</param>
        public CLine GetNeighbourLine(CLine p_Line, CPoint p_ConnectionPoint)
        {
            CLine result = null;
            CLine temp;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    temp = measurement as CLine;

                    if (temp != null)
                    {
                        if (p_ConnectionPoint.Equals(temp.StartPoint) ||
                            p_ConnectionPoint.Equals(temp.EndPoint))
                        {
                            if (!temp.Equals(p_Line))
                            {
                                result = temp;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        ///<summary>
        ///Returns all lines from the collection connected to the point
        /// </summary>
        ///<param name="p_Point">The ledge point of the lines</param>
        public List<CLine> GetLinesFromPoint(CPoint p_Point, Boolean p_ConsiderStartPoint, Boolean p_ConsiderEndPoint)
        {
            List<CLine> lines = new List<CLine>();
            CLine line;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    line = measurement as CLine;
                    if (line != null && !line.Deleted)
                    {
                        if ((p_ConsiderStartPoint &&
                            line.StartPoint.Equals(p_Point)) ||
                            (p_ConsiderEndPoint &&
                            line.EndPoint.Equals(p_Point)))
                        {
                            lines.Add(line);
                        }
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// if the line is a part of an open polygon it returns a valid poygon start point --> polygon not closed
        /// otherwise null
        /// </summary>
        /// <param name="p_Line"></param>
        /// <returns></returns>
        public CPoint GetFirstPointInOpenPolygon(CLine p_Line)
        {
            CLine crtLine = p_Line;
            CPoint previousPoint = null;
            CPoint crtPoint = p_Line.StartPoint;
            lock (this)
            {
                while (crtPoint != null && !IsPolygonStartPoint(crtPoint))
                {
                    List<CLine> lines = GetLinesFromPoint(crtPoint, true, true);
                    if (lines.Count > 2)
                    {
                        // branching happened --> no valid polygon start point
                        return null;
                    }
                    else if (lines.Count == 2)
                    {
                        crtLine = (lines[0] == crtLine) ? lines[1] : lines[0];
                    }
                    else
                    {
                        crtLine = lines[0];
                    }
                    if (crtLine == p_Line)
                    {
                        // closed polygon but with step increments of different points --> no valid polygon start point
                        crtPoint = null;
                    }
                    else
                    {
                        crtPoint = (crtLine != null && crtLine.StartPoint != previousPoint) ?
                                crtLine.StartPoint : null;
                    }
                    previousPoint = crtPoint;
                }
            }

            return crtPoint;
        }

        /// <summary>
        /// checks if the p_Point has only one connected line
        /// </summary>
        /// <param name="p_Point"></param>
        /// <returns></returns>
        public Boolean IsPolygonStartPoint(CPoint p_Point)
        {
            List<CLine> lines = GetLinesFromPoint(p_Point, true, true);
            return lines.Count <= 1;
        }

        /// <summary>
        /// checks if the p_Point is never an endpoint
        /// </summary>
        /// <param name="p_Point"></param>
        /// <returns></returns>
        public Boolean IsNeverEndpoint(CPoint p_Point)
        {
            CLine line;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    line = measurement as CLine;
                    if ((line != null) && !line.Deleted &&
                        line.EndPoint.Equals(p_Point))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// checks if the p_Point is a sigle point (no lines are connected to the p_Point)
        /// </summary>
        /// <param name="p_Point"></param>
        /// <returns></returns>
        public Boolean IsSinglePoint(CPoint p_Point)
        {
            List<CLine> lines = GetLinesFromPoint(p_Point, true, true);
            return lines.Count == 0;
        }

        /// <summary>
        /// checks if there is no other line with the same start point but with an older timestamp
        /// </summary>
        /// <param name="p_Line"></param>
        /// <returns></returns>
        public Boolean IsOldestLineWithStartPoint(CLine p_Line)
        {
            List<CLine> lines = GetLinesFromPoint(p_Line.StartPoint, true, false);
            if (lines.Count == 0)
            {
                return false;
            }
            return lines[0] == p_Line;
        }

        public CLine GetLine(CPoint p_StartPoint, CPoint p_EndPoint, Boolean p_BothDirections)
        {
            CPoint tempStartPoint;
            CPoint tempEndPoint;
            CLine temp;
            lock (this)
            {
                foreach (CMeasurement m in this)
                {
                    if (m is CLine && !m.Deleted)
                    {
                        temp = (CLine)m;
                        tempStartPoint = temp.StartPoint;
                        tempEndPoint = temp.EndPoint;
                        if (p_StartPoint.Equals(tempStartPoint) &&
                            p_EndPoint.Equals(tempEndPoint))
                        {
                            return temp;
                        }
                        else if (p_BothDirections &&
                            p_StartPoint.Equals(tempEndPoint) &&
                            p_EndPoint.Equals(tempStartPoint))
                        {
                            return temp;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// provides the wireframe of a given surface scan
        /// with the same height as for all elements
        /// starting from the first point
        /// </summary>
        /// <param name="p_SurfaceScan"></param>
        /// <returns></returns>
        public virtual IList<CTemporaryLine> GetWireframe(CProjectionSetOut p_SurfaceScan)
        {
            IList<CProjectionSetOutItem> points = p_SurfaceScan.TargetedPoints;
            IList<CTemporaryLine> lines = new List<CTemporaryLine>();
            CPoint crtPoint, nextPoint;
            List<CProjectionSetOutItem> neighbours;
            foreach (CProjectionSetOutItem soPoint in points)
            {
                crtPoint = GetPoint(soPoint);
                if (crtPoint != null)
                {
                    neighbours = p_SurfaceScan.GetNeighbours(soPoint);
                    foreach (CProjectionSetOutItem neighbour in neighbours)
                    {
                        nextPoint = GetPoint(neighbour);
                        if (nextPoint != null &&
                            !ContainsLine(lines, crtPoint, nextPoint))
                        {
                            lines.Add(new CTemporaryLine(crtPoint, nextPoint));
                        }
                    }
                }
            }
            return lines;
        }

        private Boolean ContainsLine(IEnumerable<CTemporaryLine> p_Lines,
            CPoint p_P1, CPoint p_P2)
        {
            foreach (CTemporaryLine line in p_Lines)
            {
                if ((line.StartPoint.Equals(p_P1) &&
                    line.EndPoint.Equals(p_P2)) ||
                    (line.StartPoint.Equals(p_P2) &&
                    line.EndPoint.Equals(p_P1)))
                {
                    return true;
                }
            }
            return false;
        }

        private CPoint GetPoint(CProjectionSetOutItem p_SetOutItem)
        {
            CPoint point = null;
            if (!String.IsNullOrEmpty(p_SetOutItem.MeasuredPointId))
            {
                point = Find(p_SetOutItem.MeasuredPointId) as CPoint;
            }
            return point;
        }
        #endregion Get methods
        #region IsContainedIn methods
        ///<summary>
        ///Checks if the p_Measurement is used in a sequence.
        ///Returns true if the p_Measurment is contained by a sequence (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a sequence</param>
        public bool IsUsedInSequence(CMeasurement p_Measurement)
        {
            CSequence sequence;
            lock (this)
            {
                if (!(p_Measurement is CLine) && !(p_Measurement is CSequence))
                {
                    return false;
                }
                foreach (CMeasurement measurement in this)
                {
	                sequence = measurement as CSequence;
	                if (sequence != null && 
	                    sequence.Contains(p_Measurement) && !sequence.Deleted)
	                {
	                    return true;
	                }
                }
            }
            return false;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is used in scan.
        ///Returns true if the p_Measurment is contained by a scan (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a scan</param>
        public bool IsUsedInScan(CMeasurement p_Measurement)
        {
            CScan scan;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    scan = measurement as CScan;

                    if (scan != null &&
                        scan.Contains(p_Measurement) && !scan.Deleted)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is used in surface scan.
        ///Returns true if the p_Measurment is contained by a surface scan or its surface
        ///(even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a surface scan</param>
        public Boolean IsUsedInSurfaceScan(CMeasurement p_Measurement)
        {
            CProjectionSetOut surfaceScan = GetContainingSurfaceScan(p_Measurement);
            Boolean result = false;
            if (surfaceScan != null)
            {
                CProjectionSurface surface = surfaceScan.Alignment.ProjectionSurface;
                if (surface != null)
                {
                    result = SurfaceContains(p_Measurement, surface);
                    if (!result)
                        result = surfaceScan.Contains(p_Measurement);
                }
            }
            return result;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is used in a surface.
        ///Returns true if the p_Measurment is contained by a surface (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a surface</param>
        public bool IsUsedInSurface(CMeasurement p_Measurement)
        {
            CProjectionSurface surface;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    surface = measurement as CProjectionSurface;

                    if (surface != null)
                    {
                        if (SurfaceContains(p_Measurement, surface))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static Boolean SurfaceContains(CMeasurement p_Measurement, CProjectionSurface p_Surface)
        {
            if (p_Surface.Contains(p_Measurement) && !p_Surface.Deleted)
            {
                return true;
            }
            return false;
        }

        ///<summary>
        ///Checks if the p_Measurement is used in a stationing.
        ///Returns true if the p_Measurment is contained by a stationing (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a stationing</param>
        public bool IsUsedInStationing(CMeasurement p_Measurement)
        {
            CProjectionSurface surface;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    surface = measurement as CProjectionSurface;

                    if (surface != null)
                    {
                        if (surface.Contains(p_Measurement) && !surface.Deleted)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is used in a set out.
        ///Returns true if the p_Measurment is contained by a set out (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a set out</param>
        public Boolean IsUsedInSetOut(CMeasurement p_Measurement)
        {
            return GetContainingSetOut(p_Measurement) != null;
        }

        ///<summary>
        ///Returns the first set out which is not deleted and uses the p_Alignment.
        ///Otherwise returns null.
        ///</summary>
        ///<param name="p_Alignment">The alignment used by a set out</param>
        public CProjectionSetOut GetContainingSetOut(CAlignment p_Alignment)
        {
            CProjectionSetOut result;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    result = measurement as CProjectionSetOut;

                    if (result != null && !result.Deleted && result.Alignment.Equals(p_Alignment))
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        ///<summary>
        ///Returns the first set out which is not deleted and contains the p_Measurement
        ///(even if the measurement is deleted).
        ///Otherwise returns null.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a set out</param>
        public CProjectionSetOut GetContainingSetOut(CMeasurement p_Measurement)
        {
            CProjectionSetOut result;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    result = measurement as CProjectionSetOut;
                    
                    if (result != null && !result.Deleted && result.Contains(p_Measurement))
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        ///<summary>
        ///Returns the first surface scan which is not deleted and contains the p_Measurement
        ///or has it on its border (even if the measurement is deleted).
        ///Otherwise returns null.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by a surface scan</param>
        public CProjectionSetOut GetContainingSurfaceScan(CMeasurement p_Measurement)
        {
            CProjectionSetOut result;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    result = measurement as CProjectionSetOut;
                    if ((result != null) && !result.Deleted &&
                        (result.BorderContains(p_Measurement) || result.Contains(p_Measurement)))
                    {
                        return result;
                    }
                }
            }
            return null;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is used in area/volume or if p_Measurement is a vertex of an area/volume.
        ///Returns true if the p_Measurment is contained by an area/volume or it is a vertex of an area/volume
        /// (even if the measurement is deleted).
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used by an area/volume</param>
        public bool IsUsedInAreaVol(CMeasurement p_Measurement)
        {
            CAreaVol areaVol;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    areaVol = measurement as CAreaVol;

                    if (areaVol != null && !areaVol.Deleted)
                    {
                        if (areaVol.Contains(p_Measurement) ||
                            areaVol.ContainsVertex(p_Measurement as CPoint))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        ///<summary>
        ///Checks if the p_Measurement is the center of a circle.
        ///Returns true if the p_Measurment is the center of a circle which is not deleted.
        ///Otherwise returns false.
        ///</summary>
        ///<param name="p_Measurement">The measurement used as circle center</param>
        public bool IsUsedInCircle(CMeasurement p_Measurement)
        {
            CCircle circle;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    circle = measurement as CCircle;

                    if (circle != null &&
                        circle.Center.Equals(p_Measurement) && !circle.Deleted)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public virtual CCircle FindCircle(CPoint p_Center)
        {
            lock (this)
            {
                return Find(measurement => measurement is CCircle
                    && !(measurement.Deleted)
                    && ((CCircle)measurement).Center.Equals(p_Center)) as CCircle;
            }
        }
        
        #endregion IsContainedIn methods
        /// <summary>
        /// Checks if a sequence containing all the
        /// specified items and of the same length exists
        /// </summary>
        /// <param name="p_Items"></param>
        /// <returns></returns>
        public Boolean SameSequenceExists(List<CSequenceItem> p_Items)
        {
            lock (this)
            {
                for (CSequence sequence = (CSequence)GetFirstMeasurement(typeof(CSequence));
                    sequence != null;
                    sequence = (CSequence)GetNextMeasurement(sequence, typeof(CSequence)))
                {
                    if (sequence.HasSameItems(p_Items))
                        return true;
                }
            }
            return false;
        }
        #region Predicates
        
        /// <returns>True if this container has any  CMeasurementBuilder
        /// </returns>
        public Boolean ContainsBuilder()
        {
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    if (measurement is CMeasurementBuilder)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Checks if the Measurement builders list contains builders not bowing to the builder singleton pattern.
        /// </summary>
        /// <param name="p_HiddenPointBuilder"></param>
        /// <param name="p_OtherBuilder"></param>
        /// <returns></returns>
        public Boolean CheckForOtherBuilders(out CHiddenPointBuilder p_HiddenPointBuilder,
            out CMeasurementBuilder p_OtherBuilder)
        {
            Boolean result = false;
            p_HiddenPointBuilder = null;
            p_OtherBuilder = null;
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    if (measurement is CMeasurementBuilder)
                    {
                        if (measurement is CHiddenPointBuilder)
                        {
                            p_HiddenPointBuilder = (CHiddenPointBuilder)measurement;
                        }
                        else
                        {
                            result = true;
                            p_OtherBuilder = (CMeasurementBuilder)measurement;
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Checks if this model contains a measurement equalto
        /// the p_Measurement parameter measurement.
        /// </summary>
        /// <param name="p_Measurement">The sought measurement</param>
        /// <returns>True if the measurement is found</returns>
        public Boolean ContainsMeasurement(CMeasurement p_Measurement)
        {
            lock (this)
            {
                foreach (CMeasurement measurement in this)
                {
                    if (measurement.Equals(p_Measurement))
                        return true;
                }
            }
            return false;
        }

        #endregion Predicates
        #region Clone Methods
        /// <summary>
        /// Creates a Clone Model based on the current one.
        /// </summary>
        /// <returns>The cloned Model</returns>
        public virtual Object Clone()
        {
            List<CMeasurement> builders = new List<CMeasurement>();
            lock (this)
            {
                CMeasurementCollection cloneModel = new CMeasurementCollection();
                foreach (CMeasurement measurement in this)
                {
                    if (measurement is CMeasurementBuilder)
                    {
                        builders.Add(measurement);
                        continue;
                    }
                    measurement.AddClone(cloneModel);
                }
                foreach (CMeasurementBuilder builder in builders)
                {
                    builder.AddClone(cloneModel);
                }
                return cloneModel;
            }
        }
        #endregion Clone Methods
        #region ReLinking methods
        /// <summary>
        /// Checks if the two neighbour lines have as a common node a point
        /// </summary>
        /// <param name="p_FirstLine"> - the first line</param>
        /// <param name="p_SecondLine"> - the second line</param>
        /// <returns> true, if there is a common point or false otherwise</returns>
        public Boolean AreNeighbours(CLine p_FirstLine, CLine p_SecondLine)
        {
            if ((p_FirstLine == null) || (p_SecondLine == null))
                return false;
            
            return p_FirstLine.StartPoint.Equals(p_SecondLine.StartPoint) ||
                p_FirstLine.StartPoint.Equals(p_SecondLine.EndPoint) ||
                p_FirstLine.EndPoint.Equals(p_SecondLine.StartPoint) ||
                p_FirstLine.EndPoint.Equals(p_SecondLine.EndPoint);
        }
        #endregion ReLinking methods
    }   //end of class MeasurementCollection
}
