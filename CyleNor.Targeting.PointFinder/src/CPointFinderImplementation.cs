/*
 * Drives an iterative search in which a sensor is aimed, measures a point and is re-aimed until
 * the measured point meets a geometric condition relative to the reference points _P1 and _P2. The
 * condition is a given horizontal or vertical offset, a plumb position, a distance from the line
 * _P1–_P2, or a projected model point on a surface. Each Calculate* method turns the current state
 * into a new horizontal and zenith angle and stores it in _Target through SetTarget. Each
 * measurement enters through AddSamplePoint or ProcessProjectionMeasurement, which set _P and
 * append to _SamplePoints; the Is*Finished tests read that history, and an Assign* method hands
 * the result to the current command's sync object. InitInstance must run first because it creates
 * the sample list, and a Clear* method resets the shared state before each new search.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using log4net;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Configuration;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.CommandInterface;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// Holds the search state shared with the state machine engine built in InitInstance, which
    /// receives this instance.
    /// </summary>
    internal class CPointFinderImplementation : SubsystemImplementation
    {                    
        /// <summary>
        /// Logger named after the PointFinder package enum value, so every instance writes to the
        /// same logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(Enum.GetName(typeof(EPackages), EPackages.PointFinder));

        /// <summary>
        /// Angular step below which two successive samples count as not having moved; 50/9000 gon
        /// is converted to radians once per instance.
        /// </summary>
        private readonly double ANGLE_TOLERANCE = CUnitConverter.GradToRad(50/9000.0);

        /// <summary>
        /// Fixed floor of the distance tolerances here; the other term is distance/10000, so at 10
        /// m the tolerance is max(0.0005, 0.001) = 0.001.
        /// </summary>
        internal const double MAX_DEVIATION = 0.0005; // 0.5 mm

        private readonly ISensor _Sensor;
        /// <summary>
        /// Signed: the sign picks the side of _P1 on which the horizontal target lies, and the
        /// magnitude is the wanted horizontal distance from _P1.
        /// </summary>
        private double _HorDelta;
        /// <summary>
        /// Wanted height of the target relative to _P1, added to _P1's vertical distance.
        /// </summary>
        private double _VertDelta;
        private CSensorPoint _P1;
        private CSensorPoint _P2;
        /// <summary>
        /// Latest measured sample, stored in face one; null before the first measurement of a
        /// search.
        /// </summary>
        private CSensorPoint _P;
        private double _SlopeThresholdMin;
        /// <summary>
        /// Size of the first horizontal step from _P1, and the base of the widened fallback step.
        /// </summary>
        private double _InitialHorOffset;
        /// <summary>
        /// NaN means CalculateVertTargetPoint aims along _P1.Hz; ClearFindTargetPoint resets it to
        /// NaN unless told to keep it.
        /// </summary>
        private double _ActualHz;
        /// <summary>
        /// NaN means the first vertical target angle is computed from _P1 instead.
        /// </summary>
        private double _StartV;
        private CModelPoint _TargetProjectionPoint;
        private CProjection _Projection;
        private double _SurfaceScanSpacing;
        private bool _SurfaceSpeedScan;
        private CSensorPoint _ProjectionSnsPoint;
        private CModelPoint _ProjectionIterationPoint;
        private CPoint2D _ProjectionIterationPoint2D;
        private CModelPoint _ProjectionIterationPointOnSurface;
        /// <summary>
        /// Vector from the surface point of the last projection measurement to
        /// _TargetProjectionPoint; null until the first such measurement.
        /// </summary>
        private CVector _ProjectionIterationError;
        private CSensorLocation _CurrentSensorLocation;
        private double _DistanceToParallel;

        /// <summary>
        /// Face-one samples measured since the last clear; its count is the iteration count.
        /// </summary>
        private List<CSensorPoint> _SamplePoints;
        private CSensorDirection _Target;

        public ISensor Sensor
        {
            get
            {
                return _Sensor;
            }
        }

        public ILog Logger
        {
            get
            {
                return _Logger;
            }
        }

        /// <summary>
        /// Throws until InitInstance has created the sample list.
        /// </summary>
        public int IterationCount
        {
            get
            {
                return _SamplePoints.Count;
            }
        }

        public int MaxIterations
        {
            get
            {
                return GetMaxIterationCount();
            }
        }

        public double HorDelta
        {
            get
            {
                return _HorDelta;
            }
            set
            {
                _HorDelta = value;
            }
        }

        public double VertDelta
        {
            get
            {
                return _VertDelta;
            }
            set
            {
                _VertDelta = value;
            }
        }

        public double InitialHorOffset
        {
            get
            {
                return _InitialHorOffset;
            }
            set
            {
                _InitialHorOffset = value;
            }
        }

        public CSensorPoint P
        {
            get
            {
                return _P;
            }
            set
            {
                _P = value;
            }
        }

        public CSensorPoint P1
        {
            get
            {
                return _P1;
            }
            set
            {
                _P1 = value;
            }
        }

        public CSensorPoint P2
        {
            get
            {
                return _P2;
            }
            set
            {
                _P2 = value;
            }
        }

        public double SlopeThresholdMin
        {
            get
            {
                return _SlopeThresholdMin;
            }
            set
            {
                _SlopeThresholdMin = value;
            }
        }

        internal CSensorDirection Target
        {
            get
            {
                return _Target;
            }
            set
            {
                _Target = value;
            }
        }

        internal CModelPoint TargetProjectionPoint
        {
            get
            {
                return _TargetProjectionPoint;
            }
            set
            {
                _TargetProjectionPoint = value;
            }
        }

        internal CProjection Projection
        {
            set
            {
                _Projection = value;
            }
        }

        internal CSensorLocation CurrentSensorLocation
        {
            get
            {
                return _CurrentSensorLocation;
            }
            set
            {
                _CurrentSensorLocation = value;
            }
        }

        internal CVector ProjectionIterationError
        {
            get
            {
                return _ProjectionIterationError;
            }
        }

        public double DistanceToParallel
        {
            get
            {
                return _DistanceToParallel;
            }
            set
            {
                _DistanceToParallel = value;
            }
        }

        public double ActualHz
        {
            get
            {
                return _ActualHz;
            }
            set
            {
                _ActualHz = value;
            }
        }

        public double StartV
        {
            get
            {
                return _StartV;
            }
            set
            {
                _StartV = value;
            }
        }

        public double SurfaceScanSpacing
        {
            get
            {
                return _SurfaceScanSpacing;
            }
            set
            {
                _SurfaceScanSpacing = value;
            }
        }

        public bool SurfaceSpeedScan
        {
            get
            {
                return _SurfaceSpeedScan;
            }
            set
            {
                _SurfaceSpeedScan = value;
            }
        }

        public CPointFinderImplementation(Subsystem p_Interface, ISensor p_Sensor)
            : base(p_Interface)
        {
            _Sensor = p_Sensor;
        }

        public override void InitInstance()
        {
            // Must run before any Calculate, Add or Is* method, since all of them read
            // _SamplePoints.
            _StateMachineEngine = new CPointFinderStateMachineEngine(this);
            _SamplePoints = new List<CSensorPoint>();
            base.InitInstance();
        }

        /// <summary>
        /// Aims along _P1's horizontal direction at _P1's horizontal distance, taking the zenith
        /// angle from a vertical distance: _P2's on the first iteration, one interpolated from the
        /// samples afterwards. Example: horizontal 3 and vertical 4 give v = atan2(3, 4) ≈ 0.644
        /// rad.
        /// </summary>
        internal void CalculatePlumbingTarget()
        {
            _Logger.Info(string.Format("Iteration #: {0}", IterationCount));
            double hz = _P1.Hz;
            double v;
            double horDist = _P1.GetHorDist();
            if (IterationCount == 0)
            {
                double vertDist = _P2.GetVertDist();
                v = Math.Atan2(horDist, vertDist);
            }
            else
            {
                double vertDist = GetPlumbedPointVertDist(horDist);
                v = Math.Atan2(horDist, vertDist);
            }
            SetTarget(hz, v);
        }

        /// <summary>
        /// For each sample, draws the line through _P2 and that sample in the plane of horizontal
        /// versus vertical distance, reads its vertical distance at p_DP, and averages the
        /// readings. Example: _P2 at (2, 1), a sample at (4, 3) and p_DP = 3 give 1 + 2·1/2 = 2.
        /// Needs at least one sample, since it divides by IterationCount.
        /// </summary>
        private double GetPlumbedPointVertDist(double p_DP)
        {
            double sum = 0d;
            CSensorPoint reference = _P2;
            for (int i = 0; i < IterationCount; i++)
            {
                CSensorPoint sample = _SamplePoints[i];
                double refHorDist = reference.GetHorDist();
                double sampleHorDist = sample.GetHorDist();
                double refVertDist = reference.GetVertDist();
                double sampleVertDist = sample.GetVertDist();
                sum += refVertDist + (sampleVertDist - refVertDist) * (p_DP - refHorDist) / (sampleHorDist - refHorDist);
            }
            return sum / IterationCount;
        }

        /// <summary>
        /// Seeks a point whose horizontal distance from _P1 is |_HorDelta|, on the side given by
        /// the sign of _HorDelta. The first step turns by the angle at which _InitialHorOffset
        /// appears from the sensor at _P1's range; later steps take the line from _P1 through the
        /// latest sample as the surface direction.
        /// </summary>
        internal void CalculateHorTargetPoint()
        {
            _Logger.Info(string.Format("Hor Iteration #: {0}", IterationCount));
            double hz, v;
            if (_P == null)
            {
                hz = _P1.Hz + Math.Sign(_HorDelta) * Math.Asin(_InitialHorOffset / _P1.GetHorDist());
                v = _P1.V;
            }
            else
            {
                CSensorPoint current = _P;
                // Kept only when the triangle below cannot be solved.
                v = GetVertAngle(_P1, current);
                // The triangle has the sensor, _P1 and the latest sample as corners, in horizontal
                // distances only; a near-zero product means the sample sits on _P1 horizontally or
                // _P1 sits at the sensor.
                double denominator = 2d * _P1.GetHorDist() * _P1.GetHorDist(current);
                if (Math.Abs(denominator) > 1e-05)
                {
                    // Law of cosines: cosine of the angle at _P1 between the sensor and the latest
                    // sample.
                    double cosAlpha = (_P1.GetHorDist() * _P1.GetHorDist() + _P1.GetHorDist(current) * _P1.GetHorDist(current) - current.GetHorDist() * current.GetHorDist()) / denominator;
                    // Squared horizontal range from the sensor to the point |_HorDelta| from _P1
                    // along that direction. Example: range 10, |_HorDelta| 1 and a right angle
                    // give 101, a range of about 10.05.
                    double targetHorDistSq = _P1.GetHorDist() * _P1.GetHorDist() + _HorDelta * _HorDelta - 2d * _P1.GetHorDist() * Math.Abs(_HorDelta) * cosAlpha;
                    // Law of cosines again, for the angle at the sensor between _P1 and the new
                    // point; the example gives (100 + 101 − 1)/(2·10·10.05) ≈ 0.995, an offset of
                    // about 0.0997 rad.
                    double cosHzOffset = (_P1.GetHorDist() * _P1.GetHorDist() + targetHorDistSq - _HorDelta * _HorDelta) / (2d * _P1.GetHorDist() * Math.Sqrt(targetHorDistSq));
                    double hzOffset = Math.Acos(cosHzOffset);
                    hz = _P1.Hz + Math.Sign(_HorDelta) * hzOffset;
                    // Zenith angle that keeps _P1's height at the new range.
                    v = Math.Atan2(Math.Sqrt(targetHorDistSq), _P1.GetVertDist());
                }
                else
                {
                    // Fallback widens the first step with each sample: after one sample the offset
                    // is three times _InitialHorOffset.
                    hz = _P1.Hz + Math.Sign(_HorDelta) * Math.Asin((IterationCount + 2) * _InitialHorOffset / _P1.GetHorDist());
                }
            }
            SetTarget(hz, v);
        }

        /// <summary>
        /// Aims at _TargetProjectionPoint first; afterwards at the last measured point moved by the
        /// remaining error, except that with exactly three collinear samples it extrapolates along
        /// their line. The chosen model point becomes a direction as seen from
        /// _CurrentSensorLocation.
        /// </summary>
        internal void CalculateProjectionTarget()
        {
            _Logger.Info(string.Format("Iteration #: {0}", IterationCount));
            CModelPoint target;
            if (_ProjectionIterationError == null)
            {
                target = _TargetProjectionPoint;
            }
            else if (IterationCount == 3 && AreCollinearSamplePoints())
            {
                target = CalculateLinearTarget();
            }
            else
            {
                target = new CModelPoint(_ProjectionIterationPoint, _ProjectionIterationError);
            }
            CSensorPoint sensorTarget = new CSensorPoint(target, _CurrentSensorLocation);
            SetTarget(sensorTarget.Hz, sensorTarget.V);
        }

        private bool AreCollinearSamplePoints()
        {
            return AreCollinear(GetProjectionSamplePoints());
        }

        /// <summary>
        /// Model coordinates of every sample relative to _CurrentSensorLocation, in measurement
        /// order.
        /// </summary>
        private IList<CModelPoint> GetProjectionSamplePoints()
        {
            List<CModelPoint> points = new List<CModelPoint>();
            foreach (CSensorPoint sample in _SamplePoints)
            {
                points.Add(new CModelPoint(sample, _CurrentSensorLocation));
            }
            return points;
        }

        /// <summary>
        /// Collinear when every vector from the first point to another point is parallel to the
        /// first such vector; with three points, two vectors are compared.
        /// </summary>
        private bool AreCollinear(IList<CModelPoint> p_Points)
        {
            CModelPoint origin = p_Points[0];
            List<CVector> vectors = new List<CVector>();
            for (int i = 1; i < p_Points.Count; i++)
            {
                vectors.Add(new CVector(origin, p_Points[i]));
            }
            return AreParallel(vectors);
        }

        private bool AreParallel(IList<CVector> p_Vectors)
        {
            // 3 gon in radians.
            double tolerance = CUnitConverter.GradToRad(3d);
            for (int i = 1; i < p_Vectors.Count; i++)
            {
                if (!CVector.AreParallel(p_Vectors[0], p_Vectors[i], tolerance, false))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Assumes the error shrinks linearly along the line from the first to the third sample and
        /// extrapolates to zero error: targetLength = L·e1/(e1 − e3), with L the first-to-third
        /// distance, e1 the first sample's error and e3 the latest error. Example: L = 2, e1 = 3
        /// and e3 = 1 give 3, so the target lies 1.5 times the first-to-third vector from the first
        /// sample.
        /// </summary>
        private CModelPoint CalculateLinearTarget()
        {
            IList<CModelPoint> samples = GetProjectionSamplePoints();
            // The first sample's error is rebuilt the way ProcessProjectionMeasurement builds it:
            // into 2D, back onto the surface, then towards the target.
            CPoint2D firstPoint2D = samples[0].ToPoint2D(_Projection);
            CModelPoint firstOnSurface = _Projection.GetPoint3D(firstPoint2D);
            CVector firstError = new CVector(firstOnSurface, _TargetProjectionPoint);
            double firstErrorLength = firstError.Length;
            CVector direction = new CVector(samples[0], samples[2]);
            double directionLength = direction.Length;
            CVector lastError = _ProjectionIterationError;
            double lastErrorLength = lastError.Length;
            double targetLength = directionLength + directionLength * lastErrorLength / (firstErrorLength - lastErrorLength);
            CVector offset = targetLength / direction.Length * direction;
            return new CModelPoint(samples[0], offset);
        }

        /// <summary>
        /// Zenith angle to a point at the base point's vertical distance and the sample's
        /// horizontal distance; for positive distances this equals atan2(hor, vert), so vertical 1
        /// and horizontal 1 give π/4.
        /// </summary>
        private double GetVertAngle(CSensorPoint p_Basepoint, CSensorPoint p_HorSamplePoint)
        {
            return Math.PI / 2 - Math.Atan2(p_Basepoint.GetVertDist(), p_HorSamplePoint.GetHorDist());
        }

        /// <summary>
        /// NaN when fewer than three distinct points exist or no plane is found, which
        /// IsPlaneSlopeAcceptable treats as acceptable.
        /// </summary>
        private double GetPlaneSlope()
        {
            double slope = double.NaN;
            List<CModelPoint> points = GetSampleModelPoints();
            if (points.Count >= 3)
            {
                CPlane plane = CPlane.PlaneOfGreatestSurface(points.ToArray());
                if (plane != null)
                {
                    slope = plane.GetSlope();
                }
            }
            return slope;
        }

        /// <summary>
        /// Collects up to three distinct model points, newest samples first; with fewer than three
        /// samples _P1 goes in first to fill the set. Points that IsSamePoint matches are skipped,
        /// so fewer than three may be returned.
        /// </summary>
        private List<CModelPoint> GetSampleModelPoints()
        {
            List<CModelPoint> points = new List<CModelPoint>(3);
            if (_SamplePoints.Count < 3)
            {
                points.Add(new CModelPoint(_P1));
            }
            for (int i = _SamplePoints.Count - 1; i >= 0 && points.Count < 3; i--)
            {
                CSensorPoint sample = _SamplePoints[i];
                CModelPoint modelPoint = new CModelPoint(sample);
                bool isDuplicate = false;
                for (int j = 0; j < points.Count && !isDuplicate; j++)
                {
                    isDuplicate = modelPoint.IsSamePoint(points[j]);
                }
                if (!isDuplicate)
                {
                    points.Add(new CModelPoint(sample));
                }
            }
            return points;
        }

        /// <summary>
        /// Keeps a fixed horizontal direction and seeks the zenith angle at which the surface
        /// reaches the height of _P1's vertical distance plus _VertDelta.
        /// </summary>
        internal void CalculateVertTargetPoint()
        {
            _Logger.Info(string.Format("Vert Iteration #: {0}", IterationCount));
            double hz;
            if (double.IsNaN(_ActualHz))
            {
                hz = _P1.Hz;
            }
            else
            {
                hz = _ActualHz;
            }
            double v;
            double desiredVertDist = _P1.GetVertDist() + _VertDelta;
            if (_P == null)
            {
                if (double.IsNaN(_StartV))
                {
                    // The first step assumes the surface keeps _P1's horizontal distance.
                    v = Math.Atan2(_P1.GetHorDist(), desiredVertDist);
                }
                else
                {
                    v = _StartV;
                }
            }
            else
            {
                double horDist = GetDesiredPointHorDist(desiredVertDist);
                // NaN means the last two samples lie on an almost level surface, where a line
                // through them cannot reach the wanted height, so the angle is bracketed instead.
                v = !double.IsNaN(horDist) ? Math.Atan2(horDist, desiredVertDist) : GetBestGuessV(desiredVertDist);
            }
            SetTarget(hz, v);
        }

        /// <summary>
        /// The default is a steep guess: 0.1 rad when _P lies below the wanted height, 3π/4
        /// otherwise. If candidates exist on both sides of the wanted height, it returns the mean
        /// zenith angle of the nearest one above and the nearest one below, and drops the two
        /// newest samples, which lowers IterationCount by two.
        /// </summary>
        private double GetBestGuessV(double p_DesiredVertDist)
        {
            double v = _P.GetVertDist() - p_DesiredVertDist < 0d ? 0.1 : 3 * Math.PI / 4;
            List<CSensorPoint> candidates = new List<CSensorPoint>();
            candidates.AddRange(_SamplePoints);
            // _P1 joins the candidates only when it lies within 0.01 rad of _P horizontally, so it
            // belongs to the same vertical profile.
            if (Math.Abs(CAngle.NormalRelative(_P1.Hz - _P.Hz)) < 0.01)
            {
                candidates.Add(_P1);
            }
            CSensorPoint above = GetClosestAbove(p_DesiredVertDist, candidates);
            if (above != null)
            {
                // Removing the chosen point keeps one sample from serving as both bounds.
                candidates.Remove(above);
                CSensorPoint below = GetClosestBelow(p_DesiredVertDist, candidates);
                if (below != null)
                {
                    _SamplePoints.RemoveAt(_SamplePoints.Count - 1);
                    _SamplePoints.RemoveAt(_SamplePoints.Count - 1);
                    v = (below.V + above.V) * 0.5;
                }
            }
            return v;
        }

        /// <summary>
        /// Nearest sample at or above the wanted height; a sample exactly at it counts as above.
        /// Null when there is none.
        /// </summary>
        private CSensorPoint GetClosestAbove(double p_DesiredVertDist, List<CSensorPoint> p_SamplePoints)
        {
            int bestIndex = -1;
            double bestDiff = double.MaxValue;
            for (int i = 0; i < p_SamplePoints.Count; i++)
            {
                double vertDist = p_SamplePoints[i].GetVertDist();
                double diff = vertDist - p_DesiredVertDist;
                if (diff >= 0d && diff < bestDiff)
                {
                    bestDiff = diff;
                    bestIndex = i;
                }
            }
            if (bestIndex < 0)
            {
                return null;
            }
            return p_SamplePoints[bestIndex];
        }

        /// <summary>
        /// Nearest sample strictly below the wanted height, the one with the largest negative
        /// difference; null when there is none.
        /// </summary>
        private CSensorPoint GetClosestBelow(double p_DesiredVertDist, List<CSensorPoint> p_SamplePoints)
        {
            int bestIndex = -1;
            double bestDiff = double.MinValue;
            for (int i = 0; i < p_SamplePoints.Count; i++)
            {
                double vertDist = p_SamplePoints[i].GetVertDist();
                double diff = vertDist - p_DesiredVertDist;
                if (diff < 0d && diff > bestDiff)
                {
                    bestDiff = diff;
                    bestIndex = i;
                }
            }
            if (bestIndex < 0)
            {
                return null;
            }
            return p_SamplePoints[bestIndex];
        }

        /// <summary>
        /// Fits a line through the last two samples in horizontal and vertical distance and reads
        /// the horizontal distance at the wanted height. Within 2 gon of level it returns NaN;
        /// within 2 gon of plumb, or with fewer than two samples, it returns _P's horizontal
        /// distance. Example: previous (5, 1), _P (6, 3) and wanted height 2 give gradient 2 and 5
        /// + 1/2 = 5.5.
        /// </summary>
        private double GetDesiredPointHorDist(double p_DesiredVertDist)
        {
            double horDist;
            if (_SamplePoints.Count >= 2)
            {
                CSensorPoint previous = _SamplePoints[_SamplePoints.Count - 2];
                double deltaHor = _P.GetHorDist() - previous.GetHorDist();
                double deltaVert = _P.GetVertDist() - previous.GetVertDist();
                double angle = Math.Atan2(Math.Abs(deltaVert), Math.Abs(deltaHor));
                if (angle < CUnitConverter.GradToRad(2d))
                {
                    horDist = double.NaN;
                }
                else if (Math.PI / 2 - angle < CUnitConverter.GradToRad(2d))
                {
                    horDist = _P.GetHorDist();
                }
                else
                {
                    double gradient = deltaVert / deltaHor;
                    horDist = previous.GetHorDist() + (p_DesiredVertDist - previous.GetVertDist()) / gradient;
                }
            }
            else
            {
                horDist = _P.GetHorDist();
            }
            return horDist;
        }

        /// <summary>
        /// Needs a current _Target; takes it in face one and reduces its zenith angle by 2 gon.
        /// </summary>
        internal void CalculateLowestVertTargetPoint()
        {
            CSensorDirection direction = _Target.GetInFaceOne();
            direction.V -= CUnitConverter.GradToRad(2d);
            SetTarget(direction.Hz, direction.V);
        }

        /// <summary>
        /// Moves the last measured point within the surface, perpendicular to the line _P1–_P2, by
        /// the amount that separates its distance from the line's plane from _DistanceToParallel.
        /// </summary>
        internal void CalculateTargetPointToLine()
        {
            CModelPoint targeted = new CModelPoint(_P);
            CPlane plane = GetOrthogonalPlaneToTargetedPlane(targeted);
            double offset = GetTargetOffsetFromPlane(plane, targeted);
            // Unit normal scaled by the offset.
            CVector shift = offset / plane.Normal.Length * plane.Normal;
            CModelPoint target = new CModelPoint(targeted, shift);
            SetTarget(new CSensorPoint(target));
        }

        /// <summary>
        /// _DistanceToParallel minus the point's distance from the plane; zero when the wanted
        /// distance is met.
        /// </summary>
        private double GetTargetOffsetFromPlane(CPlane p_Plane, CModelPoint p_TargetedPt)
        {
            double distance = p_Plane.GetDistance(p_TargetedPt);
            return _DistanceToParallel - distance;
        }

        /// <summary>
        /// The surface is the plane through the line _P1–_P2 and the targeted point. Its normal is
        /// oriented towards the model origin, so the returned plane's normal, the line direction
        /// crossed with it, lies in the surface and points to a fixed side of the line whichever
        /// side the targeted point is on. The returned plane contains the line and stands
        /// perpendicular to the surface.
        /// </summary>
        private CPlane GetOrthogonalPlaneToTargetedPlane(CModelPoint p_TargetedPoint)
        {
            CModelPoint lineStart = new CModelPoint(_P1);
            CModelPoint lineEnd = new CModelPoint(P2);
            CVector lineDirection = new CVector(lineStart, lineEnd);
            CVector toTargeted = new CVector(lineStart, p_TargetedPoint);
            CVector toOrigin = new CVector(lineStart, new CModelPoint(0d, 0d, 0d));
            CVector surfaceNormal = CVector.CrossProduct(toTargeted, lineDirection);
            surfaceNormal *= Math.Sign(CVector.ScalarProduct(toOrigin, surfaceNormal));
            CVector planeNormal = CVector.CrossProduct(lineDirection, surfaceNormal);
            CPlane plane = new CPlane(lineStart, planeNormal);
            return plane;
        }

        /// <summary>
        /// Uses the same offset as CalculateTargetPointToLine and reports convergence when it is
        /// below the larger of MAX_DEVIATION and a ten-thousandth of _P's distance.
        /// </summary>
        internal bool DistEqual()
        {
            CModelPoint targeted = new CModelPoint(_P);
            CPlane plane = GetOrthogonalPlaneToTargetedPlane(targeted);
            double offset = GetTargetOffsetFromPlane(plane, targeted);
            return Math.Abs(offset) < Math.Max(MAX_DEVIATION, _P.Dist / 10000d);
        }

        /// <summary>
        /// Normalises both angles, then asks the sensor's current direction for the equivalent
        /// direction in the face nearest to it, so successive targets keep the face closest to
        /// where the sensor points.
        /// </summary>
        private void SetTarget(double p_Hz, double p_V)
        {
            p_Hz = CAngle.NormalAbsolute(p_Hz);
            p_V = CAngle.NormalAbsolute(p_V);
            _Logger.Debug(string.Format("set new target: hz={0:e} v={1:e}", p_Hz, p_V));
            _Target = _Sensor.SensorData.SensorDirection.GetInNearestFace(new CSensorDirection(p_Hz, p_V, p_Hz, p_V, 5));
            _Logger.Debug(string.Format("new target: hz={0:e} v={1:e}", _Target.Hz, _Target.V));
        }

        private void SetTarget(CSensorPoint p_SensorPoint)
        {
            SetTarget(p_SensorPoint.Hz, p_SensorPoint.V);
        }

        /// <summary>
        /// Stores the sample in face one so stored angles compare whatever face they were measured
        /// in; the same object becomes both _P and the newest sample.
        /// </summary>
        internal void AddSamplePoint(CSensorPoint p_Point)
        {
            _Logger.Debug(string.Format("measured sample point: {0}", p_Point));
            CSensorPoint faceOnePoint = p_Point.GetInFaceOne();
            _P = faceOnePoint;
            _SamplePoints.Add(faceOnePoint);
        }

        /// <summary>
        /// Records the measurement, then takes it into the projection's 2D coordinates and back
        /// onto the surface; the vector from that surface point to _TargetProjectionPoint is the
        /// error read by CalculateProjectionTarget and IsProjectedPointFound.
        /// </summary>
        internal void ProcessProjectionMeasurement(CSensorPoint p_Point)
        {
            AddSamplePoint(p_Point);
            CProjection projection = _Projection;
            _ProjectionSnsPoint = p_Point;
            _ProjectionIterationPoint = new CModelPoint(p_Point, _CurrentSensorLocation);
            _ProjectionIterationPoint2D = _ProjectionIterationPoint.ToPoint2D(projection);
            _ProjectionIterationPointOnSurface = projection.GetPoint3D(_ProjectionIterationPoint2D);
            CPoint2D target2D = _TargetProjectionPoint.ToPoint2D(_Projection);
            target2D.GetDistance(_ProjectionIterationPoint2D);
            _ProjectionIterationError = new CVector(_ProjectionIterationPointOnSurface, _TargetProjectionPoint);
        }

        /// <summary>
        /// Stops on convergence, a stalled zenith angle, the iteration limit or a growing distance
        /// from _P1; HorDistEqual reads _P, so a sample must exist first.
        /// </summary>
        internal bool IsPlumbingIterationFinished()
        {
            return HorDistEqual() || VertAnglesEqual() || MaxIterationsReached() || HorDistIncreasing();
        }

        /// <summary>
        /// Stops when the offset is reached, the horizontal angle stops changing, the limit is hit,
        /// or the residual against the wanted range grows.
        /// </summary>
        internal bool IsHorIterationFinished()
        {
            return HorDistEqual() || HorAnglesEqual() || MaxIterationsReached() || HorDeltaIncreasing();
        }

        internal bool IsWallSlopeAcceptable()
        {
            return IsPlaneSlopeAcceptable(SlopeThresholdMin);
        }

        /// <summary>
        /// The slope is compared with π/2; a value within p_SlopeThresholdMin of π/2 is
        /// unacceptable, and NaN counts as acceptable.
        /// </summary>
        internal bool IsPlaneSlopeAcceptable(double p_SlopeThresholdMin)
        {
            bool acceptable = true;
            double slope = GetPlaneSlope();
            if (!double.IsNaN(slope))
            {
                acceptable = Math.Abs(Math.PI / 2 - slope) > p_SlopeThresholdMin;
            }
            return acceptable;
        }

        /// <summary>
        /// Never finished before the first measurement; afterwards it also stops when the plane
        /// through recent points fails the slope test.
        /// </summary>
        internal bool IsVertIterationFinished()
        {
            return _P != null && (VertDistEqual() || VertAnglesEqual() || !IsWallSlopeAcceptable() || MaxIterationsReached());
        }

        internal bool IsIterationFinished()
        {
            return DistEqual() || MaxIterationsReached();
        }

        private bool MaxIterationsReached()
        {
            return IterationCount >= MaxIterations;
        }

        /// <summary>
        /// Without scan spacing the tolerance is the larger of MAX_DEVIATION and distance/10000; in
        /// speed-scan mode any measurement is accepted; otherwise the tolerance is a fifth of the
        /// spacing capped at 0.005, so a spacing of 0.01 gives 0.002.
        /// </summary>
        internal bool IsProjectedPointFound()
        {
            if (_SurfaceScanSpacing < 1e-05)
            {
                return _ProjectionIterationError.Length <= Math.Max(MAX_DEVIATION, _ProjectionSnsPoint.Dist / 10000d);
            }
            return _SurfaceSpeedScan || _ProjectionIterationError.Length <= Math.Min(_SurfaceScanSpacing / 5d, 0.005);
        }

        /// <summary>
        /// Scanning with a spacing caps the search at 5 iterations; otherwise the limit comes from
        /// the system settings.
        /// </summary>
        private int GetMaxIterationCount()
        {
            if (_SurfaceScanSpacing > 1e-05)
            {
                return 5;
            }
            return CConfiguration.Instance.SystemSettings.PointfinderMaxIterations;
        }

        /// <summary>
        /// Compares magnitudes only, so a point at the wanted distance on either side of _P1
        /// passes.
        /// </summary>
        internal bool HorDistEqual()
        {
            double horDist = _P1.GetHorDist(_P);
            double diff = Math.Abs(_HorDelta) - Math.Abs(horDist);
            return Math.Abs(diff) < Math.Max(MAX_DEVIATION, _P1.Dist / 10000d);
        }

        /// <summary>
        /// Signed comparison: the vertical offset from _P1 must also match _VertDelta in direction.
        /// </summary>
        internal bool VertDistEqual()
        {
            double vertDist = _P1.GetVertDist(_P);
            double diff = _VertDelta - vertDist;
            return Math.Abs(diff) < Math.Max(MAX_DEVIATION, _P1.Dist / 10000d);
        }

        /// <summary>
        /// With fewer than two samples the delta stays 2π and the test fails; otherwise the
        /// normalised change in horizontal angle between the two newest samples is compared with
        /// ANGLE_TOLERANCE.
        /// </summary>
        internal bool HorAnglesEqual()
        {
            double delta = 2 * Math.PI;
            int count = _SamplePoints.Count;
            if (count >= 2)
            {
                delta = CAngle.NormalRelative(_SamplePoints[count - 1].Hz - _SamplePoints[count - 2].Hz);
            }
            return Math.Abs(delta) < ANGLE_TOLERANCE;
        }

        /// <summary>
        /// Same test on the zenith angle.
        /// </summary>
        internal bool VertAnglesEqual()
        {
            double delta = 2 * Math.PI;
            int count = _SamplePoints.Count;
            if (count >= 2)
            {
                delta = CAngle.NormalRelative(_SamplePoints[count - 1].V - _SamplePoints[count - 2].V);
            }
            return Math.Abs(delta) < ANGLE_TOLERANCE;
        }

        /// <summary>
        /// True when each step between successive samples is shorter than the step before, over a
        /// window that starts p_NoOfSamples steps before the newest. Example: 6 samples,
        /// p_NoOfSamples 2 and p_SkippedSamples 0 compare step 2→3 with 3→4, then 3→4 with 4→5.
        /// When the start index is not above p_SkippedSamples the loop does not run and the result
        /// is true.
        /// </summary>
        internal bool HorDistDecreasing(int p_NoOfSamples, int p_SkippedSamples)
        {
            bool decreasing = true;
            for (int i = _SamplePoints.Count - 2 - p_NoOfSamples; i > p_SkippedSamples && i < _SamplePoints.Count - 2 && decreasing; i++)
            {
                double previousDist = _SamplePoints[i].GetHorDist(_SamplePoints[i + 1]);
                double nextDist = _SamplePoints[i + 1].GetHorDist(_SamplePoints[i + 2]);
                decreasing = nextDist < previousDist;
            }
            return decreasing;
        }

        /// <summary>
        /// Needs more than three samples; true when the newest sample lies more than 0.01 farther
        /// from _P1 horizontally than the sample before it.
        /// </summary>
        private bool HorDistIncreasing()
        {
            bool increasing = false;
            int count = IterationCount;
            if (count > 3)
            {
                double lastDist = _SamplePoints[count - 1].GetHorDist(_P1);
                double previousDist = _SamplePoints[count - 2].GetHorDist(_P1);
                increasing = previousDist + 0.01 < lastDist;
            }
            return increasing;
        }

        /// <summary>
        /// Works like HorDistDecreasing, using absolute vertical differences between successive
        /// samples.
        /// </summary>
        internal bool VertDistDecreasing(int p_NoOfSamples, int p_SkippedSamples)
        {
            bool decreasing = true;
            for (int i = _SamplePoints.Count - 2 - p_NoOfSamples; i > p_SkippedSamples && i < _SamplePoints.Count - 2 && decreasing; i++)
            {
                double previousDist = Math.Abs(_SamplePoints[i].GetVertDist(_SamplePoints[i + 1]));
                double nextDist = Math.Abs(_SamplePoints[i + 1].GetVertDist(_SamplePoints[i + 2]));
                decreasing = nextDist < previousDist;
            }
            return decreasing;
        }

        /// <summary>
        /// The residual is the wanted range, _P1's horizontal distance plus _HorDelta, minus a
        /// sample's range; true after more than three samples when the newest residual exceeds the
        /// previous one by more than 0.01.
        /// </summary>
        internal bool HorDeltaIncreasing()
        {
            bool increasing = false;
            int count = IterationCount;
            if (_SamplePoints.Count > 3)
            {
                double lastDelta = _P1.GetHorDist() + _HorDelta - _SamplePoints[count - 1].GetHorDist();
                double previousDelta = _P1.GetHorDist() + _HorDelta - _SamplePoints[count - 2].GetHorDist();
                increasing = Math.Abs(lastDelta) > Math.Abs(previousDelta) + 0.01;
            }
            return increasing;
        }

        /// <summary>
        /// Same test against the wanted height, _P1's vertical distance plus _VertDelta.
        /// </summary>
        internal bool VertDeltaIncreasing()
        {
            bool increasing = false;
            int count = IterationCount;
            if (_SamplePoints.Count > 3)
            {
                double lastDelta = _P1.GetVertDist() + _VertDelta - _SamplePoints[count - 1].GetVertDist();
                double previousDelta = _P1.GetVertDist() + _VertDelta - _SamplePoints[count - 2].GetVertDist();
                increasing = Math.Abs(lastDelta) > Math.Abs(previousDelta) + 0.01;
            }
            return increasing;
        }

        /// <summary>
        /// Passes the latest sample to the client waiting on the current command.
        /// </summary>
        internal void AssignPlumbingPoint()
        {
            SyncObject syncObj = GetCurrentCommandContext().GetClientSyncObj();
            syncObj.SetResult(_P);
        }

        internal void AssignTargetPoint()
        {
            SyncObject syncObj = GetCurrentCommandContext().GetClientSyncObj();
            syncObj.SetResult(_P);
        }

        /// <summary>
        /// Returns the measurement of the last projection step as passed in, not its face-one copy.
        /// </summary>
        internal void AssignProjectionPoint()
        {
            SyncObject syncObj = GetCurrentCommandContext().GetClientSyncObj();
            syncObj.SetResult(_ProjectionSnsPoint);
        }

        /// <summary>
        /// Hands a user-cancel result to the waiting client in place of a point.
        /// </summary>
        internal void AssignCancellationResult()
        {
            SyncObject syncObj = GetCurrentCommandContext().GetClientSyncObj();
            syncObj.SetResult(new CResultUserCancel());
        }

        /// <summary>
        /// Resets state for a plumbing search; _P1 and _P2 are kept.
        /// </summary>
        internal void ClearFindPlumbingPoint()
        {
            _P = null;
            _Target = null;
            ClearSamplePoints();
        }

        /// <summary>
        /// A given second point becomes the first sample and _P, so the next Calculate call skips
        /// its first-step branch; otherwise _P is cleared. With p_RetainActualHz false, _ActualHz
        /// becomes NaN and vertical searches aim along _P1.Hz.
        /// </summary>
        internal void ClearFindTargetPoint(CSensorPoint p_SecondPoint, bool p_RetainActualHz)
        {
            _Target = null;
            if (!p_RetainActualHz)
            {
                _ActualHz = double.NaN;
            }
            ClearSamplePoints();
            if (p_SecondPoint != null)
            {
                AddSamplePoint(p_SecondPoint);
                return;
            }
            _P = null;
        }

        /// <summary>
        /// Keeps _P, which CalculateTargetPointToLine and DistEqual read as the point to correct.
        /// </summary>
        internal void ClearFindPointToLine()
        {
            _Target = null;
            ClearSamplePoints();
        }

        /// <summary>
        /// Clearing the error makes the next CalculateProjectionTarget aim straight at
        /// _TargetProjectionPoint.
        /// </summary>
        internal void ClearFindProjectionPoint()
        {
            _P = null;
            _Target = null;
            ClearSamplePoints();
            _ProjectionIterationError = null;
        }

        internal void ClearSamplePoints()
        {
            _SamplePoints.Clear();
        }
    }
}
