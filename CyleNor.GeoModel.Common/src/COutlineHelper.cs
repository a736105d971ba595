/*
 * Static helpers that treat a list of lines as one outline, either a chain or a ring, where lines
 * join when a start or end point of one equals a point of another. From that outline they derive
 * vertex order, planes, areas and lengths. Everything rests on GetNeighbourBorderLine, which finds
 * the single other line meeting a point and throws when there are two. GetLastLine walks to a free
 * end of a chain, GetEndPoint and GetStartPoint take the free points at its two ends, and
 * GetAllVertices walks from the start point to list the vertices in order. The area, outline,
 * plane and projection methods all work on that vertex order, and no state is kept between calls.
 */
namespace CyleNor.GeoModel.Common
{
    using System;
    using System.Collections.Generic;
    using CyleNor.Core.GeoMath;

    /// <summary>
    /// Helper class for calulating outline specific values from a given list of borderlines
    /// </summary>
    public static class COutlineHelper
    {
        #region Methods

        /// <param name="p_ExcludedNeighbour">The exlcuded neighbour can be null</param> 
        public static CLine GetNeighbourBorderLine(IList<CLine> p_BorderLines, CLine p_BoderLine, CLine p_ExcludedNeighbour)
        {
            // Looks on the start point side first. The end point side is tried only when nothing
            // is there or what is there is the excluded line, so for a line inside a chain this
            // gives the neighbour away from the excluded one.
            CLine result = GetNeighbourBorderLine(p_BorderLines, p_BoderLine, p_BoderLine.StartPoint);

            if (result == null || (p_ExcludedNeighbour != null && result.Equals(p_ExcludedNeighbour)))
            {
                result = GetNeighbourBorderLine(p_BorderLines, p_BoderLine, p_BoderLine.EndPoint);
                // Also covers a start side that had no neighbour: if the only neighbour is the
                // excluded line, the result is null. Equals is called on the excluded line because
                // result may be null here.
                if (p_ExcludedNeighbour != null && p_ExcludedNeighbour.Equals(result))
                {
                    result = null;
                }
            }

            return result;
        }

        public static CLine GetNeighbourBorderLine(IList<CLine> p_BorderLines, CLine p_BoderLine, CPoint p_ConnectionPoint)
        {
            CLine result = null;

            // Scans the whole list instead of stopping at the first hit, so a point met by two
            // other lines is found and rejected. The line itself is skipped, and a point no other
            // line touches gives null.
            foreach (var otherLine in p_BorderLines)
            {
                if (p_ConnectionPoint.Equals(otherLine.StartPoint) || p_ConnectionPoint.Equals(otherLine.EndPoint))
                {
                    if (!otherLine.Equals(p_BoderLine))
                    {
                        if (result != null)
                        {
                            // GetLastLine and CheckConsistency catch this; GetStartPoint,
                            // GetAllVertices and IsConnected let it pass to their callers.
                            throw new ArgumentException("Borderline has branches!");
                        }

                        result = otherLine;
                    }
                }
            }

            return result;
        }

        public static CPoint GetStartPoint(IList<CLine> p_BorderLines)
        {
            // Walks from the free point of the end line back through the chain, each step moving
            // connection to the far end of the current line. Example: lines p0-p1, p1-p2, p2-p3
            // with p2-p3 last in the list: connection goes p3, p2, p1, p0; no line meets p0, so p0
            // is returned.
            CLine lastLine = GetLastLine(p_BorderLines);
            CPoint connection = GetEndPoint(p_BorderLines);
            var lastLines = new List<CLine>();

            // When GetLastLine or GetEndPoint gives null, the loop is skipped and null is
            // returned.
            while (lastLine != null && connection != null)
            {
                lastLines.Add(lastLine);
                connection = connection.Equals(lastLine.EndPoint) ? lastLine.StartPoint : lastLine.EndPoint;
                lastLine = GetNeighbourBorderLine(p_BorderLines, lastLine, connection);

                // Polygon is open, start the calculations once again on the other point
                if (lastLines.Contains(lastLine))
                {
                    connection = null;
                    break;
                }
            }

            return connection;
        }

