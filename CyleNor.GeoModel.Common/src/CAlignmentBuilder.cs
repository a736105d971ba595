using System;
using System.Collections.Generic;
using CyleNor.Core.GeoMath;

namespace CyleNor.GeoModel.Common
{
    /// <summary>
    /// This class builds CGridAlignment instances.
    /// </summary>
    public class CAlignmentBuilder : CMeasurementBuilder
    {
        #region attributes
        private CPointCloud _PointCloud;
        private CProjectionSurface _ProjectionSurface;
        private bool _ForSurfaceScan;

        /// <summary>
        /// The user selects a line in the view, starting and ending at the two points defined here
        /// </summary>
        private CPoint2D _LineStartPoint;
        private CPoint2D _LineEndPoint;

        private double _Orientation;

        private CModelPoint _BasePoint = new CModelPoint();

        /// <summary>Incremental for each GridAlignement object</summary>
        private static int _GridAlignementBuilderCounter;
        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the point cloud that ist supposed to be aligned.
        /// </summary>
        public CPointCloud PointCloud
        {
            get { return _PointCloud; }
            set
            {
                _PointCloud = value;
                _LineStartPoint = null;
                _LineEndPoint = null;
            }

        }

        /// <summary>
        /// Gets or sets the orientation. The orientation is the angle between the model's X axis and the 
        /// Grid's X axis.
        /// </summary>
        public double Orientation
        {
            get { return _Orientation; }
            set
            {
                if (_LineStartPoint != null && _LineEndPoint != null) // store the line's orientation
                {
                    RotateLine(value);
                }

                _Orientation = value;
            }
        }

        /// <summary>
        /// Gets or sets the projection surface.
        /// </summary>
        public CProjectionSurface ProjectionSurface
        {
            get { return _ProjectionSurface; }
            set
            {
                _ProjectionSurface = value;
                _LineStartPoint = null;
                _LineEndPoint = null;
            }

        }

        /// <summary>
        /// Gets or sets the base point used to align the grid. It is considered a point of <see cref="ProjectionSurface" />. The other
        /// coordinates of the grid's rectangle are computed based on this point.
        /// </summary>
        public CModelPoint BasePoint
        {
            get { return _BasePoint; }
            set
            {
                _BasePoint = value;
                _LineStartPoint = null;
                _LineEndPoint = null;
            }
        }

        /// <summary>
        /// Gets or sets the 2D coordinates of the line's start point.
        /// </summary>
        public CPoint2D LineStartPoint
        {
            get { return _LineStartPoint; }
            set
            {
                _LineStartPoint = value;
                _LineEndPoint = null;
            }
        }

        /// <summary>
        /// Gets or sets the 2D coordinates of the line's end point.
        /// </summary>
        public CPoint2D LineEndPoint
        {
            get { return _LineEndPoint; }
            set
            {
                _LineEndPoint = value;
            }
        }

        public bool ForSurfaceScan
        {
            get { return _ForSurfaceScan; }
            set
            {
                _ForSurfaceScan = value;
            }
        }
        #endregion

        #region construction / destruction
        /// <summary>initializes a new instance of CAlignmentBuilder</summary>
        /// <param name="p_PointCloud">the point cloud to be aligned</param>
        public CAlignmentBuilder(CPointCloud p_PointCloud) : this(p_PointCloud, null, new CModelPoint(), 0.0)
        {
        }

        /// <summary>initializes a new instance of CAlignmentBuilder</summary>
        /// <param name="p_PointCloud">the point cloud to be aligned</param>
        /// <param name="p_ProjectionSurface">The projection surface on whick the grid gets projected</param>
        /// <param name="p_BasePoint">point used as a refernce for aligning the grid</param>
        /// <param name="p_Orientation">initial orientation ( radians )</param>
        public CAlignmentBuilder(CPointCloud p_PointCloud, CProjectionSurface p_ProjectionSurface, CModelPoint p_BasePoint, double p_Orientation)
            : base(DateTime.Now)
        {
            _PointCloud = p_PointCloud;
            _ProjectionSurface = p_ProjectionSurface;
            _BasePoint = p_BasePoint;
            _Orientation = p_Orientation;
        }
        #endregion

