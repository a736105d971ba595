/*
 * Checks the geometry library's unit conversions, planes, projections, vectors, extents, polygons,
 * free stationing and sensor-to-model conversion against numbers worked out by hand. Each fact
 * builds its inputs from literals, calls the library once or a few times and compares the results
 * with Assert.Equal to a given number of decimal places. The facts share no state, so xUnit may
 * run them in any order. Model points are (East, North, H) and 2D points (X, Y); angles are in
 * radians.
 */
using System;
using CyleNor.Core.GeoMath;
using Xunit;

namespace CyleNor.Tests
{
    /// <summary>
    /// Rules of CyleNor.Core.GeoMath, with expected values worked out by hand.
    /// </summary>
    public class GeoMathTests
    {
        private const double Tol = 1e-9;

        #region unit conversion
        [Fact]
        public void Units_LengthsAnglesSlopesAreasAndVolumesConvertExactly()
        {
            // The last argument of Assert.Equal is the number of decimal places compared; 12 in is
            // 1 ft, and 1 ft is exactly 0.3048 m because an inch is defined as 25.4 mm.
            Assert.Equal(0.3048, CUnitConverter.InToMeter(12.0), 12);
            Assert.Equal(0.3048, CUnitConverter.FtToMeter(1.0), 12);
            Assert.Equal(0.9144, CUnitConverter.YdToMeter(1.0), 12);
            // 0.9144 m is one yard, that is three feet.
            Assert.Equal(3.0, CUnitConverter.MeterToFt(0.9144), 12);
            // 2.54 m divided by 0.0254 m per inch gives 100 in.
            Assert.Equal(100.0, CUnitConverter.MeterToIn(2.54), 12);
            Assert.Equal(1.0, CUnitConverter.MmToIn(25.4), 12);

            // GradToRad turns 180 into PI, while GonToRad needs 200 for the same half turn, so the
            // two take differently sized units.
            Assert.Equal(Math.PI, CUnitConverter.GradToRad(180.0), 12);
            Assert.Equal(Math.PI, CUnitConverter.GonToRad(200.0), 12);
            Assert.Equal(100.0, CUnitConverter.RadToGon(Math.PI / 2), 12);
            Assert.Equal(90.0, CUnitConverter.RadToGrad(Math.PI / 2), 12);

            // 45 degrees: rise = run
            Assert.Equal(100.0, CUnitConverter.RadToSlopePercent(Math.PI / 4), 9);
            // The slope in inches per foot is 12 times the tangent: at 45 degrees, tan is 1, so
            // the result is 12.
            Assert.Equal(12.0, CUnitConverter.RadToSlopeInToFt(Math.PI / 4), 9);
            // rise 1 over run 4
            Assert.Equal(4.0, CUnitConverter.RadToSlope1toN(Math.Atan(0.25)), 9);

            // 1 m2 = 1 / 0.3048^2 sq ft = 10.7639104...
            Assert.Equal(10.763910416709722, CUnitConverter.SqMeterToSqFt(1.0), 9);
            // 0.9144^3 m3 is one cubic yard
            Assert.Equal(1.0, CUnitConverter.CuMeterToCuYd(0.9144 * 0.9144 * 0.9144), 12);
            // 1 m3 holds 1000 L, so 2.5 m3 gives 2500.
            Assert.Equal(2500.0, CUnitConverter.CuMeterToLiter(2.5), 9);
        }
        #endregion

