/*
 * Builds the border of an area from measured lines, keeping them in one list whose lines chain
 * together through shared end points. Every addition goes through ValidateLine, which counts how
 * many existing lines touch each end of the candidate. A line touching at both ends closes the
 * loop and triggers pruning of side branches. Endpoint, start/last line and neighbour lookups are
 * handed to COutlineHelper over the same list, and the result can become an area, a projection or
 * a projection surface. Ids come from a static counter shared by all builders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
	public class COutlineBuilder : CMeasurementBuilder
	{
		IList<CLine> _BorderLines;
		public IList<CLine> BorderLines
		{
			get { return _BorderLines; }
			set { _BorderLines = value; }
		}

		public bool IsValid
		{
			// At least two lines are needed before the outline counts as valid, and GetClosingLine
			// depends on this.
			get { return _BorderLines.Count > 1; }
		}

		public bool IsClosed
		{
			get { return GetIsClosed(); }
		}

		private CModelPoint _SensorLocation;
		public CModelPoint SensorLocation
		{
			get { return _SensorLocation; }
			set { _SensorLocation = value; }
		}

		public COutlineBuilder()
			: base(DateTime.UtcNow)
		{
			_BorderLines = new List<CLine>();
		}


		/// <summary>
		/// Consumes the sequence's lines front to back, and every branch shrinks Lines so the loop
		/// ends. A single Invalid line empties both the outline and the remaining input, so the
		/// builder ends up empty rather than partial.
		/// </summary>
		public COutlineBuilder(CSequence p_Sequence, CMeasurementCollection p_Context)
			: base(DateTime.UtcNow)
		{
			_BorderLines = new List<CLine>();
			IList<CLine> Lines = p_Sequence.GetLines(p_Context);
			while (Lines.Count > 0)
			{
				CLine Line = Lines[0];
				EBorderLineValidationResult Result = this.ValidateLine(Line);

				switch (Result)
				{
					case EBorderLineValidationResult.ValidFirstLine:
					case EBorderLineValidationResult.ValidConnected:
					case EBorderLineValidationResult.ValidDisconnected:
					case EBorderLineValidationResult.ValidClosingLine:
						_BorderLines.Add(Line);
						Lines.Remove(Line);
						break;

					case EBorderLineValidationResult.Invalid:
						_BorderLines.Clear();
						Lines.Clear();
						break;
				}

			}
		}

		private static int _AreaBuilderCounter = 0;
		public override void SetTypeSpecificCounter(int p_Value)
		{
			_AreaBuilderCounter = p_Value;
		}
		/// <summary>
		/// Pre-increments the counter that SetCounter also sets, so a counter of 7 gives
		/// "_FB_0008".
		/// </summary>
		protected override string GetTypeSpecificId()
		{
			return "_FB_" + (++_AreaBuilderCounter).ToString("0000");
		}

		/// <summary>
		/// Swaps each border line for the object in the collection with the same Id, keeping the
		/// order. Lines with no match, or whose match is not a CLine, are dropped.
		/// </summary>
		public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
		{
			IList<CLine> _NewBorderLines = new List<CLine>();
			foreach (CLine _Line in _BorderLines)
			{
				CMeasurement _Measurement = CMeasurement.FindInList(_Line.Id, p_Measurements);
				CLine _RealLine = _Measurement as CLine;
				if (_RealLine != null)
				{
					_NewBorderLines.Add(_RealLine);
				}
			}
			_BorderLines = _NewBorderLines;
		}

		public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
		{
			// holding 2d
			CDimension2D _TotalDimension = null;

			// Adds up the lines' 2D dimensions with the CDimension2D + operator, starting from
			// null, so an empty outline yields null.
			foreach (CLine _Line in _BorderLines)
			{
				_TotalDimension += _Line.GetDimension2D(p_Transformation);
			}

			return _TotalDimension;
		}

		public override bool Contains(CMeasurement p_Measurement)
		{
			foreach (CLine _BorderLine in _BorderLines)
			{
				if (_BorderLine.Equals(p_Measurement))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Every start and end point of every line must lie in the projection; an empty outline
		/// passes.
		/// </summary>
		public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
		{
			foreach (CLine _Line in _BorderLines)
			{
				if ((_Line.StartPoint.IsInProjection(p_Projection,p_Measurements) == false) ||
					(_Line.EndPoint.IsInProjection(p_Projection, p_Measurements) == false))
				{
					return false;
				}
			}
			return true;
		}


		public virtual CProjection GetProjection(double p_MaxSlopeForGroundView)
		{
			return COutlineHelper.GetProjection(_BorderLines, _SensorLocation, p_MaxSlopeForGroundView);
		}

		/// <summary>
		/// A line already in the outline gets the closing gap proposed. Otherwise, if the line
		/// attaches at one end only, the proposal runs from its free end to the outline's start
		/// point. For example, a start touching nothing and an end touching one line gives start →
		/// outline start. There is no proposal when those points coincide.
		/// </summary>
		public CTemporaryLine GetProposedLine(CLine p_ActiveLine)
		{
			CTemporaryLine _TemporaryLine = null;

			if (this.Contains(p_ActiveLine))
			{
				_TemporaryLine = this.GetClosingLine();
			}
			else
			{
				if (ValidateLine(p_ActiveLine) == EBorderLineValidationResult.ValidConnected)
				{
					int _StartConnections;
					int _EndConnections;
					GetConnections(p_ActiveLine, out _StartConnections, out _EndConnections);
					CPoint _CorrespondingPoint = this.GetStartPoint();
					if ((_StartConnections == 0) && (_EndConnections == 1))
					{
						if (_CorrespondingPoint.Equals(p_ActiveLine.StartPoint) == false)
							_TemporaryLine = new CTemporaryLine(p_ActiveLine.StartPoint, _CorrespondingPoint);
					}
					else if ((_StartConnections == 1) && (_EndConnections == 0))
					{
						if (_CorrespondingPoint.Equals(p_ActiveLine.EndPoint) == false)
							_TemporaryLine = new CTemporaryLine(p_ActiveLine.EndPoint, _CorrespondingPoint);
					}
				}
			}

			return _TemporaryLine;
		}

		/// <summary>
		/// Only a line touching no existing line gets a gap line, running from the outline's end
		/// point to the new line's start point.
		/// </summary>
		public CTemporaryLine CheckForMissingLine(CLine p_Line)
		{
			EBorderLineValidationResult _ValidationResult = ValidateLine(p_Line);
			if (_ValidationResult != EBorderLineValidationResult.ValidDisconnected)
				return null;
			CPoint _Point1 = this.GetEndPoint();
			CPoint _Point2 = p_Line.StartPoint; ;
			return new CTemporaryLine(_Point1, _Point2);
		}

		/// <summary>
		/// Invalid lines are refused. A closing line is added and then branches that are not part
		/// of the new loop are pruned.
		/// </summary>
		public bool AddBorderLine(CLine p_Line)
		{
			bool Result = false;
			EBorderLineValidationResult _ValidationResult = ValidateLine(p_Line);
			if (_ValidationResult == EBorderLineValidationResult.Invalid)
			{
				Result = false;
			}
			else if (_ValidationResult == EBorderLineValidationResult.ValidClosingLine)
			{
				_BorderLines.Add(p_Line);
				RemoveUnusedLines(p_Line);
				Result = true;
			}
			else
			{
				_BorderLines.Add(p_Line);
				Result = true;
			}
			return Result;
		}

		/// <summary>
		/// After every line from the file is tried, lines that COutlineHelper does not find
		/// connected to the first border line are removed. This drops pieces that were accepted as
		/// disconnected.
		/// </summary>
		public void AddLines(CMeasurementFile p_MeasurementFile)
		{
			for (CLine _Line = p_MeasurementFile.GetFirstMeasurement<CLine>();
				_Line != null;
				_Line = p_MeasurementFile.GetNextMeasurement<CLine>(_Line))
			{
				this.AddBorderLine(_Line);
			}

			if (_BorderLines.Count > 1)
				RemoveDisconnectedLines(_BorderLines[0]);

		}

		/// <summary>
		/// The deleted line is removed first so the added lines are validated against the outline
		/// without it.
		/// </summary>
		public void ReplaceBorderLine(CLine p_LineAdded1, CLine p_LineAdded2, CLine p_LineDeleted)
		{
			if (p_LineDeleted != null)
				_BorderLines.Remove(p_LineDeleted);
			if (p_LineAdded1 != null)
				this.AddBorderLine(p_LineAdded1);
			if (p_LineAdded2 != null)
				this.AddBorderLine(p_LineAdded2);
		}

		/// <summary>
		/// With p_BorderEndsOnly set, only the chain's first or last line can be removed; otherwise
		/// any line can.
		/// </summary>
		public bool RemoveBorderLine(CLine p_Line, bool p_BorderEndsOnly)
		{
			if ( (!p_BorderEndsOnly) ||
				 (p_Line.Equals(this.GetStartLine())) || (p_Line.Equals(this.GetLastLine())) )
			{
				_BorderLines.Remove(p_Line);
				return true;
			}
			return false;
		}

		public void RemoveUnusedLines(CLine p_ClosingLine)
		{
			RemoveUnusedLines(p_ClosingLine, p_ClosingLine.StartPoint);
			RemoveUnusedLines(p_ClosingLine, p_ClosingLine.EndPoint);
		}

		/// <summary>
		/// Acts where the closing line meets more than one other line. Each of those lines that
		/// cannot walk back to the closing line is removed along with the chain beyond it. That
		/// chain is followed outward until no neighbour is found or the lookup throws.
		/// </summary>
		private void RemoveUnusedLines(CLine p_Line, CPoint p_Point)
		{
			List<CLine> _Lines = GetConnectedLines(p_Point);
			_Lines.Remove(p_Line);
			if (_Lines.Count > 1)
			{
				foreach (CLine _Line in _Lines)
				{
					CPoint _OtherPoint = _Line.StartPoint.Equals(p_Point) ? _Line.EndPoint : _Line.StartPoint;
					if (AreConnected(_Line, _OtherPoint, p_Line) == false)
					{
						CLine _RemovedLine = _Line;
						while (_RemovedLine != null)
						{
							CLine _LastRemovedLine = _RemovedLine;

                            try
                            {
                                _RemovedLine = COutlineHelper.GetNeighbourBorderLine(_BorderLines, _RemovedLine, _OtherPoint);
                            }
                            catch
                            {
                                _RemovedLine = null;
                            }

							if (_RemovedLine != null)
								_OtherPoint = _OtherPoint.Equals(_RemovedLine.StartPoint) ? _RemovedLine.EndPoint : _RemovedLine.StartPoint;
							_BorderLines.Remove(_LastRemovedLine);
						}
					}
				}
			}
		}

		/// <summary>
		/// Collects the lines first and removes them afterwards, since removing while enumerating
		/// _BorderLines would break the foreach.
		/// </summary>
		public void RemoveDisconnectedLines(CLine p_BorderLine)
		{
			List<CLine> _DisconnectedLines = new List<CLine>();
			foreach (CLine _Line in _BorderLines)
			{
				if ((COutlineHelper.IsConnected(_BorderLines, p_BorderLine, _Line) == false))
				{
					_DisconnectedLines.Add(_Line);
				}
			}

			foreach (CLine _Line in _DisconnectedLines)
			{
				_BorderLines.Remove(_Line);
			}
		}

		/// <summary>
		/// Null when fewer than two lines exist or the outline is already closed; otherwise the
		/// line runs from the end point back to the start point.
		/// </summary>
		public CTemporaryLine GetClosingLine()
		{
			CTemporaryLine _ClosingLine = null;
			if (IsValid && (IsClosed == false))
			{
				CPoint _StartPoint = GetStartPoint();
				CPoint _EndPoint = GetEndPoint();
				if ((_StartPoint != null) && (_EndPoint != null))
				{
					_ClosingLine = new CTemporaryLine(_EndPoint, _StartPoint);
				}
			}
			return _ClosingLine;
		}

		/// <summary>
		/// The point must be an end of some border line. In a closed outline every such vertex is
		/// inner; in an open one the start and end points are not.
		/// </summary>
		public bool IsInnerVertex(CPoint p_Point)
		{
			bool _IsVertex = false;
			foreach (CLine _Line in _BorderLines)
			{
				if ((_Line.StartPoint.Equals(p_Point)) || (_Line.EndPoint.Equals(p_Point)))
				{
					_IsVertex = true;
					break;
				}
			}
			if (_IsVertex == false)
				return false;
			if (this.IsClosed)
				return true;
			return ((p_Point.Equals(GetStartPoint()) == false) && (p_Point.Equals(GetEndPoint()) == false));
		}

		public CPoint GetStartPoint()
		{
			return COutlineHelper.GetStartPoint(this._BorderLines);
		}

		public CPoint GetEndPoint()
		{
			return COutlineHelper.GetEndPoint(this._BorderLines);
		}

		public CLine GetStartLine()
		{
			return COutlineHelper.GetStartLine(this._BorderLines);
		}

		public CLine GetLastLine()
		{
			return COutlineHelper.GetLastLine(this._BorderLines);
		}

		public CAreaVol ToAreaVol()
		{
			return new CAreaVol(BorderLines);
		}

        public bool CheckConstistency(bool p_IsClosed, CMeasurementCollection p_Measuremements)
        {
            return COutlineHelper.CheckConsistency(_BorderLines, p_IsClosed, p_Measuremements);
        }

		public CProjectionSurface ToProjectionSurface(ESurfaceOrientation p_Orientation)
		{
			return new CProjectionSurface(_BorderLines, _SensorLocation, p_Orientation);
		}

		public override string ToString()
		{
			StringBuilder _StringBuilder = new StringBuilder(base.ToString());
			_StringBuilder.AppendLine();
			foreach (CLine _Line in _BorderLines)
			{
				_StringBuilder.Append(" ");
				_StringBuilder.AppendLine(_Line.ToString());
			}
			return _StringBuilder.ToString();
		}

		#region private methods

		/// <summary>
		/// A duplicate is Invalid and the first line is always accepted. Counts of 0/0 mean
		/// disconnected, 1/0 or 0/1 mean connected, and both ends touching means a closing line.
		/// One end touching two or more lines with the other free, e.g. 2/0, falls through to
		/// Invalid.
		/// </summary>
		public EBorderLineValidationResult ValidateLine(CLine p_Line)
		{
			if (_BorderLines.Contains(p_Line))
				return EBorderLineValidationResult.Invalid;

			if (_BorderLines.Count == 0)
				return EBorderLineValidationResult.ValidFirstLine;

			int _StartConnections;
			int _EndConnections;
			GetConnections(p_Line, out _StartConnections, out _EndConnections);

			if ((_StartConnections == 0) && (_EndConnections == 0))
				return EBorderLineValidationResult.ValidDisconnected;

			if (((_StartConnections == 0) && (_EndConnections == 1)) || ((_StartConnections == 1) && (_EndConnections == 0)))
				return EBorderLineValidationResult.ValidConnected;

			if ((_StartConnections > 0) && (_EndConnections > 0))
				return EBorderLineValidationResult.ValidClosingLine;

			return EBorderLineValidationResult.Invalid;
		}

		/// <summary>
		/// Each border line adds one per end it touches, so a point shared with two lines gives
		/// that end a count of 2.
		/// </summary>
		private void GetConnections(CLine p_Line, out int p_StartConnections, out int p_EndConnections)
		{
			CPoint _StartPoint = p_Line.StartPoint;
			CPoint _EndPoint = p_Line.EndPoint;

			p_StartConnections = 0;
			p_EndConnections = 0;
			foreach (CLine _Line in _BorderLines)
			{
				if ((_Line.StartPoint.Equals(_StartPoint)) || (_Line.EndPoint.Equals(_StartPoint)))
				{
					p_StartConnections++;
				}
				if ((_Line.StartPoint.Equals(_EndPoint)) || (_Line.EndPoint.Equals(_EndPoint)))
				{
					p_EndConnections++;
				}
			}
		}

		/// <summary>
		/// Walks from the last line to its neighbours, switching to the far end of each line in
		/// turn, until it gets back to the last line's start point. A missing neighbour, or a
		/// lookup that throws, means the chain is open.
		/// </summary>
		public bool GetIsClosed()
		{
			if (_BorderLines.Count < 2)
				return false;

			List<CPoint> _Points = new List<CPoint>();
			CLine _Line = _BorderLines[_BorderLines.Count - 1];
			_Points.Add(_Line.StartPoint);
			for (CPoint _LastPoint = _Line.EndPoint; _LastPoint != _Points[0]; _LastPoint = (_LastPoint.Equals(_Line.StartPoint) ? _Line.EndPoint : _Line.StartPoint))
			{
				_Points.Add(_LastPoint);
                try
                {
                    _Line = COutlineHelper.GetNeighbourBorderLine(_BorderLines, _Line, _LastPoint);
                }
                catch
                {
                    _Line = null;
                }
                if (_Line == null)
					break;
			}

			return (_Line != null);
		}

		/// <summary>
		/// Follows the chain from p_StartLine toward p_StartPoint and returns true once p_EndLine
		/// is reached. Where more than two lines meet, it tries each branch recursively.
		/// </summary>
		private bool AreConnected(CLine p_StartLine, CPoint p_StartPoint, CLine p_EndLine)
		{
			CLine _Line = p_StartLine;
			CPoint _StartPoint = p_StartPoint;

			while (_Line.Equals(p_EndLine) == false)
			{
				List<CLine> _ConnectedLines = GetConnectedLines(_StartPoint);
				if (_ConnectedLines.Count > 2)
				{
					_ConnectedLines.Remove(_Line);
					foreach (CLine _Line2 in _ConnectedLines)
					{
						CPoint _OtherPoint = _Line2.StartPoint.Equals(_StartPoint) ? _Line2.EndPoint : _Line2.StartPoint;
						if (AreConnected(_Line2, _OtherPoint, p_EndLine))
							return true;
					}
				}

                try
                {
                    _Line = COutlineHelper.GetNeighbourBorderLine(_BorderLines, _Line, _StartPoint);
                }
                catch
                {
                    _Line = null;
                }
				if (_Line == null)
					break;

				_StartPoint = _StartPoint.Equals(_Line.StartPoint) ? _Line.EndPoint : _Line.StartPoint;
			}

			return (_Line != null);
		}

		private List<CLine> GetConnectedLines(CPoint p_Point)
		{
			List<CLine> _Lines = new List<CLine>();
			foreach (CLine _Line in _BorderLines)
			{
				if ((_Line.StartPoint.Equals(p_Point)) || (_Line.EndPoint.Equals(p_Point)))
				{
					_Lines.Add(_Line);
				}
			}
			return _Lines;
		}

		/// <summary>
		/// Averages the first line's start height plus every line's end height, so n lines give n+1
		/// samples. A start of 0 with ends 2, 4 and 6 gives 12/4 = 3. An empty or null list gives
		/// 0.
		/// </summary>
		public double GetAverageHeight()
		{
			if (_BorderLines == null || _BorderLines.Count == 0)
				return 0;

			double _H = _BorderLines[0].StartPoint.ModelPoint.H;

			foreach (CLine _Line in _BorderLines )
			{
				_H += _Line.EndPoint.ModelPoint.H;
			}
			return _H / (_BorderLines.Count + 1);
		}

		#endregion
        /// <summary>
        /// Sets the same static counter as SetTypeSpecificCounter, without needing an instance.
        /// </summary>
        internal static void SetCounter(int p_Value)
        {
            _AreaBuilderCounter = p_Value;
        }
    }
}
