using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using log4net;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Configuration;

namespace CyleNor.GeoModel.Common
{
	/// <summary>
	/// Summary description for CScanBuilder.
	/// </summary>
	public class CScanBuilder : CMeasurementBuilder
	{
        /// <summary>
        /// The singleton's logger
        /// </summary>
        private readonly ILog _Logger = LogManager.GetLogger(EPackages.GeoModel.ToString());


		private static int _ScanBuilderCounter;
		private CMeasurementCollection _Items;
		private readonly CPoint _StartPoint;
		private List<CMeasurementError> _Errors;
		private CPlane _Plane;
		private ITransformation3DTo2D _Projection;
		#region properties
		/// <summary>
		/// Gets or sets a plane
		/// </summary>
		public virtual CPlane Plane
		{
			get
			{
				return this._Plane;
			}
			set
			{
				this._Plane = value;
			}
		}

		/// <summary>
		/// Gets or sets a MeasurementList
		/// </summary>
		public CMeasurementCollection Items
		{
			get
			{
                lock (this)
                {
                    return this._Items;
                }
			}
			set
			{
				this._Items = value;
			}
		}


		public List<CMeasurementError> Errors
		{
			get
			{
				return this._Errors;
			}
			set
			{
				this._Errors = value;
			}
		}

		public CPoint StartPoint
		{
			get
			{
                if (_Items.Count == 0)
                    return null;

                return _Items[0] as CPoint;
			}
		}


		/// <summary>
		/// Gets or sets a <see cref="ITransformation3DTo2D"/>
		/// </summary>
		public ITransformation3DTo2D Projection
		{
			get
			{
				return this._Projection;
			}
			set
			{
				this._Projection = value;
			}
		}

		#endregion


		#region constructor destructor
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="p_Plane">Scanplane</param>
		/// <param name="p_StartPoint">StartPoint of the Scan</param>
		public CScanBuilder(CPlane p_Plane, CPoint p_StartPoint) : base(DateTime.UtcNow)
		{
			this._Plane		= p_Plane;
			this._Items		= new CMeasurementCollection();
			this._StartPoint = p_StartPoint;

			this._Items.Add(this._StartPoint);
		}
		#endregion

		/// <summary>
		/// Chanoes the specific id part
		/// </summary>
		/// <param name="p_Value">identification number</param>
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_ScanBuilderCounter = p_Value;
		}

        protected override string GetTypeSpecificId()
        {
            return ("_" + "AB" + "_" + (_ScanBuilderCounter += 1).ToString("0000"));
        }