        #region plane
        [Fact]
        public void Plane_FromThreePointsOrAPointAndTheNormal_DistanceAndFootPoint()
        {
            // level plane at H = 1; the triangle's normal points up
            CTriangle triangle = new CTriangle(new CModelPoint(0, 0, 1), new CModelPoint(1, 0, 1), new CModelPoint(0, 1, 1));
            CPlane plane = triangle.GetPlane();

            // With the upward normal, GetDistance is signed: (5, 5, 4) lies 3 above H = 1, and
            // East and North play no part for a level plane.
            Assert.Equal(3.0, plane.GetDistance(new CModelPoint(5, 5, 4)), 9);
            // (-7, 3, -1) lies 2 below H = 1, so the sign turns negative.
            Assert.Equal(-2.0, plane.GetDistance(new CModelPoint(-7, 3, -1)), 9);
            Assert.True(plane.IsHorizontal);
            Assert.False(plane.IsVertical);

            // upright plane E + N = 0 through the origin; (1, 1, 5) is sqrt(2) away, its foot is (0, 0, 5)
            CPlane upright = new CPlane(CModelPoint.Origin, new CVector(1, 1, 0));

            // |1 + 1| / |(1, 1, 0)| = 2 / sqrt(2) = sqrt(2); the expected value shows the normal's
            // length is divided out.
            Assert.Equal(Math.Sqrt(2.0), upright.GetDistance(new CModelPoint(1, 1, 5)), 9);
            // The foot is the point moved back along the unit normal by its distance: (1, 1, 5) -
            // sqrt(2) * (1, 1, 0) / sqrt(2) = (0, 0, 5).
            CModelPoint foot = upright.GetPointProjection(new CModelPoint(1, 1, 5));
            Assert.Equal(0.0, foot.East, 9);
            Assert.Equal(0.0, foot.North, 9);
            Assert.Equal(5.0, foot.H, 9);
            Assert.True(upright.IsVertical);
        }

        [Fact]
        public void Plane_GreatestSurfaceOfSamples()
        {
            // (0.5, 0, 2) lies between two others; the greatest triangle spans the plane H = 2 + N (45 degrees)
            CModelPoint[] points =
            {
                new CModelPoint(0, 0, 2), new CModelPoint(0.5, 0, 2), new CModelPoint(4, 0, 2), new CModelPoint(0, 4, 6)
            };
            // The triangle (0, 0, 2), (4, 0, 2), (0, 4, 6) has the cross product (0, -16, 16),
            // area 8 sqrt(2); any triangle using (0.5, 0, 2) instead of (0, 0, 2) is smaller.
            CPlane plane = CPlane.PlaneOfGreatestSurface(points);

            // The normal (0, -1, 1) gives H - N = 2; (10, 1, 3) fits it, and East is free because
            // the normal has no East part.
            Assert.Equal(0.0, plane.GetDistance(new CModelPoint(10, 1, 3)), 9);
            // (0, 0, 3) gives H - N - 2 = 1, divided by sqrt(2) is sqrt(0.5); Abs leaves the
            // normal's sign open.
            Assert.Equal(Math.Sqrt(0.5), Math.Abs(plane.GetDistance(new CModelPoint(0, 0, 3))), 9);
            // Three points on one straight line span no triangle with area, so no plane comes
            // back.
            Assert.Null(CPlane.PlaneOfGreatestSurface(new[] { new CModelPoint(0, 0, 0), new CModelPoint(1, 1, 1), new CModelPoint(2, 2, 2) }));
        }

        [Fact]
        public void Plane_SlopeIsZenithAngleOfSteepestDescent()
        {
            // From the expected values, GetSlope is the zenith angle of the steepest direction
            // down within the plane: for a level plane that direction is horizontal, PI/2,
            // whichever way the normal points.
            Assert.Equal(Math.PI / 2, new CPlane(CModelPoint.Origin, new CVector(0, 0, 1)).GetSlope(), 9);
            Assert.Equal(Math.PI / 2, new CPlane(CModelPoint.Origin, new CVector(0, 0, -1)).GetSlope(), 9);
            // In N + H = 0 the steepest way down is (0, 1, -1), 135 degrees from the zenith.
            Assert.Equal(3 * Math.PI / 4, new CPlane(CModelPoint.Origin, new CVector(0, 1, 1)).GetSlope(), 9);
            // A vertical plane contains the straight-down direction, PI.
            Assert.Equal(Math.PI, new CPlane(CModelPoint.Origin, new CVector(1, 0, 0)).GetSlope(), 9);
        }