        #region overrides
        /// <summary>Refreshes all nested measurements, e.g. grids' projection surface.</summary>
        /// <param name="p_Measurements">List of measurements a parent belongs to (or null if the measurement is a root node itself)</param>
        public override void AdjustNestedMeasurements(CMeasurementCollection p_Measurements)
        {
            if (_ProjectionSurface != null)
            {
                CMeasurement l_Measurement = CMeasurement.FindInList(_ProjectionSurface.Id, p_Measurements);
                _ProjectionSurface = l_Measurement as CProjectionSurface;
            }
        }

        /// <summary>Sets the measurement type specific counter</summary>
        public override void SetTypeSpecificCounter(int p_Value)
        {
            _GridAlignementBuilderCounter = p_Value;
        }

        /// <summary>gets a new id for the current type</summary>
        protected override string GetTypeSpecificId()
        {
            return "_GAB_" + (++_GridAlignementBuilderCounter).ToString("0000");
        }

        public override CDimension2D GetDimension2D(ITransformation3DTo2D p_Transformation)
        {
            return null;
        }

        /// <summary>
        /// Is not implemented for grid builders
        /// </summary>
        /// <returns></returns>
        public override CDimension3D GetDimension()
        {
            return null;
        }

        public override bool IsInProjection(ITransformation3DTo2D p_Projection, CMeasurementCollection p_Measurements)
        {
            return true;
        }
        #endregion

        #region interface
        /// <summary>
        /// Specifies the sampling grid. This method is used when using a grid's geometrical dimensions is sufficient.
        /// </summary>
        /// <param name="p_Grid"></param>
        /// <param name="p_BasePoint"></param>
        public void SetSamplingGrid(CGrid p_Grid, CModelPoint p_BasePoint)
        {
            _PointCloud = p_Grid;
            _BasePoint = p_BasePoint;
        }

        /// <summary>Returns the dimension of the projection of the given surface</summary>
        /// <param name="p_Projection">the projection used</param>
        /// <param name="p_ReferenceDimension">optional dimension for the result (can be null)</param>
        /// <returns>TheProjected2DDimension of the vertices of ProjectionSurf or p_ReferenceDimension (if not null), based on p_Projection as CDimension2D</returns>
        public CDimension2D GetCloudDimension2D(ITransformation3DTo2D p_Projection, CDimension2D p_ReferenceDimension)
        {
            CPoint2D[] l_Vertices = _ProjectionSurface.GetAllVertices2D();
            CPoint2D l_BasePoint2D = _BasePoint.ToPoint2D(p_Projection);

            return _PointCloud.GetDimension2D(l_Vertices, p_ReferenceDimension, l_BasePoint2D, _Orientation);
        }

        /// <summary>
        /// Returns the points of the cloud that are conatained in the projection surface relative to the grid origin ( base point).
        /// </summary>
        /// <param name="p_ReferenceDimension">The reference dimension.</param>
        /// <returns>Will return no points if something goes wrong</returns>
        public CPoint2D[] GetPoints2D(CDimension2D p_ReferenceDimension)
        {
            try
            {
                CPoint2D[] l_Vertices = _ProjectionSurface.GetAllVertices2D();
                CPoint2D l_BasePoint2D = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
                CDimension2D l_Dimension = p_ReferenceDimension ?? (CPolygon2D.GetDimension(l_Vertices));
                if (_ForSurfaceScan)
                {
                    // for scans on surfaces we need the cloud as grid, otherwise triangular scanning patterns won't work.
                    CGrid grid = (CGrid) _PointCloud;
                    return grid.GetPoints2DInPolygon(l_Vertices, l_BasePoint2D, _Orientation);
                }
                return _PointCloud.GetPoints2D(l_Vertices, l_Dimension, l_BasePoint2D, _Orientation);
            }
            catch (Exception)
            {
                return new CPoint2D[0];
            }
        }

        public List<CImportedLine> GetLines2D()
        {
            try
            {
                CPoint2D[] l_Vertices = _ProjectionSurface.GetAllVertices2D();
                CPoint2D l_BasePoint2D = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);
                return _PointCloud.GetLines2D(l_Vertices, l_BasePoint2D, _Orientation);
            }
            catch (Exception)
            {
                return new List<CImportedLine>();
            }
        }

