/*
 * Exposes the room-scan engine as an asynchronous subsystem. Each public command copies its
 * arguments into the shared CRoomScanEngineImplementation, then queues a command object through
 * the base Execute and returns a SyncObject the caller can wait on. The implementation is built
 * only in InitInstance, so every command method needs InitInstance to have run first. Room and
 * surface scans write to the same implementation fields, and each start method clears the builder
 * the other kind of scan uses. When the state machine calls NotifyScanFinished, ScanCompleting is
 * raised to subscribers.
 */
using log4net;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Sensor.SystemInterface;
using CyleNor.GeoModel.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Targeting.RoomScanEngine
{
    /// <summary>
    /// Signature for ScanCompleting; the sender is the interface whose scan finished.
    /// </summary>
    public delegate void ScanCompletingHandler(CRoomScanEngineInterface p_Sender);

    /// <summary>
    /// Subsystem RoomScanEngine
    /// </summary>
    public class CRoomScanEngineInterface : Subsystem
    {
        #region Events
        /// <summary>
        /// Raised by NotifyScanFinished; the cleanup handlers of CStateProcessing call it just
        /// before returning the machine to CStateReady.
        /// </summary>
        public event ScanCompletingHandler ScanCompleting;
        #endregion

        #region Fields
        /// <summary>
        /// Keep a reference to the Sensor Interface for outside class use
        /// </summary>
        private readonly CSensorInterface _Sensor;
        #endregion

        #region Constructor
        /// <summary>
        /// Construct the room scan engine interface with in argument the client id
        /// and the sensor to use
        /// </summary>
        public CRoomScanEngineInterface(string p_SubsystemID, CSensorInterface p_Sensor)
            : this(p_SubsystemID, string.Empty, p_Sensor)
        {
        }

        /// <summary>
        /// Passes an empty instance string to the base; the sensor is only stored here and is
        /// handed to the implementation in InitInstance.
        /// </summary>
        private CRoomScanEngineInterface(string p_SubsystemID, string p_InstanceInfo, CSensorInterface p_Sensor)
            : base(p_SubsystemID, p_InstanceInfo)
        {
            _Sensor = p_Sensor;
        }

        public override void ExitInstance()
        {
            base.ExitInstance();

            // Undoes the registration made in InitInstance, after the base has shut down.
            CExceptionManager.Instance.UnregisterTable(CInternalErrorMessageTable.Instance);
        }

        public override void InitInstance()
        {
            // Registered here and unregistered in ExitInstance, so the two calls must stay paired.
            CExceptionManager.Instance.RegisterTable(CInternalErrorMessageTable.Instance);

            // Created before base.InitInstance runs; every command method below casts
            // _Implementation to this type, so calling them before this point fails.
            _Implementation = new CRoomScanEngineImplementation(this, _Sensor);

            base.InitInstance();
        }
        #endregion

        /// <summary>
        /// Command to the Subsystem to start scanning of the "room" of room scan
        /// </summary>
        public SyncObject StartRoomScan(CMeasurementFile p_MeasurementFile, CScanBuilder p_ScanBuilder, CMeasurementFile.IsNotActivable p_IsNotActivable, CPlane p_Plane, CPoint p_StartPoint, double p_SampleDistance)
        {
            // Same as the overload below with a null end point, which is stored unchanged on the
            // implementation.
            return StartRoomScan(p_MeasurementFile, p_ScanBuilder, p_IsNotActivable, p_Plane, p_StartPoint, null, p_SampleDistance);
        }

        /// <summary>
        /// Command to the Subsystem to start scanning of the "room" of room scan
        /// </summary>
        public SyncObject StartRoomScan(CMeasurementFile p_MeasurementFile, CScanBuilder p_ScanBuilder, CMeasurementFile.IsNotActivable p_IsNotActivable, CPlane p_Plane, CPoint p_StartPoint, CPoint p_EndPoint, double p_SampleDistance)
        {
            // The start point is added to the measurement file and to the scan builder only when
            // it is missing, so starting again from the same point does not duplicate it; the
            // builder is searched by Id while the file is searched by the point itself.
            if (p_MeasurementFile.Measurements.Find(p_StartPoint) == null)
            {
                p_MeasurementFile.AddMeasurement(p_StartPoint, false, false);
            }

            if (p_ScanBuilder.Items.Find(p_StartPoint.Id) == null)
            {
                p_ScanBuilder.AddMeasurement(p_StartPoint);
            }

            // These fields are set before the command is queued, and CCommandStartRoomScan is
            // built on this same implementation object, so the scan reads the values written here.
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)_Implementation;
            implementation.MeasurementFile = p_MeasurementFile;
            implementation.CurrentSensorLocation = p_MeasurementFile.CurrentSensorLocation;
            implementation.ScanBuilder = p_ScanBuilder;
            // Cleared so a room scan does not carry over the builder of an earlier surface scan;
            // StartSurfaceScan clears ScanBuilder the same way.
            implementation.SurfaceScanBuilder = null;
            implementation.IsNotActivable = p_IsNotActivable;
            implementation.Plane = p_Plane;
            implementation.StartPoint = p_StartPoint;
            implementation.EndPoint = p_EndPoint;
            implementation.DesiredDistance = p_SampleDistance;
            // The current sensor location projected onto the scan plane.
            implementation.SensorOnPlane = p_Plane.GetPointProjection(p_MeasurementFile.CurrentSensorLocation.Location);

            return base.Execute(new CCommandStartRoomScan(_Implementation));
        }

        /// <summary>
        /// Command to the Subsystem to start scanning of the surface
        /// </summary>
        public SyncObject StartSurfaceScan(CMeasurementFile p_MeasurementFile, CProjectionSetOutBuilder p_SurfaceScanBuilder, CMeasurementFile.IsNotActivable p_IsNotActivable, CPointFinderInterface p_PointFinder, bool p_SpeedScan)
        {
            CRoomScanEngineImplementation implementation = (CRoomScanEngineImplementation)_Implementation;
            implementation.MeasurementFile = p_MeasurementFile;
            implementation.CurrentSensorLocation = p_MeasurementFile.CurrentSensorLocation;
            implementation.IsNotActivable = p_IsNotActivable;
            implementation.ScanBuilder = null;
            implementation.SurfaceScanBuilder = p_SurfaceScanBuilder;
            // The sample distance is the Dx spacing of the alignment's point cloud, e.g. a Dx of
            // 0.01 gives a DesiredDistance of 0.01; the cast throws if that point cloud is not a
            // CGrid.
            implementation.DesiredDistance = ((CGrid)p_SurfaceScanBuilder.Alignement.PointCloud).Dx;
            implementation.PointFinder = p_PointFinder;
            implementation.SurfaceSpeedScan = p_SpeedScan;

            return base.Execute(new CCommandStartSurfaceScan(_Implementation));
        }

        /// <summary>
        /// Command to the subsystem to stop the scanning
        /// </summary>
        public SyncObject StopScan()
        {
            // Stop and skip go on EAsyncCallQueue.QueueHigh, while the start and sample-distance
            // commands use the default queue of Execute.
            return base.Execute(new CCommandStopScan(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        /// <summary>
        /// Command to the subsystem to skip the current measurement
        /// </summary>
        public SyncObject SkipPoint()
        {
            return base.Execute(new CCommandSkipPoint(_Implementation), EAsyncCallQueue.QueueHigh);
        }

        /// <summary>
        /// Change the sample distance
        /// </summary>
        public SyncObject ChangeSampleDistance(double p_SampleDistance)
        {
            return base.Execute(new CCommandChangeSampleDistance(_Implementation, p_SampleDistance));
        }

        internal void NotifyScanFinished()
        {
            // With no subscriber nothing is raised.
            if (ScanCompleting != null)
            {
                ScanCompleting(this);
            }
        }
    }
}