        [Fact]
        public void Plane_Intersections()
        {
            CPlane east1 = new CPlane(new CModelPoint(1, 0, 0), new CVector(1, 0, 0));
            CPlane north2 = new CPlane(new CModelPoint(0, 2, 0), new CVector(0, 1, 0));
            CPlane height3 = new CPlane(new CModelPoint(0, 0, 3), new CVector(0, 0, 1));
            // The planes E = 1, N = 2 and H = 3 meet in the single point (1, 2, 3).
            CModelPoint corner = east1.Intersection(north2, height3);
            Assert.Equal(1.0, corner.East, 9);
            Assert.Equal(2.0, corner.North, 9);
            Assert.Equal(3.0, corner.H, 9);
            // E = 1 and E = 5 are parallel, so the three planes share no point and the result is
            // null.
            Assert.Null(east1.Intersection(new CPlane(new CModelPoint(5, 0, 0), new CVector(1, 0, 0)), height3));

            // the line from (0, 0, 5) going down at 45 degrees meets H = 0 at E = 5
            CPlane ground = new CPlane(CModelPoint.Origin, new CVector(0, 0, 1));
            // From (0, 0, 5) along (1, 0, -1), the height reaches 0 after a step of 5, at E = 5.
            CModelPoint hit = ground.Intersection(new CModelPoint(0, 0, 5), new CVector(1, 0, -1), false);
            Assert.Equal(5.0, hit.East, 9);
            Assert.Equal(0.0, hit.H, 9);
            // going up, only the line backwards meets it
            Assert.Null(ground.Intersection(new CModelPoint(0, 0, 5), new CVector(1, 0, 1), false));
            // With the last argument true the line also counts backwards: a step of -5 along (1,
            // 0, 1) reaches H = 0 at E = -5.
            Assert.Equal(-5.0, ground.Intersection(new CModelPoint(0, 0, 5), new CVector(1, 0, 1), true).East, 9);
        }

        [Fact]
        public void Projection_OfATiltedPlaneKeepsDistancesAndGoesBackAndAnUprightPlaneIsShownAsTheSensorSeesIt()
        {
            // plane N + H = 0 (45 degrees) seen from above it; (2, 1, -1) and (-1, 3, -3) lie in it, sqrt(17) apart
            CProjection projection = new CProjection(new CPlane(CModelPoint.Origin, new CVector(0, 1, 1)), new CModelPoint(0, 5, 5));
            // 1 + (-1) = 0 and 3 + (-3) = 0, so both points lie in the plane N + H = 0.
            CModelPoint a = new CModelPoint(2, 1, -1);
            CModelPoint b = new CModelPoint(-1, 3, -3);
            CPoint2D a2 = projection.Transform(a);
            CPoint2D b2 = projection.Transform(b);

            // Their difference is (-3, 2, -2), 9 + 4 + 4 = 17; because both lie in the plane, the
            // 2D distance must equal this slope distance.
            Assert.Equal(a.GetSlopeDist(b), a2.GetDistance(b2), 9);
            // GetPoint3D undoes Transform for a point of the plane.
            CModelPoint back = projection.GetPoint3D(a2);
            Assert.Equal(2.0, back.East, 9);
            Assert.Equal(1.0, back.North, 9);
            Assert.Equal(-1.0, back.H, 9);

            // wall N = 0 seen from the north: east is on the viewer's left, the height goes up
            CProjection wall = new CProjection(new CPlane(CModelPoint.Origin, new CVector(0, 1, 0)), new CModelPoint(0, 5, 0));
            // Looking south from (0, 5, 0), East 3 appears 3 to the left, so X = -3, and the
            // height 2 becomes Y.
            CPoint2D point = wall.Transform(new CModelPoint(3, 0, 2));
            Assert.Equal(-3.0, point.X, 9);
            Assert.Equal(2.0, point.Y, 9);
        }
        #endregion

        #region vector angle
        [Fact]
        public void Vector_AngleAndCrossProduct()
        {
            CVector east = new CVector(1, 0, 0);
            CVector north = new CVector(0, 1, 0);

            // GetAngle is unsigned and between 0 and PI.
            Assert.Equal(Math.PI / 2, east.GetAngle(north), 12);
            Assert.Equal(Math.PI / 4, east.GetAngle(new CVector(1, 1, 0)), 12);
            // The length of (-2, 0, 0) does not change the angle, only its direction.
            Assert.Equal(Math.PI, east.GetAngle(new CVector(-2, 0, 0)), 12);

            // By the right-hand rule East × North is straight up.
            CVector up = CVector.CrossProduct(east, north);
            Assert.Equal(0.0, up.DeltaEast, 12);
            Assert.Equal(0.0, up.DeltaNorth, 12);
            Assert.Equal(1.0, up.DeltaH, 12);
            Assert.Equal(0.0, CVector.ScalarProduct(east, north), 12);
        }