        public List<CImportedCircle> GetCircles2D()
        {
            try
            {
                CPoint2D[] l_Vertices = _ProjectionSurface.GetAllVertices2D();
                CPoint2D l_BasePoint2D = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);

                return _PointCloud.GetCircles2D(l_Vertices, l_BasePoint2D, _Orientation);
            }
            catch (Exception)
            {
                return new List<CImportedCircle>();
            }
        }

        /// <summary>
        /// Sets the base point acording the alignment and changes the origin of the cloud.
        /// </summary>
        /// <param name="p_NewPoint"></param>
        public void SetBasePoint(CPoint2D p_NewPoint)
        {
            CProjection l_Projection = _ProjectionSurface.Projection;
            CPoint2D l_OldBasePoint = _BasePoint.ToPoint2D(l_Projection);
            CPoint2D l_RotatedPoint = p_NewPoint.Rotate(l_OldBasePoint, -_Orientation);

            _PointCloud.MoveOrigin(l_RotatedPoint.X - l_OldBasePoint.X, l_RotatedPoint.Y - l_OldBasePoint.Y);
            _BasePoint = l_Projection.GetPoint3D(p_NewPoint);
        }
        #endregion

        #region construction / destruction
        /// <summary>Sets the static counter</summary>
        internal static void SetCounter(int p_Value)
        {
            _GridAlignementBuilderCounter = p_Value;
        }
        #endregion

        #region alignment
        /// <summary>
        /// Gets the distance of the alignement to a line on the surface
        /// </summary>
        /// <param name="p_Line">The line to which to measure the distance.</param>
        /// <returns></returns>
        public double GetDistanceToLine(CLine p_Line)
        {
            if (p_Line == null)
            {
                return Double.NaN;
            }

            CPoint2D l_ProjectedLineStartPoint = p_Line.StartPoint.ModelPoint.ToPoint2D(ProjectionSurface.Projection);
            CPoint2D l_ProjectedLineEndPoint = p_Line.EndPoint.ModelPoint.ToPoint2D(ProjectionSurface.Projection);
            CLine2D l_ProjectedLine2D = new CLine2D(l_ProjectedLineStartPoint, l_ProjectedLineEndPoint);
            CPoint2D l_ProjectedPoint = BasePoint.ToPoint2D(ProjectionSurface.Projection);

            return l_ProjectedLine2D.GetDistance(l_ProjectedPoint);
        }

        /// <summary>
        /// Gets the orthogonal intersection from the base point to a given 2D line.
        /// </summary>
        /// <param name="p_Line">The line to get the orthognal intersaction for</param>
        /// <returns></returns>
        public CPoint2D GetOrthoIntersectToBasePoint(CLine p_Line)
        {
            CPoint2D l_ProjectedLineStartPoint = p_Line.StartPoint.ModelPoint.ToPoint2D(_ProjectionSurface.Projection);
            CPoint2D l_ProjectedLineEndPoint = p_Line.EndPoint.ModelPoint.ToPoint2D(ProjectionSurface.Projection);
            CLine2D l_ProjectedLine2D = new CLine2D(l_ProjectedLineStartPoint, l_ProjectedLineEndPoint);
            CPoint2D l_ProjectedPoint = _BasePoint.ToPoint2D(_ProjectionSurface.Projection);

            CLine2D l_LineWithOrtoghonalPoint = l_ProjectedLine2D.GetOrthogonal(l_ProjectedPoint);

            return l_LineWithOrtoghonalPoint.IntersectionWith(l_ProjectedLine2D);
        }

        /// <summary>
        /// Helper method to move the cloud orthogonal to a given line using the given distance by
        /// moving the base point.
        /// </summary>
        /// <param name="p_MovingDistance">The moving distance. If negative it will move tpwards the line the opposit direction otherwise</param>
        /// <param name="p_Angle">The angle between the moving line and the line can be helpful if the moving line is defined through a point instead of an angle</param>
        /// <param name="p_XSign">Can be -1 or 1 to specify the X orienation of the moving line</param>
        /// <param name="p_YSign">Can be -1 or 1 to  specify theY orientation of the moving line</param>
        public void MoveCloudOrthoToLine(double p_MovingDistance, double p_Angle, double p_XSign, double p_YSign)
        {
            CProjection l_Projection = _ProjectionSurface.Projection;
            CPoint2D l_BasePoint2D = BasePoint.ToPoint2D(l_Projection);

            if (p_MovingDistance < 0)
            {
                l_BasePoint2D.X += p_XSign * (Math.Abs(Math.Sin(p_Angle) * p_MovingDistance));
                l_BasePoint2D.Y += p_YSign * (Math.Abs(Math.Cos(p_Angle) * p_MovingDistance));
            }
            else
            {
                l_BasePoint2D.X -= p_XSign * (Math.Abs(Math.Cos((Math.PI / 2) - p_Angle) * p_MovingDistance));
                l_BasePoint2D.Y -= p_YSign * (Math.Abs(Math.Sin((Math.PI / 2) - p_Angle) * p_MovingDistance));
            }

            BasePoint = l_Projection.GetPoint3D(l_BasePoint2D);
        }

        /// <summary>
        /// Moves the cloud's base point up by the given moving step.
        /// </summary>
        /// <param name="p_MovingStep">The moving step in model units</param>
        public void MoveUp(double p_MovingStep)
        {
            CPoint2D l_BasePoint2D = BasePoint.ToPoint2D(ProjectionSurface.Projection);

            l_BasePoint2D.Y += p_MovingStep;

            BasePoint = ProjectionSurface.Projection.GetPoint3D(l_BasePoint2D);
        }

        /// <summary>
        /// Moves the cloud's base point down by the given moving step.
        /// </summary>
        /// <param name="p_MovingStep">The moving step in model units</param>
        public void MoveDown(double p_MovingStep)
        {
            CPoint2D l_BasePoint2D = BasePoint.ToPoint2D(ProjectionSurface.Projection);

            l_BasePoint2D.Y -= p_MovingStep;

            BasePoint = ProjectionSurface.Projection.GetPoint3D(l_BasePoint2D);
        }

        /// <summary>
        /// Moves the cloud's base point to the right by the given moving step.
        /// </summary>
        /// <param name="p_MovingStep">The moving step in model units</param>
        public void MoveRight(double p_MovingStep)
        {
            CPoint2D l_BasePoint2D = BasePoint.ToPoint2D(ProjectionSurface.Projection);

            l_BasePoint2D.X += p_MovingStep;

            BasePoint = ProjectionSurface.Projection.GetPoint3D(l_BasePoint2D);
        }

        /// <summary>
        /// Moves the cloud's base point to the left by the given moving step.
        /// </summary>
        /// <param name="p_MovingStep">The moving step in model units</param>
        public void MoveLeft(double p_MovingStep)
        {
            CPoint2D l_BasePoint2D = BasePoint.ToPoint2D(ProjectionSurface.Projection);

            l_BasePoint2D.X -= p_MovingStep;

            BasePoint = ProjectionSurface.Projection.GetPoint3D(l_BasePoint2D);
        }

        /// <summary>
        /// Sets the cloud's orientation to zero.
        /// </summary>
        public void LevelGrid()
        {
            Orientation = 0;
        }

        public void AdjustToLine(CLine p_Line)
        {
            double l_LineAngleDifference = 0;

            double l_NewOrientation = p_Line.GetLineAngle(_ProjectionSurface.Projection);

            if (_LineStartPoint != null && _LineEndPoint != null)
            {
                l_LineAngleDifference = (_LineStartPoint.GetAngle(_LineEndPoint) - Orientation);
            }

            double l_Forward = CAngle.NormalRelative(l_NewOrientation - l_LineAngleDifference);
            double l_Reverse = CAngle.NormalRelative(l_Forward + Math.PI);

            double l_ForwardFromOrientation = Math.Abs(CAngle.NormalRelative(l_Forward - Orientation));
            double l_ReverseFromOrientation = Math.Abs(CAngle.NormalRelative(l_Reverse - Orientation));

            Orientation = (l_ForwardFromOrientation < l_ReverseFromOrientation) ? l_Forward : l_Reverse;
        }

        /// <summary>
        /// Sets the base point of the alignment to a mathching point..
        /// </summary>
        /// <param name="p_Point">The point to set the bas point to.</param>
        public void AdjustToPoint(CPoint p_Point)
        {
            BasePoint = p_Point.ModelPoint;
        }

        public CAlignment ToAlignement()
        {
            return new CAlignment(_ProjectionSurface, _PointCloud, _BasePoint, _Orientation);
        }

        /// <summary>
        /// Rotates the line to a new angle
        /// </summary>
        /// <param name="p_NewOrientation">The new orientation.</param>
        private void RotateLine(double p_NewOrientation)
        {
            CVector2D l_LineVector = new CVector2D(_LineStartPoint, _LineEndPoint);
            double l_Diff = (p_NewOrientation - _Orientation);

            l_LineVector.Rotate(l_Diff);

            _LineEndPoint = new CPoint2D(_LineStartPoint, l_LineVector);
        }
        #endregion
    }
}
