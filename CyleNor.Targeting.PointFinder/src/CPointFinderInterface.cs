using System;

using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.GeoMath;

namespace CyleNor.Targeting.PointFinder
{
    /// <summary>
    /// @ingroup cpp_Targeting_PointFinder
    /// @class CPointFinderInterface
    /// @image html punktsuche.png
    /// <para>CPointFinderInterface class implements the @ref designPointFinderInterface "PointFinder Subsystem Interface".
    /// @br @ref PointFinderSSI "Requirement Specification for the PointFinder Subsystem Interface"</para>
    /// </summary>
    public class CPointFinderInterface : Subsystem
    {
        /// <summary>
        /// @brief MIN_DELTA_ABS - minimum angle resolution, delta angles are rounded to this value
        /// @enum MIN_DELTA_ABS
        /// </summary>
        public const double MIN_DELTA_ABS = 0.01;

        #region public events
#pragma warning disable 1591
        private FindCompletingHandler _FindCompleting = null;
        public event FindCompletingHandler FindCompleting
        {
            add
            {
                FindCompletingHandler Old;
                FindCompletingHandler New;
                do
                {
                    Old = this._FindCompleting;
                    New = (FindCompletingHandler)Delegate.Combine(Old, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this._FindCompleting, New, Old) != Old);
            }
            remove
            {
                FindCompletingHandler Old;
                FindCompletingHandler New;
                do
                {
                    Old = this._FindCompleting;
                    New = (FindCompletingHandler)Delegate.Remove(Old, value);
                }
                while (System.Threading.Interlocked.CompareExchange(ref this._FindCompleting, New, Old) != Old);
            }
        }
#pragma warning restore 1591
        #endregion

        private readonly ISensor _Sensor;

        /// <summary>
        /// Gets the Sensor this PointFinder is based on.
        /// </summary>
        /// <value>The sensor.</value>
        public ISensor Sensor { get { return _Sensor; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CyleNor.Targeting.PointFinder.CPointFinderInterface"/> class.
        /// </summary>
        /// <param name="p_SubsystemId">subsystem id</param>
        /// <param name="p_Sensor">the sensor</param>
        public CPointFinderInterface(string p_SubsystemId, ISensor p_Sensor)
            : this(p_SubsystemId, String.Empty, p_Sensor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:CyleNor.Targeting.PointFinder.CPointFinderInterface"/> class.
        /// </summary>
        /// <param name="p_SubsystemId">subsystem id</param>
        /// <param name="p_InstanceInfo">instance description</param>
        /// <param name="p_Sensor">the sensor</param>
        private CPointFinderInterface(string p_SubsystemId, string p_InstanceInfo, ISensor p_Sensor)
            : base(p_SubsystemId, p_InstanceInfo)
        {
            _Sensor = p_Sensor;
        }

        /// <summary>
        /// Exits the instance.
        /// </summary>
        /// <seealso cref="M:CyleNor.Core.AsyncSubsystem.ObjectInstance.ExitInstance()"/>
        override public void ExitInstance()
        {
            base.ExitInstance();
            CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
        }

        /// <summary>
        /// Inits the instance.
        /// </summary>
        /// <seealso cref="M:CyleNor.Core.AsyncSubsystem.ObjectInstance.InitInstance()"/>
        override public void InitInstance()
        {
            CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);
            _Implementation = new CPointFinderImplementation(this, _Sensor);
            base.InitInstance();
        }

        /// <summary>
        /// @brief Find plumbing point.
        /// Find point with specified plumbing point @ref designPointFinderInterface "subsystem interface".
        /// @param p_PointToPlumb   point to plumb
        /// @param p_ExpectedPoint  find point in same height and direction (hz and v)
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindPlumbingPoint(CSensorPoint p_PointToPlumb, CSensorPoint p_ExpectedPoint)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            impl.P1 = p_PointToPlumb;
            impl.P2 = p_ExpectedPoint;       // used to calculate horizontal distance to p_BasePoint
            impl.HorDelta = 0.0;             // not used here
            impl.VertDelta = 0.0;            // not used here
            impl.SlopeThresholdMin = double.NaN;

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindPlumbingPoint(_Implementation));
        }