        [Fact]
        public void Vector_AngleInPlaneIsCounterclockwiseAboutNormal()
        {
            CPlane ground = new CPlane(CModelPoint.Origin, new CVector(0, 0, 1));
            CVector east = new CVector(1, 0, 0);
            CVector north = new CVector(0, 1, 0);

            // Seen from the tip of the normal, East to North is a quarter turn counterclockwise.
            Assert.Equal(Math.PI / 2, ground.GetVectorAngle(east, north), 12);
            // North to East is a quarter turn clockwise, so the counterclockwise angle is a full
            // turn minus PI/2.
            Assert.Equal(3 * Math.PI / 2, ground.GetVectorAngle(north, east), 12);
            // the height part of a vector does not count
            Assert.Equal(Math.PI / 2, ground.GetVectorAngle(east, new CVector(0, 1, 7)), 12);
        }

        [Fact]
        public void Vector_RotatePointAndParallel()
        {
            CVector up = new CVector(0, 0, 2);
            // The axis (0, 0, 2) is turned about by direction only; (1, 0, 3) turned a quarter
            // counterclockwise becomes (0, 1, 3) and keeps its height.
            CModelPoint rotated = up.RotatePoint(new CModelPoint(1, 0, 3), Math.PI / 2);
            Assert.Equal(0.0, rotated.East, 12);
            Assert.Equal(1.0, rotated.North, 12);
            Assert.Equal(3.0, rotated.H, 12);
            // the angle GetAngle measures about the axis is the one RotatePoint turns by
            Assert.Equal(Math.PI / 2, up.GetAngle(CModelPoint.Origin, new CModelPoint(1, 0, 3), rotated), 12);

            // (-1, 0.01, 0) is about 0.01 rad off the line of (1, 0, 1)... of (1, 0, 0), within
            // the 0.02 tolerance, though it points the other way.
            Assert.True(CVector.AreParallel(new CVector(1, 0, 0), new CVector(-1, 0.01, 0), 0.02, false));
            // With the last flag true the same pair no longer counts as parallel, so the flag
            // decides whether opposite directions qualify.
            Assert.False(CVector.AreParallel(new CVector(1, 0, 0), new CVector(-1, 0.01, 0), 0.02, true));
        }
        #endregion

        #region dimension
        [Fact]
        public void Dimension2D_ExtentOfPoints()
        {
            // The box spans X 1..4 and Y -1..5, so width 3 and height 6.
            CDimension2D dimension = CPolygon2D.GetDimension(new[] { new CPoint2D(1, 2), new CPoint2D(4, -1), new CPoint2D(3, 5) });

            Assert.Equal(1.0, dimension.Left, 12);
            Assert.Equal(-1.0, dimension.Bottom, 12);
            Assert.Equal(3.0, dimension.Width, 12);
            Assert.Equal(6.0, dimension.Height, 12);
            Assert.Equal(4.0, dimension.Right, 12);
            Assert.Equal(5.0, dimension.Top, 12);
            // Contains includes the edge: (4, 5) is the top right corner.
            Assert.True(dimension.Contains(new CPoint2D(4, 5)));
            // X = 4.1 lies past Right = 4.
            Assert.False(dimension.Contains(new CPoint2D(4.1, 5)));
        }

        [Fact]
        public void Dimension2D_ExtendAndCenter()
        {
            // a positive amount moves the right/top side, a negative one the left/bottom side
            CDimension2D dimension = new CDimension2D(0, 0, 2, 2).Extend(-1, 3);
            // The first amount, -1, moves Left from 0 to -1, so the width grows from 2 to 3.
            Assert.Equal(-1.0, dimension.Left, 12);
            Assert.Equal(3.0, dimension.Width, 12);
            Assert.Equal(0.0, dimension.Bottom, 12);
            // The second amount, 3, moves Top from 2 to 5, so the height grows from 2 to 5.
            Assert.Equal(5.0, dimension.Height, 12);

            // centered on (1, 1), holding 0..4 x 0..2 gives -2..4 x 0..2
            CDimension2D centered = CDimension2D.CreateCenteredDimension(new CDimension2D(0, 0, 4, 2), new CPoint2D(1, 1));
            // To reach X = 4 from the center X = 1 needs a half width of 3, giving -2..4; Y = 1
            // already centers 0..2.
            Assert.Equal(-2.0, centered.Left, 12);
            Assert.Equal(6.0, centered.Width, 12);
            Assert.Equal(0.0, centered.Bottom, 12);
            Assert.Equal(2.0, centered.Height, 12);
            // No extent to hold gives no centered extent.
            Assert.Null(CDimension2D.CreateCenteredDimension(null, new CPoint2D(1, 1)));
        }