        public static CPoint GetEndPoint(IList<CLine> p_BorderLines)
        {
            // Returns the point of the end line that no other line meets. That is its start point
            // when its end point has a neighbour, otherwise its end point, which also covers a
            // single line with no neighbours.
            CLine lastLine = GetLastLine(p_BorderLines);
            if (lastLine != null)
            {
                CLine startLine = GetNeighbourBorderLine(p_BorderLines, lastLine, lastLine.StartPoint);
                CLine endLine = GetNeighbourBorderLine(p_BorderLines, lastLine, lastLine.EndPoint);

                if (startLine != null && endLine != null)
                {
                    // try once again
                    return null;
                }
                else if (endLine != null)
                {
                    return lastLine.StartPoint;
                }
                else
                {
                    return lastLine.EndPoint;
                }
            }

            return null;
        }

        public static CLine GetStartLine(IList<CLine> p_BorderLines)
        {
            // An empty list gives null here before GetStartPoint is asked.
            if (p_BorderLines.Count == 0)
            {
                return null;
            }

            CPoint point = GetStartPoint(p_BorderLines);

            // Find the line with the point
            foreach (CLine line in p_BorderLines)
            {
                // The first list line touching the start point is taken. When none matches, null
                // is returned and GetAllVertices falls back to the first list line.
                if (line.StartPoint.Equals(point) || line.EndPoint.Equals(point))
                {
                    return line;
                }
            }

            return null;
        }

        public static CLine GetLastLine(IList<CLine> p_BorderLines)
        {
            if (p_BorderLines.Count == 0)
            {
                return null;
            }

            try
            {
                // Starts at the list's last line. If it has no neighbour on one side, it is
                // returned as is.
                CLine lastLine = p_BorderLines[p_BorderLines.Count - 1];

                var lastLines = new List<CLine>();
                CLine startBranch = GetNeighbourBorderLine(p_BorderLines, lastLine, lastLine.StartPoint);
                CLine endBranch = GetNeighbourBorderLine(p_BorderLines, lastLine, lastLine.EndPoint);

                // startBranch is not updated inside the loop, so after the first check the walk
                // runs while endBranch is set. Example: list p0-p1, p2-p3, p1-p2: the last line
                // p1-p2 has neighbours on both sides, the walk moves to p2-p3, nothing lies beyond
                // it, and p2-p3 is returned.
                while (startBranch != null && endBranch != null)
                {
                    lastLines.Add(lastLine);

                    // Asks for the neighbour of endBranch other than the line just left, so the
                    // walk keeps going in one direction.
                    CLine nextEndBranch = GetNeighbourBorderLine(p_BorderLines, endBranch, lastLine);
                    lastLine = endBranch;
                    endBranch = nextEndBranch;

                    // Polygon is open
                    if (lastLines.Contains(lastLine))
                    {
                        lastLine = null;
                        break;
                    }
                }

                return lastLine;

            }
            catch
            {
                // A branch met anywhere on the walk throws in GetNeighbourBorderLine and ends up
                // as null here.
                return null;
            }
        }

        public static double GetMeanHeight(IList<CLine> p_BorderLines)
        {
            double sum = 0;
            foreach (CLine line in p_BorderLines)
            {
                // Only each line's start point is added, one height per line. An empty list gives
                // 0 divided by 0, which is NaN for a double.
                sum += line.StartPoint.ModelPoint.H;
            }

            return sum / p_BorderLines.Count;
        }

        /// <summary>
        /// The area must not be the best one!
        /// </summary>
        public static CPoint2D[] GetProjectedVertices(IList<CLine> p_BorderLines, ITransformation3DTo2D p_Projection)
        {
            // Vertices come in walking order from GetAllVertices, so the 2D polygon follows the
            // outline; each one is projected from its ModelPoint.
            CPoint[] points = GetAllVertices(p_BorderLines);
            var projectedPoints = new CPoint2D[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                projectedPoints[i] = p_Projection.Transform(points[i].ModelPoint);
            }

            return projectedPoints;
        }