		/// <summary>
		/// Adjust the nested measurements
		/// </summary>
		/// <param name="p_Measurements">Measurements</param>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
            lock (this)
            {
                CMeasurementCollection list = new CMeasurementCollection();
                foreach (CMeasurement p in this._Items)
                {
                    CMeasurement newP = CMeasurement.FindInList(p.Id, p_Measurements);
                    list.Add(newP);
                }
                this._Items = list;
            }
		}

		/// <summary>
		/// Returns true if the measurement is in the actual view
		/// </summary>
		/// <param name="p_Projection"></param>
		/// <param name="p_Measurements"></param>
		/// <returns></returns>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			ITransformation3DTo2D trafo = p_Projection as CUnfoldProjection;
			if (trafo==null)
				trafo = p_Projection as CScanProjection;

			if (trafo != null && !trafo.IsGroundView)
			{
				if (!_Plane.IsHorizontal)
				{
                    lock (this)
                    {
                        foreach (CMeasurement p in _Items)
                        {
                            if (p is CPoint)
                            {
                                // Get the same point from the List of p_Measurements
                                // This point is rotated with the viwe rotation
                                // then p = original point
                                // we need the rotated point !
                                CMeasurement pp = p_Measurements.Find(p);
                                if (pp != null)
                                {
                                    if (!pp.IsInProjection(p_Projection, p_Measurements))
                                        return false;
                                }
                                else
                                    return false;
                            }
                        }
                    }
				}
				else
					return false;
			}
			return true;
		}

		/// <summary>
		/// Returns the 2D dimension
		/// </summary>
		/// <param name="p_Transformation"></param>
		/// <returns>2D dimension</returns>
		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			return null;
		}


		/// <summary>
		/// Returns the dimension of a scan
		/// </summary>
		/// <returns></returns>
		public override CDimension3D GetDimension()
		{
			CDimension3D dimension = null;
            lock (this)
            {
                foreach (CMeasurement p in this._Items)
                {
                    if (p is CPoint)
                    {
                        dimension += p.GetDimension();
                    }
                }
            }
			return dimension;
		}

		/// <summary>
		/// Create a Scan out of the nested POints and the plane
		/// </summary>
		/// <returns>Scan</returns>
		public CScan ToScan()
		{
            lock (this)
            {
                CheckItems(null);
                CScan Scan = new CScan(this._Plane, this._Items);
                return Scan;
            }
		}


		#region AddMeasurement

		/// <summary>
		/// Add a new Measurement
		/// </summary>
		/// <param name="p_Measurement">a measurement which should be added</param>
		public void AddMeasurement(CMeasurement p_Measurement)
		{
            lock (this)
            {
                if (p_Measurement != null)
                {
                    this._Items.Add(p_Measurement);
                }
                UpdateProjection();
            }
		}

		/// <summary>
		/// Add the measurements to the list
		/// </summary>
		/// <param name="p_Point">the point which should be added</param>
		/// <param name="p_Line">the line which should be added</param>
		public void AddMeasurement(CPoint p_Point, CLine p_Line)
		{
            lock (this)
            {
                if (p_Point != null)
                {
                    this._Items.Add(p_Point);
                }
                if (p_Line != null)
                {
                    this._Items.Add(p_Line);
                }
                UpdateProjection();
            }
		}

		#endregion

		#region UpdateProjetion

		/// <summary>
		/// Update the scan projektion if nessesary
		/// </summary>
		private void UpdateProjection()
		{
			CScanProjection scanProjection = _Projection as CScanProjection;
			if (scanProjection != null)
			{
				scanProjection.UpdateScanDimension(this.GetDimension());
			}
		}
		#endregion

		#region GetClosingLine

		/// <summary>
		/// Gets the closing line of the scan
		/// </summary>
		/// <returns>The closing line</returns>
		public CTemporaryLine GetClosingLine()
		{
            lock (this)
            {
                if (this.GetPointCount() > 2)
                {
                    CPoint point1 = _Items.GetLastMeasurement<CPoint>();
                    CPoint point2 = (CPoint)_Items.GetFirstMeasurement(typeof(CPoint));
                    
                    if (point1 != null && point2 != null && !point1.Equals((CMeasurement)point2))
                    {
                        return  new CTemporaryLine(point1, point2);
                    }
                }

                return null;
            }
		}

		/// <summary>
		/// Gets the count of nested points
		/// </summary>
		/// <returns>Count of nested points</returns>
		public int GetPointCount()
		{
			int count = 0;
            lock (this)
            {
                CMeasurement p = _Items.GetFirstMeasurement(typeof(CPoint));
                while (p != null)
                {
                    count++;
                    p = _Items.GetNextMeasurement(p, typeof(CPoint));
                }
            }
			return count;
		}

		#endregion

		#region remove methods

		/// <summary>
		/// Remove a Point from the list
		/// </summary>
		/// <param name="p_Measurement">measurement which should be removed</param>
		private void RemoveMeasurement(CMeasurement p_Measurement)
		{
            lock (this)
            {
                if (p_Measurement != null)
                {
                    CMeasurement result = this._Items.Find(p_Measurement.Id);
                    this._Items.Remove(result);
                }
            }
		}


		/// <summary>
		/// Remove Point from list
		/// </summary>
		/// <param name="p_Measurements">List of measurements to remove</param>
		private void RemoveMeasurements(List<CMeasurement> p_Measurements)
		{
            lock (this)
            {
                foreach (CMeasurement p in p_Measurements)
                {
                    this.RemoveMeasurement(p);
                }
            }
        }


		/// <summary>
		/// Removes the measurement from the list and all nested measurements of this scan
		/// </summary>
		/// <param name="p_Point">the point to delete</param>
		/// <param name="p_MeasurementFile">Measurementfile the scan belongs to</param>
		public void RemovePoint(CPoint p_Point, CMeasurementFile p_MeasurementFile)
		{
			p_MeasurementFile.BeginEditMeasurements();
			try
			{
				this.RemoveSinglePoint(p_Point, p_MeasurementFile);
			}
			finally
			{
				p_MeasurementFile.EndEditMeasurements();
			}
		}

		/// <summary>
		/// Removes a point from the list
		/// </summary>
		/// <param name="p_Point">the point to be deleted</param>
		/// <param name="p_MeasurementFile">Measurementfile the scan belongs to</param>
		private void RemoveSinglePoint(CPoint p_Point, CMeasurementFile p_MeasurementFile)
		{
            lock (this)
            {
                //find all connected Lines, should be 2
                List<CLine> connectedLines = _Items.GetLinesFromPoint(p_Point, true, true);
                if (connectedLines.Count != 2)
                    _Logger.Warn(string.Format("connectedLines.Count=={0} (should be 2)!!!", connectedLines.Count));
                else if (connectedLines[0].EndPoint.Equals(p_Point))
                {
                    connectedLines[1].StartPoint = connectedLines[0].StartPoint;
                }
                else
                {
                    connectedLines[1].EndPoint = connectedLines[0].EndPoint;
                }
                List<CMeasurement> list = new List<CMeasurement>();
                list.Add(connectedLines[0]);
                list.Add(p_Point);
                this.RemoveMeasurements(list);
                if (p_Point.Equals(_StartPoint))
                    list.RemoveAt(list.Count - 1);
                p_MeasurementFile.PermanentlyDeleteMeasurements(list);
            }
		}


		/// <summary>
		/// Removet the marked points from collection
		/// </summary>
		/// <param name="p_MeasurementFile"></param>
		public void PermanentlyRemoveDeletedMeasurements(CMeasurementFile p_MeasurementFile)
		{
            lock (this)
            {
                List<CMeasurement> measurements = new List<CMeasurement>();
                foreach (CMeasurement p in this._Items)
                {
                    if (p.Deleted && !p.Equals(_StartPoint))
                    {
                        measurements.Add(p);
                    }
                }
                this.RemoveMeasurements(measurements);
                p_MeasurementFile.PermanentlyDeleteMeasurements(measurements);
            }
		}


		#endregion

		/// <summary>
		/// Remove measurements with missing informations
		/// </summary>
		private void CheckItems(CMeasurementFile p_MeasurementFile)
		{
		}

		#region Smplify/Convert

		/// <summary>
		/// Gets the Last Point in the list of Poinst
		/// </summary>
		/// <returns>la</returns>
		public CPoint GetLastPoint()
		{
			return this._Items.GetLastMeasurement<CPoint>();
		}

		/// <summary>
		/// Delete last point and all dependend measurement from the list
		/// </summary>
		public void RemoveLastPoint()
		{
            lock (this)
            {
                CMeasurement p;
                if (this._Items.Count > 2)
                {
                    p = this._Items.GetLastMeasurement();
                    this._Items.Remove(p);
                    p = this._Items.GetLastMeasurement();
                    this._Items.Remove(p);
                }
            }
		}

		/// <summary>
		/// Inserts a point to the list. The point has to lie inside a border line of the scan
		/// </summary>
		/// <param name="p_Point">the new point</param>
		/// <param name="p_SensorLocation">the currently sensorloctaion</param>
		/// <param name="p_ReplacedLine">the replaced line of the list</param>
		/// <param name="p_NewLine1">the first new line</param>
		/// <param name="p_NewLine2">the 2. new line</param>
		/// <returns></returns>
		public bool InsertPoint(CPoint p_Point, CSensorLocation p_SensorLocation,
			out CLine p_ReplacedLine, out CLine p_NewLine1, out CLine p_NewLine2)
		{
            lock (this)
            {
                if (!this._Items.ContainsMeasurement(p_Point))
                {
                    p_ReplacedLine = GetLineToReplace(p_Point, p_SensorLocation);
                    if (p_ReplacedLine != null)
                    {
                        p_NewLine1 = new CLine(p_ReplacedLine.StartPoint, p_Point);
                        p_NewLine2 = new CLine(p_Point, p_ReplacedLine.EndPoint);
                        this._Items.Add(p_Point);
                        this._Items.Add(p_NewLine1);
                        this._Items.Add(p_NewLine2);
                        this._Items.Remove(p_ReplacedLine);
                        return true;
                    }
                }
                p_ReplacedLine = null;
                p_NewLine1 = null;
                p_NewLine2 = null;
                return false;
            }
		}

		/// <summary>
		/// Simplify the scan
		/// </summary>
		/// <param name="p_LookAhead">lookahead</param>
		/// <param name="p_Tolerance">Tolerance</param>
		/// <param name="p_MeasurementFile">Measurementfile the scan belongs to</param>
		public void Simplify(int p_LookAhead, double p_Tolerance, CMeasurementFile p_MeasurementFile)
		{
			CSensorLocation sensorLocation = p_MeasurementFile.CurrentSensorLocation;
            double projectionDepth = CConfiguration.Instance.SystemSettings.ScanProjectionDepth;
			CScanProjection trafo = new CScanProjection(_Plane, sensorLocation.Location, p_MeasurementFile.Measurements.GetDimension(), projectionDepth);
			List<CPoint> allOrderedVertices = this.GetAllOrderedVertices();
			CPoint[] lookAhead = new CPoint[p_LookAhead];
			List<CPoint> result = new List<CPoint>();
			int poinstToCheck = 0;
			bool breakWhile = false;
			CPoint point = (CPoint)this._Items.GetFirstMeasurement(typeof(CPoint));
			result.Add(point);
			lookAhead[0] = point;
			while (!breakWhile)
			{
				for (int v = 1; v < lookAhead.Length; v++)
				{
					lookAhead[v] = lookAhead[v - 1];
					poinstToCheck = v;
					int index = allOrderedVertices.IndexOf(lookAhead[v]) + 1;
					point = index < allOrderedVertices.Count ? allOrderedVertices[index] : null;
					if (point == null)
					{
						poinstToCheck--;
						break;
					}
					lookAhead[v] = point;
				}
				bool breakFor = false;
				while (poinstToCheck>1 && !breakFor)
				{
					breakFor = true;
					for (int v = 1; v < poinstToCheck; v++)
					{
						double dist = this.GetDist(lookAhead[0], lookAhead[poinstToCheck], lookAhead[v], trafo);
						if (dist > p_Tolerance)
						{
							breakFor = false;
							poinstToCheck--;
							break;
						}
					}
				}
				if (poinstToCheck>0)
				{
					result.Add(lookAhead[poinstToCheck]);
					lookAhead[0] = lookAhead[poinstToCheck];
				}
				else
				{
					breakWhile = true;
				}
			}
			CPoint lastPoint = allOrderedVertices[allOrderedVertices.Count - 1];
			if (!result.Contains(lastPoint))
			{
				result.Add(lastPoint);
			}

			List<CPoint> pointsToDelete = new List<CPoint>();
			CPoint tmpPoint;
			foreach (object p in this._Items)
			{
				tmpPoint = p as CPoint;
				if (tmpPoint!=null && tmpPoint.IsAutomaticMeasurement && !result.Contains(tmpPoint))
				{
					pointsToDelete.Add(tmpPoint);
				}
			}
            lock (this)
            {
                CheckItems(p_MeasurementFile);
                foreach (CPoint p in pointsToDelete)
                {
                    RemoveSinglePoint(p, p_MeasurementFile);
                }
                CheckItems(p_MeasurementFile);
            }
		}

		/// <summary>
		/// Gets the distance from a point to a line in 2d
		/// </summary>
		/// <param name="p_P1">the points which defines the line</param>
		/// <param name="p_P2">the points which defines the line</param>
		/// <param name="p_P3">the point which distance should be measured</param>
		/// <param name="p_Projection">the projection </param>
		/// <returns>the distance from point 3 to the line of pont 1 and 2</returns>
		private double GetDist(CPoint p_P1, CPoint p_P2, CPoint p_P3, ITransformation3DTo2D p_Projection)
		{
			CPoint2D newP1 = p_Projection.Transform(p_P1.ModelPoint);
			CPoint2D newP2 = p_Projection.Transform(p_P2.ModelPoint);
			CPoint2D newP3 = p_Projection.Transform(p_P3.ModelPoint);
			CLine2D newLine = new CLine2D(newP1, newP2);
			return newLine.GetDistance(newP3);
		}

		/// <summary>
		/// Gets every vertex, ordered by there neighbour connection, some vertices occure more then once
		/// </summary>
		/// <returns>A list of vertices</returns>
		private List<CPoint> GetAllOrderedVertices()
		{
			List<CPoint> allOrderedVertices = new List<CPoint>();
            CPoint point = (CPoint)_Items.GetFirstMeasurement(typeof(CPoint));
            List<CLine> connectedLines = _Items.GetLinesFromPoint(point, true, false);

			CLine borderLine = connectedLines[0];
			allOrderedVertices.Add(borderLine.StartPoint);
			CPoint connectPoint = borderLine.EndPoint;
			while (connectPoint != allOrderedVertices[0])
			{
				allOrderedVertices.Add(connectPoint);
                CLine newLine = (CLine)_Items.GetNextMeasurement(borderLine, typeof(CLine));
                if (newLine != null && newLine.StartPoint == connectPoint)
                {
                    borderLine = newLine;
                }
                else
                {
                    borderLine = GetNeighbourBorderLine(borderLine, connectPoint);
                }

				if (borderLine == null)
					break;

				if (connectPoint.Equals(borderLine.StartPoint))
					connectPoint = borderLine.EndPoint;
				else
					connectPoint = borderLine.StartPoint;
			}
			return allOrderedVertices;
		}

		#endregion


		#region GetNeighbourBorderLine
		/// <summary>
		/// Gets the direct neighbour of a border line
		/// </summary>
		/// <param name="p_BoderLine">line whos neighbour we search</param>
		/// <param name="p_ConnectionPoint">the connection point of the lines</param>
		/// <returns>The Neighbour of the border line</returns>
		private CLine GetNeighbourBorderLine(CLine p_BoderLine, CPoint p_ConnectionPoint)
		{
			CLine neighbourLine = null;
            CLine line = (CLine)_Items.GetFirstMeasurement(typeof(CLine));
            
			while (line != null)
			{
				if (p_ConnectionPoint.Equals(line.StartPoint) || p_ConnectionPoint.Equals(line.EndPoint))
				{
					if (!line.Equals(p_BoderLine))
					{
						neighbourLine = line;
						break;
					}
				}
                line = (CLine)_Items.GetNextMeasurement(line, typeof(CLine));
			}
			return neighbourLine;
		}

		/// <summary>
		/// Gets the direct previous neighbour of a border line
		/// </summary>
		/// <param name="p_BoderLine">line where we search the neighbour </param>
		/// <returns>The previous neighbour of the border line</returns>
		public CLine GetPreviousBorderLine(CLine p_BoderLine)
		{
			CPoint currentPoint = p_BoderLine.StartPoint;
			return this.GetNeighbourBorderLine(p_BoderLine, currentPoint);
		}

		/// <summary>
		/// Gets the first border line of the scan
		/// </summary>
		/// <returns>The first</returns>
		public CLine GetFirstBorderLine()
		{
			CLine border = null;
            List<CLine> list = _Items.GetLinesFromPoint(_StartPoint, true, false);
			if (list.Count > 0)
			{
				border = list[0];
			}
			return border;
		}
		#endregion

		private CLine GetLineToReplace(CPoint p_NewPoint, CSensorLocation p_SensorLocation)
		{
            lock (this)
            {
                double angleNewPoint = this.GetAngle(p_NewPoint.ModelPoint, p_SensorLocation);
                CLine border = (CLine)this._Items.GetFirstMeasurement(typeof(CLine));
                CLine lastCheckedLine = border;

                CPoint lastVertex;
                if (this._Items.GetNeighbourLine(lastCheckedLine, lastCheckedLine.StartPoint) != null)
                    lastVertex = lastCheckedLine.StartPoint;
                else
                    lastVertex = lastCheckedLine.EndPoint;

                List<CLine> result = new List<CLine>();
                while (lastCheckedLine != null)
                {
                    double angleStart = this.GetAngle(lastCheckedLine.StartPoint.ModelPoint, p_SensorLocation);
                    double angleEnd = this.GetAngle(lastCheckedLine.EndPoint.ModelPoint, p_SensorLocation);
                    if (Math.Abs(angleStart - angleEnd) > Math.PI)
                    {
                        if (angleEnd > angleStart)
                        {
                            if (!(angleStart < angleNewPoint && angleNewPoint < angleEnd))
                            {
                                result.Add(lastCheckedLine);
                            }
                        }
                        else
                        {
                            if (!(angleStart > angleNewPoint && angleNewPoint > angleEnd))
                            {
                                result.Add(lastCheckedLine);
                            }
                        }
                    }
                    else
                    {
                        if ((angleStart < angleEnd && angleStart < angleNewPoint && angleNewPoint < angleEnd)
                            || (angleStart > angleEnd && angleStart > angleNewPoint && angleNewPoint > angleEnd))
                        {
                            result.Add(lastCheckedLine);
                        }
                    }
                    lastCheckedLine = this._Items.GetNeighbourLine(lastCheckedLine, lastVertex);
                    if (lastCheckedLine != null)
                    {
                        lastVertex = lastCheckedLine.StartPoint == lastVertex ?
                            lastCheckedLine.EndPoint : lastCheckedLine.StartPoint;
                        if (lastCheckedLine.Equals(border))
                            lastCheckedLine = null;
                    }
                }
                CLine resLine;
                if (result.Count == 0)
                {
                    resLine = this._Items.GetNeighbourLine(border, this.StartPoint);
                }
                else
                {
                    resLine = result[0];
                    double distMin = this.GetLineDistance(p_NewPoint, resLine, p_SensorLocation.Location);
                    foreach (CLine line in result)
                    {
                        double dist = this.GetLineDistance(p_NewPoint, line, p_SensorLocation.Location);
                        if (dist < distMin)
                        {
                            resLine = line;
                            distMin = dist;
                        }
                    }
                }
                return resLine;
            }
		}


		/// <summary>
		/// Gets the Distance of the Point IntersectionPoint
		/// of the lind drawn by the direction point and the 
		/// surounding polygon lines.
		/// The IntersectionPoint has to be on the correct scan side
		/// </summary>
		/// <param name="p_DirectionPoint">Direction Point</param>
		/// <param name="p_Line">line to check</param>
		/// <param name="p_SensorLocation">sensor location</param>
		/// <returns>double max value or 0</returns>
		private double GetLineDistance(CPoint p_DirectionPoint, CLine p_Line, CModelPoint p_SensorLocation)
		{
			double distance = Double.MaxValue;

			CPoint2D transformedDirectionPoint = _Projection.Transform(p_DirectionPoint.ModelPoint);
			CPoint2D newP2 = _Projection.Transform(p_SensorLocation);
			CLine2D newDirLine = new CLine2D(newP2, transformedDirectionPoint);
			CLine2D lineToCheck = new CLine2D(_Projection.Transform(p_Line.StartPoint.ModelPoint),
				this._Projection.Transform(p_Line.EndPoint.ModelPoint));
			
			CPoint2D newPoint = newDirLine.IntersectionWith(lineToCheck);
			if (newPoint != null)
			{
				if (lineToCheck.GetDistance(newP2) > 0.00001)
				{
					distance = newP2.GetDistance(newPoint);
				}
				else
				{
					distance = 0;
				}
			}
			return distance;
		}

		/// <summary>
		/// Gets the angle in the plane between the vectors from the projected sensor location
		/// to <see cref="StartPoint"/> and to the given point
		/// </summary>
		/// <param name="p_Point">given mode point</param>
		/// <param name="p_SensorLocation">CSensorLocation</param>
		/// <returns>angle</returns>
		public double GetAngle(CModelPoint p_Point, CSensorLocation p_SensorLocation)
		{
			CModelPoint proj = this._Plane.GetPointProjection(p_SensorLocation.Location);
			CVector newSVector = new CVector(proj, this.StartPoint.ModelPoint);
			CVector newPVector = new CVector(proj, p_Point);
			return this._Plane.GetVectorAngle(newSVector, newPVector);
		}


		internal static void SetCounter(int p_Value)
		{
			_ScanBuilderCounter = p_Value;
		}
	}
}