        [Fact]
        public void Dimension3D_UnionOfBoxes()
        {
            // Starting from null, the first += yields the added box, so a union can be built up in
            // a loop.
            CDimension3D dimension = null;
            dimension += new CDimension3D(0, 0, 0, 0, 0, 0);
            // The arguments are East, North, H, then their extents; the union of this point-like
            // box with the origin runs East 0..2, North -3..0, H 0..4.
            dimension += new CDimension3D(2, -3, 4, 0, 0, 0);

            Assert.Equal(0.0, dimension.East, 12);
            Assert.Equal(-3.0, dimension.North, 12);
            Assert.Equal(2.0, dimension.EastExtent, 12);
            Assert.Equal(3.0, dimension.NorthExtent, 12);
            CModelPoint center = dimension.Center;
            Assert.Equal(1.0, center.East, 12);
            Assert.Equal(-1.5, center.North, 12);
            // The center is the middle of each range, and H 0..4 gives 2.
            Assert.Equal(2.0, center.H, 12);
        }
        #endregion

        #region polygon
        [Fact]
        public void Polygon_AreaOutlineCenter()
        {
            CPoint2D[] square = { new CPoint2D(0, 0), new CPoint2D(2, 0), new CPoint2D(2, 2), new CPoint2D(0, 2) };
            // A counterclockwise square gives +4; the same corners in reverse order give -4, so
            // PolygonArea is signed.
            Assert.Equal(4.0, CPolygon2D.PolygonArea(square), 12);
            Assert.Equal(-4.0, CPolygon2D.PolygonArea(new[] { square[3], square[2], square[1], square[0] }), 12);
            // Four sides of 2 give the outline 8.
            Assert.Equal(8.0, CPolygon2D.PolygonOutline(square), 12);
            Assert.Equal(4.0, new CPolygon2D(square).GetPolygonArea(), 12);

            // the center of gravity of the triangle (0,0) (6,0) (0,3) is (2, 1)
            CPoint2D center = CPolygon2D.GetCenter(new[] { new CPoint2D(0, 0), new CPoint2D(6, 0), new CPoint2D(0, 3) });
            // For a triangle the center of gravity is the mean of its corners: (0 + 6 + 0) / 3 = 2
            // and (0 + 0 + 3) / 3 = 1.
            Assert.Equal(2.0, center.X, 12);
            Assert.Equal(1.0, center.Y, 12);
        }

        [Fact]
        public void Polygon_HatchLinesAreCutToTheInside()
        {
            // square 0..2 hatched horizontally 1 apart, centered at Y = 1: lines at Y = 0, 1, 2;
            // the one at Y = 1 runs from X = 0 to X = 2
            CPoint2D[] square = { new CPoint2D(0, 0), new CPoint2D(2, 0), new CPoint2D(2, 2), new CPoint2D(0, 2) };
            // The arguments are the extent to cover, the line direction (East) and the spacing 1.
            var lines = new CPolygon2D(square).GetHatchLines(new CDimension2D(0, 0, 2, 2), new CVector2D(1, 0), 1.0);

            CPoint2D[] middle = null;
            foreach (var line in lines)
            {
                // Every cut segment must stay within X 0..2, the square's width, up to 1e-9.
                Assert.InRange(Math.Min(line[0].X, line[1].X), -1e-9, 2 + 1e-9);
                Assert.InRange(Math.Max(line[0].X, line[1].X), -1e-9, 2 + 1e-9);
                // The line through Y = 1 crosses the middle of the square, so it is the one kept
                // for the length check.
                if (Math.Abs(line[0].Y - 1.0) < 1e-9)
                {
                    middle = line;
                }
            }
            Assert.NotNull(middle);
            Assert.Equal(2.0, Math.Abs(middle[1].X - middle[0].X), 9);
        }
        #endregion