        public static double GetSlopeArea(IList<CLine> p_BorderLines)
        {
            // The plane goes through the three vertices spanning the largest triangle. The
            // vertices are projected into it, so the area is measured in that tilted plane rather
            // than in the ground view.
            CPlane plane = GetSlopePlane(p_BorderLines);
            ITransformation3DTo2D projection = plane.GetProjection();
            CPoint2D[] projectedPoints = GetProjectedVertices(p_BorderLines, projection);
            var polygon = new CPolygon2D(projectedPoints);

            return polygon.GetPolygonArea();
        }

        public static double GetHorizontalArea(IList<CLine> p_BorderLines)
        {
            // Same polygon as GetSlopeArea, but projected with the shared ground view instead of a
            // fitted plane.
            ITransformation3DTo2D projection = CTransformationToGroundView.Default; // Normal ground view in xmat
            CPoint2D[] projectedPoints = GetProjectedVertices(p_BorderLines, projection);
            var polygon = new CPolygon2D(projectedPoints);

            return polygon.GetPolygonArea();
        }

        public static CPlane GetHorizontalPlane(IList<CLine> p_BorderLines)
        {
            double meanHeight = GetMeanHeight(p_BorderLines);
            return new CPlane(new CVector(0, 0, 1), -meanHeight);
        }

        public static double GetArea(IList<CLine> p_BorderLines, ITransformation3DTo2D p_Projection)
        {
            CPoint2D[] projectedPoints = GetProjectedVertices(p_BorderLines, p_Projection);

            // Math.Abs keeps the result non-negative whatever sign PolygonArea gives.
            return Math.Abs(CPolygon2D.PolygonArea(projectedPoints));
        }

        /// <summary>
        /// Gets all vertices of the borderlines in the correct order 
        /// Incorrect order means the polygon is intersected
        /// </summary>
        public static CPoint[] GetAllVertices(IList<CLine> p_BorderLines)
        {
            var vertices = new List<CPoint>();

            CLine startLine = GetStartLine(p_BorderLines);
            CPoint firstPoint;
            CPoint secondPoint;

            // A chain found from its free start point is walked from that end. When GetStartLine
            // finds no line, the first list line is used in its own stored direction.
            if (startLine != null)
            {
                firstPoint = GetStartPoint(p_BorderLines);
                secondPoint = startLine.StartPoint.Equals(firstPoint) ? startLine.EndPoint : startLine.StartPoint;
            }
            else
            {
                startLine = p_BorderLines[0];
                firstPoint = startLine.StartPoint;
                secondPoint = startLine.EndPoint;
            }

            vertices.Add(firstPoint);
            // Stops when the next point is already listed, which closes a ring without adding its
            // first point twice, or when no line meets the point at an open end. Example: ring
            // p0-p1, p1-p2, p2-p0 walked from p0-p1 gives p0, p1, p2; chain p0-p1, p1-p2, p2-p3
            // gives p0 to p3.
            while (!vertices.Contains(secondPoint))
            {
                vertices.Add(secondPoint);

                startLine = GetNeighbourBorderLine(p_BorderLines, startLine, secondPoint);

                if (startLine == null)
                {
                    break;
                }

                // Moves to the far end of the new line, whichever way round it is stored.
                secondPoint = secondPoint.Equals(startLine.StartPoint) ? startLine.EndPoint : startLine.StartPoint;
            }

            return vertices.ToArray();
        }

