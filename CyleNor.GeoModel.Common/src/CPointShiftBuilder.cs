/*
 * Turns a chosen line and three numbers into up to two new points. Length places a point along the
 * line, measured horizontally from the line's start point. Offset and Angle place a second point:
 * the code steps Offset along the line's horizontal direction from the first point, then turns
 * that step about the vertical axis. Each property setter rebuilds the affected point at once and
 * marks the builder modified. ToMeasurements turns the built points into CAD points and lines,
 * reusing ones already in the file. GetResults reports the entered distance and the turn side.
 */
using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.GeoModel.Common
{
    public class CPointShiftBuilder : CCadBuilder
    {
        private CLine _StartLine;
        private CModelPoint _ConstructedPointOnLine;
        private CModelPoint _ConstructedShiftedPoint;
        /// <summary>
        /// Shared by every instance; GetTypeSpecificId increments it and SetTypeSpecificCounter
        /// resets it.
        /// </summary>
        private static int _PointShiftBuilderCounter;

        public CModelPoint ConstructedPointOnLine => _ConstructedPointOnLine;

        public CModelPoint ConstructedShiftedPoint => _ConstructedShiftedPoint;

        public CLine StartLine => _StartLine;

        /// <summary>
        /// Setting Offset or Angle rebuilds only the shifted point, which stays null while Angle,
        /// Offset or the point on the line is missing.
        /// </summary>
        public double Offset
        {
            get => _Offset;
            set
            {
                _Offset = value;
                ConstructShiftedPoint();
                SetModified();
            }
        }

        public double Angle
        {
            get => _Angle;
            set
            {
                _Angle = value;
                ConstructShiftedPoint();
                SetModified();
            }
        }

        /// <summary>
        /// Rebuilds only the point on the line; the shifted point keeps its old position until
        /// Offset or Angle is set again, so Length must be set first.
        /// </summary>
        public double Length
        {
            get => _Length;
            set
            {
                _Length = value;
                ConstructPointOnLine();
                SetModified();
            }
        }

        /// <summary>
        /// NaN marks a value not yet entered; construction and GetResults test for it.
        /// </summary>
        private double _Length = double.NaN;
        private double _Angle = double.NaN;
        private double _Offset = double.NaN;

        public CPointShiftBuilder(CLine p_Line)
        {
            _StartLine = p_Line;
        }

        private void ConstructPointOnLine()
        {
            _ConstructedPointOnLine = GetExtendedPoint(_StartLine, _Length, _StartLine.StartPoint.ModelPoint);
        }

        /// <summary>
        /// Scales the line by the ratio of the wanted horizontal distance to the line's horizontal
        /// length and applies that portion at p_NewStartPoint. For a line with horizontal length
        /// 20, a distance of 5 gives a ratio of 0.25. Returns null when GetLinePortion returns
        /// null.
        /// </summary>
        private CModelPoint GetExtendedPoint(CLine p_Line, double p_HorizontalLength, CModelPoint p_NewStartPoint)
        {
            CVector vector = GetLinePortion(p_Line, p_HorizontalLength / p_Line.GetHorDist());
            if (vector != null)
            {
                return new CModelPoint(p_NewStartPoint, vector);
            }
            return null;
        }

        private void ConstructShiftedPoint()
        {
            CModelPoint extended = ExtendAndRotate(_Offset);
            if (extended == null || double.IsNaN(_Offset))
            {
                _ConstructedShiftedPoint = null;
                return;
            }
            _ConstructedShiftedPoint = extended;
        }



        /// <summary>
        /// Builds the shifted point for any step length by extending the line direction p_Length
        /// from the point on the line, then turning that step about the vertical axis. Returns null
        /// when the length, Angle, start line or point on the line is missing.
        /// </summary>
        public CModelPoint ExtendAndRotate(double p_Length)
        {
            if (double.IsNaN(p_Length) || double.IsNaN(_Angle) || _StartLine == null || _ConstructedPointOnLine == null)
            {
                return null;
            }
            CModelPoint extended = GetExtendedPoint(_StartLine, p_Length, _ConstructedPointOnLine);
            // Only the East and North differences are kept, so the step has no height component
            // even on a sloped line.
            CVector offset = new CVector(extended.East - _ConstructedPointOnLine.East, extended.North - _ConstructedPointOnLine.North, 0);
            // Rotation uses the negated Angle, matching GetResults, which reports a positive Angle
            // as ANGLERIGHT.
            return new CModelPoint(_ConstructedPointOnLine, offset.RotateAroundZ(-_Angle));
        }

        /// <summary>
        /// Covers only the built points, not the start line; null when neither point exists.
        /// </summary>
        public override CDimension3D GetDimension()
        {
            CDimension3D dim = null;
            if (_ConstructedPointOnLine != null)
            {
                dim = new CDimension3D(_ConstructedPointOnLine.East, _ConstructedPointOnLine.North, _ConstructedPointOnLine.H, 0, 0, 0);
            }
            if (_ConstructedShiftedPoint != null)
            {
                dim += new CDimension3D(_ConstructedShiftedPoint.East, _ConstructedShiftedPoint.North, _ConstructedShiftedPoint.H, 0, 0, 0);
            }
            return dim;
        }

        /// <summary>
        /// Uses East and North directly; p_Transformation is not applied.
        /// </summary>
        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            CDimension2D dim = null;
            if (_ConstructedPointOnLine != null)
            {
                dim = new CDimension2D(_ConstructedPointOnLine.East, _ConstructedPointOnLine.North, 0, 0);
            }
            if (_ConstructedShiftedPoint != null)
            {
                dim += new CDimension2D(_ConstructedShiftedPoint.East, _ConstructedShiftedPoint.North, 0, 0);
            }
            return dim;
        }

        public override bool Contains(CMeasurement p_Measurement)
        {
            return _StartLine != null && _StartLine.Equals(p_Measurement);
        }

        /// <summary>
        /// Swaps the start line for the measurement with the same Id in p_Measurements.
        /// </summary>
        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            _StartLine = (CLine)FindInList(_StartLine.Id, p_Measurements);
        }

        public override void SetTypeSpecificCounter(int p_Value)
        {
            _PointShiftBuilderCounter = p_Value;
        }

        /// <summary>
        /// Counter 7 yields "_PoSB_0008"; values past 9999 print with more digits.
        /// </summary>
        protected override string GetTypeSpecificId()
        {
            return "_PoSB_" + (++_PointShiftBuilderCounter).ToString("0000");
        }

        /// <summary>
        /// Produces nothing until the shifted point exists; otherwise returns only the points and
        /// lines not already present in the file's measurements.
        /// </summary>
        public override IList<CMeasurement> ToMeasurements(CMeasurementFile p_MeasurementFile)
        {
            List<CMeasurement> measurements = new List<CMeasurement>();
            CMeasurementCollection context = p_MeasurementFile.Measurements;
            if (_ConstructedShiftedPoint != null)
            {
                CPoint[] lines = p_MeasurementFile.GetSamplePoints(new CPoint[] { _StartLine.StartPoint, _StartLine.EndPoint });
                // An existing point at the position of the point on the line is reused rather than
                // duplicated.
                CPoint samePoint = context.GetSamePoint(_ConstructedPointOnLine);
                if (samePoint == null)
                {
                    samePoint = new CPoint(_ConstructedPointOnLine, lines) { MeasurementKind = EMeasurementKind.Cad };
                    measurements.Add(samePoint);
                }
                CPoint endPoint = context.GetSamePoint(_ConstructedShiftedPoint);
                // With an Offset within 0.00001 of zero the shifted point sits on the point on the
                // line, so no second point and no second line are made.
                if (endPoint == null && Math.Abs(_Offset) > 0.00001)
                {
                    endPoint = new CPoint(_ConstructedShiftedPoint, lines) { MeasurementKind = EMeasurementKind.Cad };
                    measurements.Add(endPoint);
                }
                CLine line;
                // Line from the start line's start point to the point on the line; skipped when
                // both are the same point or such a line already exists.
                if (IsLineToBeAdded(_StartLine.StartPoint, samePoint, context, out line))
                {
                    line = new CLine(_StartLine.StartPoint, samePoint) { MeasurementKind = EMeasurementKind.Cad };
                    measurements.Add(line);
                }
                if (endPoint != null && IsLineToBeAdded(samePoint, endPoint, context, out line))
                {
                    line = new CLine(samePoint, endPoint) { MeasurementKind = EMeasurementKind.Cad };
                    measurements.Add(line);
                }
            }
            return measurements;
        }

        /// <summary>
        /// True only when the endpoints differ and p_Context has no line between them; an existing
        /// line is handed back through p_ExistingLine.
        /// </summary>
        private bool IsLineToBeAdded(CPoint p_StartPoint, CPoint p_EndPoint, CMeasurementCollection p_Context, out CLine p_ExistingLine)
        {
            p_ExistingLine = null;
            if (p_StartPoint.Equals(p_EndPoint))
            {
                return false;
            }
            p_ExistingLine = p_Context.GetLine(p_StartPoint, p_EndPoint, true);
            return p_ExistingLine == null;
        }

        public override bool ConsistencyCheck(CMeasurementCollection p_Context)
        {
            return true;
        }

        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }

        /// <summary>
        /// DISTHOR takes Offset when it is set, infinity when only Angle is set, otherwise Length,
        /// and infinity when nothing is set.
        /// </summary>
        public override List<CResult> GetResults(CMeasurementCollection p_Context, ITransformation3DTo2D p_Projection)
        {
            List<CResult> results = new List<CResult>();
            double distHor = double.PositiveInfinity;
            if (!double.IsNaN(_Offset))
            {
                distHor = _Offset;
            }
            else
            {
                if (!double.IsNaN(_Angle))
                {
                    distHor = double.PositiveInfinity;
                }
                else
                {
                    if (!double.IsNaN(_Length))
                    {
                        distHor = _Length;
                    }
                }
            }
            results.Add(new CResult("DISTHOR", EResultValueType.eDistance, distHor));
            if (!double.IsNaN(_Angle))
            {
                // Values at or below 0.00001, including zero and negatives, go to ANGLELEFT; both
                // report the absolute value, so -0.3 gives ANGLELEFT 0.3.
                if (_Angle > 0.00001)
                {
                    results.Add(new CResult("ANGLERIGHT", EResultValueType.eAngle, Math.Abs(_Angle)));
                }
                else
                {
                    results.Add(new CResult("ANGLELEFT", EResultValueType.eAngle, Math.Abs(_Angle)));
                }
            }
            return results;
        }
    }
}