        #region free station
        [Fact]
        public void FreeStation_ASecurePointMeasured10cmOffIsTheOnlyOutlier()
        {
            // The true sensor stands at (2, 3, 1.5), turned by 0.7.
            CSensorLocation sensor = new CSensorLocation(new CModelPoint(2, 3, 1.5), 0.7);
            CModelPoint[] securePoints = { new CModelPoint(8, 4, 2), new CModelPoint(3, 10, 0.5), new CModelPoint(-4, 5, 1), new CModelPoint(1, -5, 2.5) };
            CSensorPoint[] measured = new CSensorPoint[securePoints.Length];
            for (int i = 0; i < securePoints.Length; i++)
            {
                // Each secure point is turned into the reading this sensor would take, so these
                // readings fit the true location exactly.
                measured[i] = new CSensorPoint(securePoints[i], sensor);
            }
            // The second reading is taken at a point 0.1 m east of its secure point, ten times the
            // 0.01 tolerance passed below.
            measured[1] = new CSensorPoint(new CModelPoint(3.1, 10, 0.5), sensor);

            CSensorLocation location;
            ResidualT[] directions, distances, heights;
            Assert.Equal(EStationingResult.OneSolution,
                new CFreeStation().CalcFreeStation(securePoints, measured, 0.01, out location, out directions, out distances, out heights));
            for (int i = 0; i < securePoints.Length; i++)
            {
                // Only index 1 may be flagged, in the direction, distance or height residuals; the
                // other three points must fit.
                Assert.Equal(i == 1, directions[i].Outlier || distances[i].Outlier || heights[i].Outlier);
            }
            // Seen from (2, 3), the point (3, 10) lies mostly north, so a shift to the east
            // changes its direction and leaves a nonzero residual.
            Assert.NotEqual(0.0, directions[1].Value);
        }
        #endregion

        #region sensor point <-> model point
        [Fact]
        public void SensorPoint_ToModelPoint_HzFromNorthVFromZenith_AndBackThroughTheSensorLocation()
        {
            // Hz = PI/2 looks east; V = PI/3 from the zenith: horizontal 10 sin 60, height 10 cos 60
            CModelPoint point = new CModelPoint(new CSensorPoint(Math.PI / 2, Math.PI / 3, 10.0));
            // 10 sin 60 degrees = 5 sqrt(3), about 8.66 east; Hz = PI/2 puts nothing north.
            Assert.Equal(10.0 * Math.Sqrt(3.0) / 2.0, point.East, 9);
            Assert.Equal(0.0, point.North, 9);
            Assert.Equal(5.0, point.H, 9);

            // sensor at (100, 200, 50) turned by R = PI/2: Hz 0 in the sensor looks east
            CSensorLocation location = new CSensorLocation(new CModelPoint(100, 200, 50), Math.PI / 2);
            // Hz 0 turned by R = PI/2 looks east and V = PI/2 is level, so 10 m lands at (110,
            // 200, 50).
            point = new CModelPoint(new CSensorPoint(0.0, Math.PI / 2, 10.0), location);
            Assert.Equal(110.0, point.East, 9);
            Assert.Equal(200.0, point.North, 9);
            Assert.Equal(50.0, point.H, 9);

            CSensorPoint back = new CSensorPoint(new CModelPoint(103, 204, 50 + 5), location);
            // 3 east and 4 north of the sensor, 5 up: slope distance sqrt(50), V = 45 degrees
            Assert.Equal(Math.Sqrt(50.0), back.Dist, 9);
            Assert.Equal(Math.PI / 4, back.V, 9);
            // Atan2(3, 4) is the azimuth from north toward east; the expected Hz is that minus R,
            // brought into one turn by CAngle.NormalAbsolute.
            Assert.Equal(CAngle.NormalAbsolute(Math.Atan2(3, 4) - Math.PI / 2), back.Hz, 9);
        }