        public static CPoint[] GetFarestPoints(IList<CLine> p_BorderLines)
        {
            // Tries every triple of vertices, O(n³), keeping the one with the longest sum of slope
            // distances around the triangle. A tie keeps the first one found, and with fewer than
            // three vertices all three entries stay null.
            var vertices = new CPoint[3];
            double longestDistance = 0;

            CPoint[] points = GetAllVertices(p_BorderLines);

            int numPoints = points.Length;

            for (int first = 0; first < numPoints; first++)
            {
                for (int second = first + 1; second < numPoints; second++)
                {
                    for (int third = second + 1; third < numPoints; third++)
                    {
                        CPoint firstPoint = points[first];
                        CPoint secondPoint = points[second];
                        CPoint thirdPoint = points[third];

                        double distance = firstPoint.ModelPoint.GetSlopeDist(secondPoint.ModelPoint);
                        distance += secondPoint.ModelPoint.GetSlopeDist(thirdPoint.ModelPoint);
                        distance += thirdPoint.ModelPoint.GetSlopeDist(firstPoint.ModelPoint);

                        if (distance > longestDistance)
                        {
                            vertices[0] = firstPoint;
                            vertices[1] = secondPoint;
                            vertices[2] = thirdPoint;

                            longestDistance = distance;
                        }
                    }
                }
            }

            return vertices;
        }

        public static CPoint[] GetPointsWithGreatestSurface(IList<CLine> p_BorderLines)
        {
            double greatestSurface = 0;

            CPoint[] points = GetAllVertices(p_BorderLines);
            // Fewer than three vertices span no triangle, so null is returned and GetSlopePlane
            // catches the failure that follows.
            if (points.Length < 3)
            {
                return null;
            }

            var result = new CPoint[3];
            int numPoints = points.Length;

            for (int first = 0; first < numPoints; first++)
            {
                for (int second = first + 1; second < numPoints; second++)
                {
                    for (int third = second + 1; third < numPoints; third++)
                    {
                        // The length of the cross product of two edges from the first point is
                        // twice the triangle's area. If every triple has zero area, as for points
                        // on one line, none passes the strict comparison and the entries stay
                        // null.
                        double surface = CVector.CrossProduct(new CVector(points[first].ModelPoint, points[second].ModelPoint), new CVector(points[first].ModelPoint, points[third].ModelPoint)).Length;

                        if (surface > greatestSurface)
                        {
                            result[0] = points[first];
                            result[1] = points[second];
                            result[2] = points[third];

                            greatestSurface = surface;
                        }
                    }
                }
            }

            return result;
        }

        public static CPlane GetSlopePlane(IList<CLine> p_BorderLines)
        {
            try
            {
                var points = GetPointsWithGreatestSurface(p_BorderLines);
                // A null array or null entries from GetPointsWithGreatestSurface fail here and
                // fall to the catch.
                var triangle = new CTriangle(points[0].ModelPoint, points[1].ModelPoint, points[2].ModelPoint);

                return triangle.GetPlane();
            }
            catch
            {
                // Any failure gives the plane built from normal (0,0,1) and 0, the same default
                // GetProjection starts from.
                return new CPlane(new CVector(0, 0, 1), 0);
            }
        }

        public static double GetSlopeOutline(IList<CLine> p_BorderLines)
        {
            double area = 0;

            foreach (CLine line in p_BorderLines)
            {
                // The sum is a length: each line's slope distance is added once.
                area += line.GetSlopeDist();
            }

            return area;
        }

        public static double GetHorizontalOutline(IList<CLine> p_BorderLines)
        {
            double area = 0;

            foreach (CLine line in p_BorderLines)
            {
                // Same sum, using each line's horizontal length.
                area += line.GetHorDist();
            }

            return area;
        }

        public static double GetOutline(IList<CLine> p_BorderLines, ITransformation3DTo2D p_Projection)
        {
            CPoint2D[] projectedPoints = GetProjectedVertices(p_BorderLines, p_Projection);
            return Math.Abs(CPolygon2D.PolygonOutline(projectedPoints));
        }

        public static CProjection GetProjection(IList<CLine> p_BorderLines, CModelPoint p_SensorLocation, double p_MaxSlopeForGroundView)
        {
            CPlane p = new CPlane(new CVector(0, 0, 1), 0);
            // With zero or one line no plane is fitted and the default is kept. More lines use the
            // slope plane, which already falls back to the default plane itself on failure.
            if (p_BorderLines.Count > 1)
            {
                try
                {
                    p = GetSlopePlane(p_BorderLines);
                }
                catch
                {
                }
            }

            return new CProjection(p, p_SensorLocation, p_MaxSlopeForGroundView);
        }