        /// <summary>
        /// @brief Find target point.
        /// Find target point with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_BasePoint 
        /// @param p_HorDelta 
        /// @param p_VertDelta 
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindTargetPoint(CSensorPoint p_Basepoint, double p_HorDelta, double p_VertDelta, double p_InitialHorOffset)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            if (Math.Abs(p_HorDelta) < 1e-05 && Math.Abs(p_VertDelta) < 1e-05)
            {
                 throw new System.ArgumentException("bad arguments: at least one delta must be non zero!");
            }

            impl.P = null;
            impl.P1 = p_Basepoint;
            impl.P2 = null;
            impl.HorDelta = p_HorDelta;
            impl.VertDelta = p_VertDelta;
            impl.ActualHz = Double.NaN;
            impl.StartV = Double.NaN;
            impl.InitialHorOffset = p_InitialHorOffset;
            impl.SlopeThresholdMin = CUnitConverter.GradToRad(30.0);

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindTargetPoint((StateMachineContext)_Implementation, Math.Abs(impl.HorDelta) < 1e-05));
        }

        /// <summary>
        /// Find target point, repects continuing on specific line while searching horizontally.
        /// Find target point with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_BasePoint  the base point
        /// @param p_SecondPoint  the second point
        /// @param p_HorDelta the horizontal panning (may be 0.0)
        /// @param p_VertDelta the vertical tilt (may be 0.0)
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindTargetPoint(CSensorPoint p_Basepoint, CSensorPoint p_SecondPoint, double p_HorDelta, double p_VertDelta, double p_InitialHorOffset)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            if (Math.Abs(p_HorDelta) < 1e-05 && Math.Abs(p_VertDelta) < 1e-05)
            {
                throw new System.ArgumentException("bad arguments: at least one delta must be non zero!");
            }

            impl.P = null;
            impl.P1 = p_Basepoint;
            impl.P2 = null;
            impl.HorDelta = p_HorDelta;
            impl.VertDelta = p_VertDelta;
            impl.ActualHz = Double.NaN;
            impl.StartV = Double.NaN;
            impl.InitialHorOffset = p_InitialHorOffset;
            impl.SlopeThresholdMin = CUnitConverter.GradToRad(30.0);

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindTargetPoint((StateMachineContext)_Implementation, p_SecondPoint, Math.Abs(impl.HorDelta) < 1e-05));
        }

        /// <summary>
        /// @brief Find sensor point which has a defined height offset to the reference point.
        /// @overload
        /// @param p_Basepoint      Reference point
        /// @param p_HorDelta       Horizontal difference in gon 
        /// @param p_VertDelta      Vertical difference in gon (height offset)
        /// @return                 Synchronization object
        /// </summary>
        public SyncObject FindTargetPoint(CSensorPoint p_Basepoint, double p_HorDelta, double p_VertDelta)
        {
            return FindTargetPoint(p_Basepoint, p_HorDelta, p_VertDelta, 0.2);
        }

        /// <summary>
        /// @brief Find target point.
        /// Find target point with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_Referencepoint 
        /// @param p_VertDelta 
        /// @param p_StartPoint 
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindVertTargetPoint(CSensorPoint p_Referencepoint, double p_VertDelta, CSensorPoint p_StartPoint)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;

            impl.P1 = p_Referencepoint;
            impl.P2 = null;
            impl.HorDelta = 0.0;          // not used here
            impl.VertDelta = p_VertDelta;
            impl.SlopeThresholdMin = CUnitConverter.GradToRad(10.0);
            CSensorPoint inFaceOne = p_StartPoint.GetInFaceOne();
            impl.ActualHz = inFaceOne.Hz;
            impl.StartV = inFaceOne.V;

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindTargetPoint((StateMachineContext)_Implementation, true));
        }

        /// <summary>
        /// @brief Find target point.
        /// Find target point with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_RefPoint1 
        /// @param p_RefPoint2 
        /// @param p_DistanceToParallel 
        /// @param p_NearestPoint 
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindTargetPoint(CSensorPoint p_RefPoint1, CSensorPoint p_RefPoint2, double p_DistanceToParallel, CSensorPoint p_NearestPoint)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            impl.P1 = p_RefPoint1;
            impl.P2 = p_RefPoint2;
            impl.P = p_NearestPoint;
            impl.DistanceToParallel = p_DistanceToParallel;
            impl.SlopeThresholdMin = Double.NaN;

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindTargetPointToLine(_Implementation));
        }

        /// <summary>
        /// @brief Find projection point.
        /// Find projection point with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_TargetProjectionPoint the target projection point
        /// @param p_Projection            the projection to be used
        /// @param p_SensorLocation        the sensor location
        /// @return
        /// Synchronization object
        /// </summary>
        public SyncObject FindProjectionPoint(CModelPoint p_TargetProjectionPoint, CProjection p_Projection, CSensorLocation p_SensorLocation)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            impl.TargetProjectionPoint = p_TargetProjectionPoint;
            impl.Projection = p_Projection;
            impl.CurrentSensorLocation = p_SensorLocation;
            impl.SurfaceScanSpacing = 0.0;
            impl.SlopeThresholdMin = double.NaN;

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindProjectionPoint(_Implementation));
        }

        /// <summary>
        /// @brief Find target point for surface scan.
        /// Find target point for surface scan with specified @ref designPointFinderInterface "subsystem interface".
        /// @param p_TargetProjectionPoint The target projection point.
        /// @param p_Projection The projection to be used.
        /// @param p_SensorLocation The sensor location.
        /// @param p_Spacing The surface spacing is equivalent to the nominal point interval. @br
        /// The distance to the surface must be in order to use the adjusted measurement width
        /// Instrument measures a line as quickly as possible while moving slowly forward over the surface,
        /// and compensates the angles changes caused by the terrain.
        /// Positioning and measuring are done in the same step.
        /// Compensator needs to be activated for this function.
        /// @param p_SpeedScan Flag to indicate the Speedscan mode. In speedscan mode,
        ///        emulated point-to-point measuring is started with the positioning
        ///        command so that the next action starts automatically.
        ///
        /// @return Synchronization object
        /// </summary>
        public SyncObject FindSurfaceScanPoint(CModelPoint p_TargetProjectionPoint, CProjection p_Projection, CSensorLocation p_SensorLocation, double p_Spacing, bool p_SpeedScan)
        {
            CPointFinderImplementation impl = (CPointFinderImplementation)_Implementation;
            impl.TargetProjectionPoint = p_TargetProjectionPoint;
            impl.Projection = p_Projection;
            impl.CurrentSensorLocation = p_SensorLocation;
            impl.SurfaceScanSpacing = p_Spacing;
            impl.SlopeThresholdMin = double.NaN;
            impl.SurfaceSpeedScan = p_SpeedScan;

            return Execute(new CyleNor.Targeting.PointFinder.CCommandFindProjectionPoint(_Implementation));
        }

        /// <summary>
        /// @brief Stop operation.
        /// Stop current operation with specified @ref designPointFinderInterface "subsystem interface".
        /// </summary>
        /// <returns>Synchronization Object</returns>
        public SyncObject StopFind()
        {
            return Execute(new CyleNor.Targeting.PointFinder.CCommandStop(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        internal void NotifyFindFinished()
        {
            FindCompletingHandler ev = _FindCompleting;
            if (ev != null)
            {
                ev(this);
            }
        }
    }
}