        [Fact]
        public void SensorDirection_Faces()
        {
            // face two (V > PI) seen in face one: Hz turned by PI, V mirrored at the zenith
            CSensorDirection faceTwo = new CSensorDirection(0.5, 2 * Math.PI - 1.0, 0.5, 2 * Math.PI - 1.0, 5);
            // V = 2 PI - 1 lies past PI, so in face one V becomes 1 and Hz turns by PI to 0.5 +
            // PI.
            CSensorDirection faceOne = faceTwo.GetInFaceOne();
            Assert.Equal(0.5 + Math.PI, faceOne.Hz, 12);
            Assert.Equal(1.0, faceOne.V, 12);

            // a target in face one is turned into the face the sensor is in
            CSensorDirection target = faceTwo.GetInNearestFace(new CSensorDirection(1.0, 1.2, 1.0, 1.2, 5));
            // The face-one target (1.0, 1.2) turned into face two becomes Hz 1 + PI and V 2 PI -
            // 1.2.
            Assert.Equal(1.0 + Math.PI, target.Hz, 12);
            Assert.Equal(2 * Math.PI - 1.2, target.V, 12);
            // A sensor already in face one leaves the target as it is.
            Assert.Equal(1.0, faceOne.GetInNearestFace(new CSensorDirection(1.0, 1.2, 1.0, 1.2, 5)).Hz, 12);
        }

        [Fact]
        public void UnfoldProjection_WallSeenFromTheSensor()
        {
            // wall foot from (0,0) to (10,0), sensor south of it: east runs to the right, Y is the height
            CUnfoldProjection projection = new CUnfoldProjection(new CModelPoint(0, 0, 0), new CModelPoint(10, 0, 0), new CModelPoint(5, -5, 1.5), 0.2, 0.5);
            // X runs along the wall foot from (0, 0) and Y is the height, so (3, 0.1, 2) gives (3,
            // 2).
            CPoint2D point = projection.Transform(new CModelPoint(3, 0.1, 2));
            Assert.Equal(3.0, point.X, 12);
            Assert.Equal(2.0, point.Y, 12);
            // 0.1 m off the wall is inside the 0.2 tolerance, 0.3 m is not.
            Assert.True(projection.IsInProjection(new CModelPoint(3, 0.1, 2)));
            Assert.False(projection.IsInProjection(new CModelPoint(3, 0.3, 2)));
            // 0.4 m past the end at E = 10 is inside the 0.5 tolerance, 0.6 m is not.
            Assert.True(projection.IsInProjection(new CModelPoint(10.4, 0, 2)));
            Assert.False(projection.IsInProjection(new CModelPoint(10.6, 0, 2)));

            // seen from the north, the same wall runs the other way
            CUnfoldProjection fromNorth = new CUnfoldProjection(new CModelPoint(0, 0, 0), new CModelPoint(10, 0, 0), new CModelPoint(5, 5, 1.5), 0.2, 0.5);
            // From the north side X is mirrored, so the same point gives -3.
            Assert.Equal(-3.0, fromNorth.Transform(new CModelPoint(3, 0.1, 2)).X, 12);
        }

        [Fact]
        public void ScanProjection_TiltedAreaIsUnfoldedAlongItsStrike()
        {
            // roof E + H = 0 (45 degrees, running north-south): 4 m apart along the ridge stay 4 m apart
            CScanProjection projection = new CScanProjection(new CPlane(CModelPoint.Origin, new CVector(1, 0, 1)), new CModelPoint(5, 2, 0),
                new CDimension3D(-3, 0, 0, 3, 4, 3), 0.05);
            // The normal (1, 0, 1) gives E + H = 0, a roof whose horizontal line runs north-south.
            CPoint2D a = projection.Transform(new CModelPoint(0, 0, 0));
            CPoint2D b = projection.Transform(new CModelPoint(0, 4, 0));
            CPoint2D c = projection.Transform(new CModelPoint(-3, 0, 3));

            // (0, 0, 0) and (0, 4, 0) lie on that horizontal line, 4 apart, and stay 4 apart.
            Assert.Equal(4.0, a.GetDistance(b), 9);
            // (-3, 0, 3) lies 3 higher than (0, 0, 0); Y grows by this height difference, not by
            // the slope length sqrt(18).
            Assert.Equal(3.0, c.Y - a.Y, 9);
        }
        #endregion
    }
}