        public static CProjection GetVerticalProjection(IList<CLine> p_BorderLines, CModelPoint p_SensorLocation)
        {
            return new CProjection(GetVerticalPlane(p_BorderLines), p_SensorLocation);
        }

        public static CPlane GetVerticalPlane(IList<CLine> p_BorderLines)
        {
            CLine line;
            // One line gives the plane directly. Otherwise only the first two list lines are
            // compared, and the horizontally longer one is used, the second on a tie.
            if (p_BorderLines.Count == 1)
            {
                line = p_BorderLines[0];
            }
            else
            {
                CLine line1 = p_BorderLines[0];
                CLine line2 = p_BorderLines[1];
                line = line1.GetHorDist() > line2.GetHorDist() ? line1 : line2;
            }

            var verticalPlaneVectorX = new CVector(line.StartPoint.ModelPoint, line.EndPoint.ModelPoint);
            // The second vector swaps the line's north and east differences, negates the east one
            // and sets the third component to 0. The plane then passes through the line's end
            // point.
            var verticalPlaneVectorY = new CVector(verticalPlaneVectorX.DeltaNorth, -verticalPlaneVectorX.DeltaEast, 0);

            return new CPlane(line.EndPoint.ModelPoint, verticalPlaneVectorY);
        }

        public static bool CheckConsistency(IList<CLine> p_BorderLines, bool p_IsClosed, CMeasurementCollection p_Measurements)
        {
            try
            {
                foreach (CLine line in p_BorderLines)
                {
                    // Every line must match by Id a measurement that exists and is not deleted,
                    // otherwise the outline fails at once.
                    CMeasurement measurement = p_Measurements.Find(line.Id);
                    if (measurement == null || measurement.Deleted)
                    {
                        return false;
                    }
                }

                // A ring has as many vertices as lines and a chain has one more; for example,
                // three lines give three or four. Any other count means the walk did not cover all
                // lines as one ring or chain.
                int vertexCount = GetAllVertices(p_BorderLines).Length;
                if (p_IsClosed)
                {
                    return vertexCount == p_BorderLines.Count;
                }

                return vertexCount == p_BorderLines.Count + 1;
            }
            catch
            {
                // Branches throw in GetNeighbourBorderLine and count as inconsistent here.
                return false;
            }
        }

        public static bool IsConnected(IList<CLine> p_BorderLines, CLine p_BorderLine, CLine p_CheckLine)
        {
            // Checks both directions from p_BorderLine because the check line may lie on either
            // side of it in a chain. A null line on either side gives false.
            return p_BorderLine != null
                && p_CheckLine != null
                && (IsConnected(p_BorderLines, p_BorderLine, p_CheckLine, false)
                || IsConnected(p_BorderLines, p_BorderLine, p_CheckLine, true));
        }

        private static bool IsConnected(IList<CLine> p_BorderLines, CLine p_BorderLine, CLine p_CheckLine, bool p_StartPointBranch)
        {
            var alreadyCheckedLines = new List<CLine>();

            // Start checking
            CLine currentLine = p_BorderLine;
            // currentBranch is the point where the walk leaves the current line. After each step
            // it moves to the far end of the new line.
            CPoint currentBranch = p_StartPointBranch ? p_BorderLine.StartPoint : p_BorderLine.EndPoint;
            // The walk ends at a chain end or when it comes back to a visited line in a ring.
            // Meeting the check line, including p_BorderLine itself, gives true.
            while (currentLine != null && !alreadyCheckedLines.Contains(currentLine))
            {
                if (currentLine.Equals(p_CheckLine))
                {
                    return true;
                }

                alreadyCheckedLines.Add(currentLine);

                currentLine = GetNeighbourBorderLine(p_BorderLines, currentLine, currentBranch);
                if (currentLine != null)
                {
                    currentBranch = currentBranch.Equals(currentLine.EndPoint) ? currentLine.StartPoint : currentLine.EndPoint;
                }
            }

            return false;
        }
        #endregion Methods
    }
}
