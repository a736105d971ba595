/*
 * Keeps one measurement file's metadata and its measurements in a current CMemento, alongside at
 * most one undo snapshot and one redo snapshot. Most editing methods lock the instance, often take
 * a snapshot with SetUndoPoint, use FindInCurrentMemento to swap the caller's objects for the
 * current memento's instances, add measurements or flag them Deleted, and finish with
 * NotifyModelChanged unless told to stay silent. NotifyModelChanged recomputes the derived file
 * type and the highest secure point number, refreshes the projection measurements and raises
 * ModelChanged. Sensor readings become model coordinates through a sensor location, which the
 * first two measured points establish and which later points, secure points and reference heights
 * reuse. Projection lists and the pre-save conversion of builders depend on the application id and
 * on the current sensor location.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using log4net;

namespace CyleNor.GeoModel.Common {
    /// <summary>
    /// Only one step back and one step forward are kept: SetUndoPoint overwrites the previous undo
    /// snapshot and drops the redo one, and Undoable and Redoable only report whether those two
    /// slots are filled.
    /// </summary>
    public class CMeasurementFile
    {
        /// <summary>
        /// Signature of ModelChanged handlers; NotifyModelChanged passes this file instance as the
        /// sender.
        /// </summary>
        public delegate void
            ModelChangedHandler(object p_Sender);

        /// <summary>
        /// Predicate passed unchanged to the memento's activation and selection calls, such as
        /// ActivateLast, ActivateNext and SelectMeasurement; this class never evaluates it itself.
        /// </summary>
        public delegate bool IsNotActivable (CMeasurement p_Measurement);

        /// <summary>
        /// Passed along with each measurement this class adds, through SetMeasurementFile or the
        /// collection's corrected-add methods, and pushed into every existing memento by the Name
        /// setter.
        /// </summary>
        private string _Name; //- ATTRIBUTE
        /// <summary>
        /// Optional override; when it is null or empty, DisplayName falls back to _Name.
        /// </summary>
        private string _DisplayName; //- ATTRIBUTE
        private string _Description; //- ATTRIBUTE
        private string _ApplicationId; //- ATTRIBUTE
        private string _ProjectName; //- ATTRIBUTE
        private string _SoftwareVersion; //- ATTRIBUTE
        /// <summary>
        /// Set to true by NotifyModelChanged, except while the last set-out builder has no targeted
        /// points; only the IsUnsaved setter can clear it.
        /// </summary>
        private bool _IsUnsaved; //- ATTRIBUTE
        /// <summary>
        /// Recomputed on each notification by UpdateBasicTypeAndLastSecurePointNumber; only a DISTO
        /// file can end up as Area or Volume.
        /// </summary>
        private EMeasurementFileType _BasicType; //- ATTRIBUTE
        /// <summary>
        /// Highest type-specific index seen on a live secure point. It only ever grows, because
        /// deleting a secure point or undoing never lowers it.
        /// </summary>
        private int _LastSecurePointNumber; //- ATTRIBUTE


        /// <summary>
        /// State that Measurements and the active-element properties read from; Undo and Redo swap
        /// this reference with one of the two snapshots.
        /// </summary>
        private CMemento _Memento; //- ATTRIBUTE
        /// <summary>
        /// Snapshot cloned by SetUndoPoint before a change; null means there is nothing to undo.
        /// </summary>
        private CMemento _UndoMemento; //- ATTRIBUTE
        /// <summary>
        /// State that the last Undo replaced; the next SetUndoPoint or Undo-free edit through
        /// SetUndoPoint discards it.
        /// </summary>
        private CMemento _RedoMemento; //- ATTRIBUTE

        /// <summary>
        /// Logger named after the GeoModel package; NotifyModelChanged writes the full ToString
        /// dump to it at debug level.
        /// </summary>
        private readonly ILog _Logger; //- ATTRIBUTE

        #region public properties

        /// <summary>
        /// A new value is handed through SetMeasurementFileName to the current memento and to the
        /// undo and redo snapshots when they exist, so the name stays the same whichever memento
        /// Undo or Redo brings back. Assigning the current value does nothing.
        /// </summary>
        public virtual string Name { //- PROPERTY
            get { return _Name; }
            set {
                if (_Name != value) {
                    _Name = value;
                    if (_Memento != null) {
                        _Memento.SetMeasurementFileName(_Name);
                    }
                    if (_RedoMemento != null)
                    {
                        _RedoMemento.SetMeasurementFileName(_Name);
                    }
                    if (_UndoMemento != null)
                    {
                        _UndoMemento.SetMeasurementFileName(_Name);
                    }
                }
            }
        }

        public virtual string DisplayName { //- PROPERTY
            get {
                // Example: with _DisplayName empty and _Name "Room1", the getter returns "Room1".
                return String.IsNullOrEmpty(_DisplayName) ? _Name : _DisplayName;
            }
            set { _DisplayName = value; }
        }

        public virtual string Description { //- PROPERTY
            get { return _Description; }
            set { _Description = value; }
        }

        public virtual string SoftwareVersion { //- PROPERTY
            get { return _SoftwareVersion; }
            set { _SoftwareVersion = value; }
        }

        public virtual string ApplicationId { //- PROPERTY
            get { return _ApplicationId; }
            set { _ApplicationId = value; }
        }

        public virtual EMeasurementFileType BasicType //- PROPERTY
        {
            get { return _BasicType; }
            set { _BasicType = value; }
        }

        public virtual string ProjectName { //- PROPERTY
            get { return _ProjectName; }
            set { _ProjectName = value; }
        }

        public virtual bool IsUnsaved { //- PROPERTY
            get { return _IsUnsaved; }
            set { _IsUnsaved = value; }
        }
        /// <summary>
        /// The getter returns a shared empty collection when there is no memento. The setter has no
        /// such guard and writes straight into the current memento.
        /// </summary>
        public virtual CMeasurementCollection Measurements
        {
            get {
                if(_Memento != null) {
                    return _Memento.Measurements;
                }
                return CMemento.EmptyCollection;
            }
            set { _Memento.Measurements = value; }
        }

        /// <summary>
        /// To be used from within the CMeasurementCollection class only for saving/loading meaning reduced measurement collection without projection measurements. 
        /// </summary>
        [XmlElement(ElementName = "Measurements"), Browsable(false)] //- PROPERTY
        protected virtual IList<CMeasurement> PersistentMeasurements {
            // Gives the serializer the live collection as a list. On loading, the setter wraps the
            // given list in a new CMeasurementCollection and installs it in the current memento.
            get {
                return Measurements;
            }
            set {
                Measurements = new CMeasurementCollection(value);
            }
        }

        /// <summary>
        /// Null until a location has been set. AddSensorMeasurement combines null here with the
        /// point count to decide whether the first two points still have to establish the location.
        /// </summary>
        public virtual CSensorLocation CurrentSensorLocation {
            get {
                return _Memento.SensorLocation;
            }
            set { _Memento.SensorLocation = value; }
        }


        /// <summary>
        /// True as long as a snapshot from SetUndoPoint or Redo has not yet been used by Undo, and
        /// not cleared by ResetUndo or DeleteAllPoints.
        /// </summary>
        public virtual bool Undoable //- PROPERTY
        {
            get { return _UndoMemento != null; }
        }


        public virtual bool Redoable //- PROPERTY
        {
            get { return _RedoMemento != null; }
        }

        /// <summary>
        /// Only a file with application id PROJECTOR allows picking cloud points.
        /// </summary>
        public virtual bool IsCloudPointSelectable {
            get {
                return _ApplicationId == "PROJECTOR";
            }
        }

        /// <summary>
        /// True for ROOMSCAN, and for PROJECTOR only while no outline builder is found.
        /// DeleteSingleMeasurement checks it before removing points left unused by a deleted line.
        /// </summary>
        public virtual bool IsSinglePointAllowed {
            get {
                return _ApplicationId == "ROOMSCAN" 
                    || (_ApplicationId == "PROJECTOR" && GetFirstMeasurement<COutlineBuilder>()==null);
            }
        }
        public virtual int LastSecurePointNumber //- PROPERTY
        {
            get { return _LastSecurePointNumber; }
        }
        
        /// <summary>
        /// A file counts as empty only when it has no secure point and its RealMeasurementCount is
        /// zero; either one alone makes it non-empty.
        /// </summary>
        public virtual bool IsEmpty //- PROPERTY
	    {
            get {
                bool hasPoints = GetFirstMeasurement<CSecurePoint>() != null;
                bool hasMeasurements = (Measurements.RealMeasurementCount > 0);
	            return (!hasPoints && !hasMeasurements);
	        }
	    }
        /// <summary>
        /// The three getters below return null without a memento, but the setters write to the
        /// memento without a check.
        /// </summary>
        public virtual CMeasurement ActiveMeasurement //- PROPERTY
        {
            get
            {
                return (_Memento == null) ? null : _Memento.ActiveMeasurement;
            }
            set { _Memento.ActiveMeasurement = value; }
        }       
        public virtual CPoint ActivePoint //- PROPERTY
        {
            get { return (_Memento == null) ? null : _Memento.ActivePoint; }
            set { _Memento.ActivePoint = value; }
        }
        public virtual CMeasurement CurrentMeasurement //- PROPERTY
        {
            get { return (_Memento == null) ? null : _Memento.CurrentMeasurement; }
            set { _Memento.CurrentMeasurement = value; }
        }
        /// <summary>
        /// Projected view held by the current memento; NotifyModelChanged refreshes it through
        /// UpdateProjectionMeasurements before raising ModelChanged.
        /// </summary>
        public virtual CProjectedMeasurementCollection ProjectedMeasurements
        {
            get { return _Memento.ProjectedMeasurements; }
        }
        #endregion public properties

        #region Event raisers

        /// <summary>
        /// Raised last in NotifyModelChanged, after the unsaved flag, BasicType and projection
        /// measurements have been updated, so handlers read current values.
        /// </summary>
        public virtual event ModelChangedHandler ModelChanged;

        #endregion Event raisers
        #region Construction

        /// <summary>
        /// The parameterless form uses application id DISTO, the only id for which BasicType
        /// follows the content.
        /// </summary>
        public CMeasurementFile() : this("DISTO") // For serialization and common use.
        {
        }

        /// <summary>
        /// Creates an empty memento, which Measurements and the editing methods need.
        /// SoftwareVersion is read from the version of the executing assembly.
        /// </summary>
        public CMeasurementFile(string p_ApplicationId)
        {
            _Logger = LogManager.GetLogger(EPackages.GeoModel.ToString());
            _ApplicationId = p_ApplicationId;
            _SoftwareVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            _Memento = new CMemento();
        }
        #endregion construction

        #region Public

        /// <summary>
        /// Connects a snapped point to p_StartPoint, or to the last point in the collection when no
        /// start is given, and returns true only when a new line was created. If a line between the
        /// two points already exists, that line comes back through p_Line and nothing is added or
        /// snapshotted. A missing start or equal points give null and false. The snapped point
        /// itself is not added here, and the model is notified whenever a distinct start point
        /// exists, even if no line was added.
        /// </summary>
        public virtual bool AddSnappedPointWithLine(CPoint p_SnappedPoint, CPoint p_StartPoint, out CLine p_Line) {
            bool lineWasAdded = false;
            p_Line = null;
            CPoint startPoint = p_StartPoint ?? GetLastMeasurement<CPoint>();
            CPoint endPoint = p_SnappedPoint;
            if (startPoint != null && !startPoint.Equals(endPoint)) {
                p_Line = Measurements.GetLine(startPoint, endPoint, true);
                if (p_Line == null) {
                    lock (this) {
                        // Add undo point.
                        SetUndoPoint();
                    }
                    p_Line = new CLine(startPoint, endPoint);
                    p_Line.SetMeasurementFile(_Name);
                    Measurements.Add(p_Line);
                    lineWasAdded = true;
                }
                NotifyModelChanged();
            }
            return lineWasAdded;
        }
        /// <summary>
        /// Latest reference height in the collection, or null; it anchors the height of the first
        /// model point.
        /// </summary>
        CReferenceHeight GetReferenceHeight()
        {
            return Measurements.GetLastMeasurement<CReferenceHeight>();
        }
        /// <summary>
        /// Starts from CModelPoint.FirstPoint and, when a reference height exists, sets H to that
        /// height plus the vertical distance from the reference's sensor point to the new reading.
        /// Example: reference height 100.0 and a vertical distance of 1.5 give H = 101.5.
        /// </summary>
        private CModelPoint GetFirstModelPoint(CSensorPoint p_SensorPoint)
        {
            CReferenceHeight referenceHeight = GetReferenceHeight();
            CModelPoint modelPoint = CModelPoint.FirstPoint;
            if (referenceHeight != null)
            {
                modelPoint.H = referenceHeight.ReferenceHeight +
                               referenceHeight.SensorPoint.GetVertDist(p_SensorPoint);
            }
            return modelPoint;
        }
        /// <summary>
        /// Passes p_AddLine true. A null p_StartPoint means the new point is chained to the last
        /// point.
        /// </summary>
        public virtual void AddSensorMeasurementWithLine(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_Offset, CPoint p_StartPoint, int p_SensorSerialNumber)
        {
            AddSensorMeasurement(p_SensorPoint, p_MeasurementKind, p_Offset, p_StartPoint, p_SensorSerialNumber, true);
        }
        /// <summary>
        /// Passes no start point and p_AddLine false, so the new point is never connected by a
        /// line.
        /// </summary>
        public virtual void AddSensorMeasurementWithoutLine(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_Offset, int p_SensorSerialNumber)
        {
            AddSensorMeasurement(p_SensorPoint, p_MeasurementKind, p_Offset, null, p_SensorSerialNumber, false);
        }

        /// <summary>
        /// Turns a sensor reading into a model point in one of three ways. The first point is
        /// placed at the first model point. The second point fixes the sensor location from the
        /// pair. Any later point is located with the existing sensor location. One undo snapshot is
        /// taken at the start, so the point and its line undo in a single step, and the model is
        /// notified once at the end.
        /// </summary>
        public virtual void AddSensorMeasurement(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_Offset, CPoint p_StartPoint, int p_SensorSerialNumber, bool p_AddLine)
        {
            lock (this)
            {
                // Add undo point.
                SetUndoPoint();
            }

            if (p_StartPoint != null)
            {
                // If a start point is defined but does not exist in the memento (e.g. start point and new points defined across two measurements),
                // the point is searched in the list of all measurements.
                p_StartPoint = (CPoint) FindInCurrentMemento(p_StartPoint);
            }

            // Branch choice: with no sensor location, a count of 0 means the first point and a
            // count of 1 means the second point. Any other count, or any count once a location
            // exists, goes to the last branch.
            int numberOfMeasurementPoints = Measurements.GetMeasurementCount(typeof(CPoint));
            if (CurrentSensorLocation == null && numberOfMeasurementPoints == 0)
            {
                // Case 1: First point, no sensor location, we end up in Projector context.
                CModelPoint modelPoint = GetFirstModelPoint(p_SensorPoint);
                // Nothing exists yet to connect to, so p_AddLine and p_StartPoint play no part for
                // the first point.
                CPoint modelPointPoint = new CPoint(p_SensorPoint, modelPoint) 
                                  { MeasurementKind = p_MeasurementKind, Offset = p_Offset, };
                modelPointPoint.SetMeasurementFile(_Name);
                lock (this)
                {
                    Measurements.Add(modelPointPoint);
                }
            }
            else if (CurrentSensorLocation == null && numberOfMeasurementPoints == 1)
            {
                // Case 2: Second measurement, no sensor location, Projector or RoomScan context.
                CPoint firstPoint = GetFirstMeasurement<CPoint>();
                CModelPoint firstModelPoint = firstPoint.ModelPoint;
                // Example: readings 0.05 apart horizontally take the first branch below, and
                // readings 2.0 apart take the second.
                double distance = firstPoint.SensorPoint.GetHorDist(p_SensorPoint);
                // If the second measurement is located within 10cm horizontally of the first measurement,
                // sensor location can't be computed. In this case, we consider that the second measurement is taken at same height as the first one,
                // with no slope and pointing toward same azimuth as first one.
                if (distance < 0.1)
                {
                    // Here the location is built from the first point alone, with the fixed angle
                    // PiHalf, and is also attached to that point. The second point is then
                    // computed through the location instead of being placed by offset.
                    SetCurrentSensorLocation(firstPoint, p_SensorSerialNumber);
                    CPoint point = new CPoint(p_SensorPoint, CurrentSensorLocation);
                    point.MeasurementKind = p_MeasurementKind;
                    point.Offset = p_Offset;
                    lock (this)
                    {
                        point.SetMeasurementFile(_Name);
                        Measurements.Add(point);
                        if (p_AddLine)
                        {
                            CLine line = new CLine(firstPoint, point);
                            line.SetMeasurementFile(_Name);
                            Measurements.Add(line);                            
                        }
                    }
                }
                else
                {
                    // If the distance is >= 10cm, we can compute sensor position and sensor location. 
                    double deltaHeight = firstPoint.SensorPoint.GetVertDist(p_SensorPoint);
                    // The second point goes due east of the first by the measured horizontal
                    // distance and is raised by the measured height difference, so in model
                    // coordinates the direction from the first point to the second is the east
                    // axis. Example: first (0, 0, 10), distance 3.2 and height difference 0.4 give
                    // (3.2, 0, 10.4).
                    CModelPoint modelPoint2 = new CModelPoint(firstModelPoint.East + distance, firstModelPoint.North,
                        firstModelPoint.H + deltaHeight);
                    CPoint point = new CPoint(p_SensorPoint, modelPoint2)
                                        {MeasurementKind = p_MeasurementKind, Offset = p_Offset,};
                    lock (this)
                    {
                        point.SetMeasurementFile(_Name);
                        Measurements.Add(point);
                        if (p_AddLine)
                        {
                            CLine line = new CLine(firstPoint, point);
                            line.SetMeasurementFile(_Name);
                            Measurements.Add(line);
                        }
                    }
                    // The location is derived from both sensor readings and the first model point
                    // with angle PiHalf. SetCurrentSensorLocation then attaches it to both points
                    // and fills in model points for secure points and the reference height that
                    // had none.
                    CSensorLocation sensorLocation = new CSensorLocation(firstPoint.SensorPoint, p_SensorPoint, firstPoint.ModelPoint, CMathConstants.PiHalf, p_SensorSerialNumber);
                    SetCurrentSensorLocation(sensorLocation, firstPoint, point);
                }
            }
            else
            {
                // End case: Any further measurement (we have at least one full sensor location).
                CPoint startPoint = p_StartPoint ?? GetLastMeasurement<CPoint>();
                // The start is read before AddSensorPoint runs, because afterwards the last point
                // would be the new one. AddSensorPoint is told not to snapshot and not to notify,
                // since this method has already taken the snapshot and notifies at the end.
                CPoint endPoint = AddSensorPoint(p_SensorPoint, p_MeasurementKind, p_Offset, false, true);
                // A line is added only when one is requested, a start exists, the start differs
                // from the new point and no line between them exists yet, so measuring the same
                // pair twice does not create a second line.
                if (p_AddLine && startPoint != null && !startPoint.Equals(endPoint) && Measurements.GetLine(startPoint, endPoint, true) == null)
                {
                    CLine line = new CLine(startPoint, endPoint);
                    line.SetMeasurementFile(_Name);
                    Measurements.Add(line);
                }
            }
            NotifyModelChanged();
        }

        /// <summary>
        /// Shortcut for a manual measurement with zero offset, no explicit start point and serial
        /// number -1.
        /// </summary>
        public virtual void AddSensorMeasurementWithLine(CSensorPoint p_SensorPoint)
        {
            AddSensorMeasurementWithLine(p_SensorPoint, EMeasurementKind.Manual, 0, null, -1);
        }
        /// <summary>
        /// Add a point measured by the sensor, located with the current sensor location, to the existing measurements.
        /// </summary>
        public virtual CPoint AddSensorPoint(CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_Offset, bool p_Undoable, bool p_SuppressNotification)
        {
            // The point is built and added under the lock. The returned value is whatever
            // FindInCurrentMemento finds for it afterwards, not the constructed object. The caller
            // chooses whether this method takes a snapshot and whether it notifies.
            CPoint point;
            lock (this)
            {
                if (p_Undoable)
                {
                    // Add undo point.
                    SetUndoPoint();
                }

                // Needs CurrentSensorLocation, because the model point is computed from the sensor
                // reading through it.
                point = new CPoint(p_SensorPoint, CurrentSensorLocation)
                            {MeasurementKind = p_MeasurementKind, Offset = p_Offset};
                point.SetMeasurementFile(_Name);
                Measurements.Add(point);
                if (!p_SuppressNotification)
                {
                    NotifyModelChanged();
                }
                point = (CPoint) FindInCurrentMemento(point);
            }
            
            return point;
        }
        /// <summary>
        /// Each single addition goes through the collection's AddCorrectedMeasurement together with
        /// the file name; the collection decides what that correction involves.
        /// </summary>
        private void AddCorrectedMeasurement(CMeasurement p_Measurement)
        {
            Measurements.AddCorrectedMeasurement(p_Measurement, _Name);
        }
        /// <summary>
        /// Add a measurement to the existing measurements.
        /// </summary>
        public virtual void AddMeasurement(CMeasurement p_Measurement, bool p_Undoable, bool p_SuppressNotification)
        {
            // The snapshot and the add happen under the lock. The notification is sent after the
            // lock is released.
            lock (this)
            {
                if (p_Undoable)
                {
                    // Add undo point.
                    SetUndoPoint();
                }

                AddCorrectedMeasurement(p_Measurement);
            }

            if (!p_SuppressNotification)
            {
                NotifyModelChanged();
            }
        }

        /// <summary>
        /// Runs as one edit. BeginEditMeasurements takes the snapshot, the add skips its own
        /// snapshot and notification, and the projection measurements are refreshed before
        /// ActivateLast picks the last measurement that passes p_IsNotActivable.
        /// EndEditMeasurements then sends a single notification.
        /// </summary>
        public virtual void AddAndActivateMeasurement(CMeasurement p_Measurement, IsNotActivable p_IsNotActivable) {
            BeginEditMeasurements();
            AddMeasurement(p_Measurement, false, true);
            _Memento.UpdateProjectionMeasurements();
            ActivateLast(p_IsNotActivable);
            EndEditMeasurements();
        }

        /// <summary>
        /// The default add is undoable and notifies.
        /// </summary>
        public virtual void AddMeasurement(CMeasurement p_Measurement)
        {
            AddMeasurement(p_Measurement, true, false);
        }

        /// <summary>
        /// Grid builders are added without an undo snapshot but with a notification.
        /// </summary>
        public virtual void AddGridBuilder(CMeasurement p_Measurement)
        {
            AddMeasurement(p_Measurement, false, false);
        }

        /// <summary>
        /// Batch form: at most one snapshot and one notification for the whole list, and every item
        /// is stamped with the file name by AddCorrectedMeasurements.
        /// </summary>
        public virtual void AddMeasurements(IList<CMeasurement> p_Measurements, bool p_Undoable, bool p_SuppressNotification)
        {
            lock (this)
            {
                if (p_Undoable)
                {
                    // Add undo point.
                    SetUndoPoint();
                }

                Measurements.AddCorrectedMeasurements(p_Measurements, _Name);
            }
            if (!p_SuppressNotification)
            {
                NotifyModelChanged();
            }
        }

        /// <summary>
        /// Without a sensor location, the secure point is stored with a null model point, and
        /// SetCurrentSensorLocation fills it in later. The add is undoable and notifies.
        /// </summary>
        public virtual void AddSecurePoint(CSensorPoint p_SensorPoint, Bitmap p_SnapshotRaw, 
            Bitmap p_SnapshotReworked, EMeasurementKind p_MeasurementKind, double p_Offset)
        {
            CModelPoint modelPoint = null;
            if (CurrentSensorLocation != null)
            {
                modelPoint = new CModelPoint(p_SensorPoint, CurrentSensorLocation);
            }
            CSecurePoint securePoint = new CSecurePoint(modelPoint, p_SensorPoint, p_SnapshotRaw, p_SnapshotReworked, p_MeasurementKind, p_Offset);
            AddMeasurement(securePoint);
        }

        /// <summary>
        /// BeginEditMeasurements and EndEditMeasurements bracket a group of changes so they share
        /// one snapshot and one notification. Calls made in between should pass false for undo and
        /// suppress their notifications, or they would replace the shared snapshot.
        /// </summary>
        public virtual void BeginEditMeasurements() {
            SetUndoPoint();
        }

        public virtual void EndEditMeasurements() {
            NotifyModelChanged();
        }


        /// <summary>
        /// Builders are removed from the collection outright, while any other measurement is only
        /// flagged Deleted and stays in the memento. Deleting a line cascades. When single points
        /// are not allowed, its end points are flagged if no remaining line uses them. Sequences,
        /// scans and area/volumes that contain the line are deleted too, as is a containing set-out
        /// together with its alignment and surface. Cascaded deletes take no snapshot and send no
        /// notification, so the caller's single snapshot covers all of them.
        /// </summary>
        private void DeleteSingleMeasurement(CMeasurement p_Measurement, bool p_Undoable)
        {
            lock (this)
            {
                if (p_Undoable)
                {
                    // Add undo point.
                    SetUndoPoint();
                }

                // Edits go to the current memento's instance, not to the object the caller passed.
                CMeasurement currentMemento = FindInCurrentMemento(p_Measurement);

                if (currentMemento is CMeasurementBuilder)
                {
                    Measurements.Remove(currentMemento);
                }
                else
                {

                    currentMemento.Deleted = true;
                    if (currentMemento is CLine && !IsSinglePointAllowed)
                    {
                        CLine line = (CLine) currentMemento;
                        // Delete unused points associated to this line.
                        if (_Memento.Measurements.GetMeasurementCount(typeof (CLine)) > 0 && CLine.GetLinesFromPoint(line.StartPoint, Measurements, true, true).Count == 0)
                        {
                            // These deletes go through DeleteMeasurement, which only flags a
                            // point; they do not run DeletePoint's own cascade.
                            DeleteMeasurement(line.StartPoint, false, true);
                        }

                        if (CLine.GetLinesFromPoint(line.EndPoint, Measurements, true, true).Count == 0)
                        {
                            DeleteMeasurement(line.EndPoint, false, true);
                        }
                    }
                    // Containers that reference the line are removed with it, so no sequence,
                    // scan, set-out or area/volume is left referring to a deleted line.
                    if (currentMemento is CLine)
                    {
                        foreach (CMeasurement measurement in Measurements)
                        {
                            if(measurement is CSequence)
                            {
                                CSequence sequence = (CSequence) measurement;
                                if (sequence.Contains(currentMemento))
                                {
                                    DeleteMeasurement(sequence, false, true);
                                }
                            }
                        }
                        foreach (CMeasurement measurement in Measurements)
                        {
                            if (measurement is CScan)
                            {
                                CScan scan = (CScan) measurement;
                                if (scan.Contains(currentMemento))
                                {
                                    DeleteMeasurement(scan, false, true);
                                }
                            }
                        }
                        DeleteContainingSetOut(currentMemento);
                        foreach (CMeasurement measurement in Measurements)
                        {
                            if(measurement is CAreaVol)
                            {
                                CAreaVol areaVol = (CAreaVol) measurement;
                                if (areaVol.Contains(currentMemento))
                                {
                                    DeleteMeasurement(areaVol, false, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the containing set-out together with its alignment and projection surface, but
        /// only when the set-out has both an alignment and a surface; otherwise nothing is deleted.
        /// </summary>
        private void DeleteContainingSetOut(CMeasurement p_DeletingSetOut)
        {
            CProjectionSetOut setOut = Measurements.GetContainingSurfaceScan(p_DeletingSetOut);
            if (setOut != null)
            {
                CAlignment alignment = setOut.Alignment;
                if (alignment != null)
                {
                    CProjectionSurface projSurface = alignment.ProjectionSurface;
                    if (projSurface != null)
                    {
                        DeleteMeasurement(setOut, false, true);
                        DeleteMeasurement(alignment, false, true);
                        DeleteMeasurement(projSurface, false, true);
                    }
                }
            }
        }
        /// <summary>
        /// Delete a measurement in the existing measurements.
        /// </summary>
        public virtual void DeleteMeasurement(CMeasurement p_Measurement, bool p_Undoable, bool p_SuppressNotification)
        {
            // Any snapshot is taken inside DeleteSingleMeasurement; the notification follows the
            // whole cascade.
            DeleteSingleMeasurement(p_Measurement, p_Undoable);
            if (!p_SuppressNotification)
            {
                NotifyModelChanged();
            }
        }

        /// <summary>
        /// Delete measurements in the existing measurements.
        /// </summary>
        public virtual void DeleteMeasurements(List<CMeasurement> p_Measurements, bool p_Undoable, bool p_SuppressNotification)
        {
            // One snapshot before the loop covers every item, and each item is then deleted with
            // its own cascade.
            if (p_Undoable)
            {
                // Add undo point.
                SetUndoPoint();
            }
            foreach (CMeasurement measurement in p_Measurements)
            {
                DeleteSingleMeasurement(measurement, false);
            }

            if (!p_SuppressNotification)
            {
                NotifyModelChanged();
            }
        }


        /// <summary>
        /// After the snapshot, the builder is looked up in the current memento and the line is
        /// appended by its id rather than by reference. The model is notified afterwards.
        /// </summary>
        public virtual void AddLineToSequence(CLine p_Line, ESequenceOperation p_Operation, CSequenceBuilder p_LineSequence) {
            lock (this) {
                SetUndoPoint();

                p_LineSequence = (CSequenceBuilder)FindInCurrentMemento(p_LineSequence);
                p_LineSequence.AddLine(p_Line.Id, p_Operation);
            }
            NotifyModelChanged();
        }

        /// <summary>
        /// Appends the closing line, then checks whether an identical sequence already exists; if
        /// so, RemoveLastLine reverts the append and false is returned. Otherwise the builder
        /// becomes a sequence and is destroyed, which also clears undo and redo, and the sequence
        /// is added with its own snapshot and notification.
        /// </summary>
        public virtual bool CloseSequence(CLine p_Line, ESequenceOperation p_Operation, CSequenceBuilder p_SequenceBuilder) {
            bool result;
            lock (this) {
                p_SequenceBuilder.AddLine(p_Line.Id, p_Operation);

                if (Measurements.SameSequenceExists(p_SequenceBuilder.Items)) {
                    p_SequenceBuilder.RemoveLastLine();
                    result = false;
                }
                else {
                    CSequence sequence = p_SequenceBuilder.ToSequence();
                    DestroyBuilder(p_SequenceBuilder);
                    AddMeasurement(sequence);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an outline for each live sequence and keeps it as an area/volume only if it is
        /// valid and closed, and its border matches no live area in the file or already collected
        /// in this pass. Two sequences with the same border therefore yield one area. The areas are
        /// added in one batch without a snapshot, and a notification is sent even when none were
        /// found.
        /// </summary>
        public virtual void GenerateAreasFromSequences() {
            List<CMeasurement> listMeasurements;
            lock (this) {
                listMeasurements = new List<CMeasurement>();

                foreach (CMeasurement measurement in Measurements) {
                    if (!measurement.Deleted && measurement is CSequence)
                    {
                        CSequence sequence = (CSequence) measurement;
                        
                        COutlineBuilder outlineBuilder = new COutlineBuilder(sequence, Measurements);

                        if (outlineBuilder.IsValid && outlineBuilder.IsClosed
                            && !ContainsSameArea(Measurements, outlineBuilder.BorderLines)
                            && !ContainsSameArea(listMeasurements, outlineBuilder.BorderLines))
                        {
                            CAreaVol areaVol = outlineBuilder.ToAreaVol();
                            areaVol.Sequence = sequence;
                            listMeasurements.Add(areaVol);
                        }
                    }
                }
                AddMeasurements(listMeasurements, false, false);
            }
        }

        public virtual bool ContainsSameArea(IList<CLine> p_BoderLines) {
            return ContainsSameArea(Measurements, p_BoderLines);
        }

        /// <summary>
        /// Skips deleted measurements and anything that is not an area/volume, and compares borders
        /// through HasSameBorder.
        /// </summary>
        private bool ContainsSameArea(IEnumerable<CMeasurement> p_Measurements, IList<CLine> p_BoderLines) {
            foreach (CMeasurement measurement in p_Measurements) {
                if (!measurement.Deleted && measurement is CAreaVol && ((CAreaVol) measurement).HasSameBorder(p_BoderLines))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Makes sure the outline builder, the optional missing line and the line are in the
        /// current memento. Each one that is not found is added without a further snapshot; each
        /// one that is found is replaced by the stored instance. The ref parameter hands the stored
        /// builder back to the caller. The missing line is attached first, and the value
        /// AddBorderLine returns for p_Line is returned as outlineClosed.
        /// </summary>
        public virtual bool AddLineToOutline(CLine p_Line, CLine p_MissingLine, ref COutlineBuilder p_OutlineBuilder, bool p_Undoable, bool p_SuppressNotification) {
            bool outlineClosed;
            lock (this)
            {
                if (p_Undoable)
                {
                    // Add undo point.
                    SetUndoPoint();
                }

                COutlineBuilder currentMemento = (COutlineBuilder) FindInCurrentMemento(p_OutlineBuilder);
                if (currentMemento == null)
                {
                    AddMeasurement(p_OutlineBuilder, false, p_SuppressNotification);
                }
                else
                {
                    p_OutlineBuilder = currentMemento;
                }

                if (p_MissingLine != null)
                {
                    CLine currentMementoLine1 = (CLine)FindInCurrentMemento(p_MissingLine);
                    if (currentMementoLine1 == null)
                    {
                        AddMeasurement(p_MissingLine, false, p_SuppressNotification);
                    }
                    else
                    {
                        p_MissingLine = currentMementoLine1;
                    }
                }

                CLine currentMementoLine = (CLine) FindInCurrentMemento(p_Line);
                if (currentMementoLine == null)
                {
                    AddMeasurement(p_Line, false, p_SuppressNotification);
                }
                else
                {
                    p_Line = currentMementoLine;
                }

                // The missing line goes in before p_Line, so the border is extended in the order
                // the two lines join.
                if (p_MissingLine != null)
                {
                    p_OutlineBuilder.AddBorderLine(p_MissingLine);
                }

                outlineClosed = p_OutlineBuilder.AddBorderLine(p_Line);

            }

            return outlineClosed;
        }

        /// <summary>
        /// Removes the builder for good. Because this goes through
        /// PermanentlyDeleteMeasurementFromAllMementos, it also discards the undo and redo history.
        /// </summary>
        public virtual void DestroyBuilder(CMeasurementBuilder p_Builder) {
            lock (this) {
                PermanentlyDeleteMeasurementFromAllMementos(p_Builder);
            }
        }

        /// <summary>
        /// Turns the builder into a reference height. When a sensor location exists, the whole
        /// model is shifted vertically by deltaH. Example: location H 2.0, a vertical sensor
        /// distance of 1.0 and reference height 10.0 give deltaH = 2.0 + 1.0 - 10.0 = -7.0.
        /// Subtracting it raises the location to 9.0 and every live point, secure point and
        /// reference height by 7.0. The new reference height is then added without a snapshot, with
        /// a notification.
        /// </summary>
        public virtual void SetReferenceHeight(CReferenceHeightBuilder p_RefHeightBuilder) {
            lock (this) {
                CReferenceHeight refHeight = p_RefHeightBuilder.ToReferenceHeight();
                // The builder is destroyed only when it is found in the current memento;
                // destroying it clears undo and redo.
                if (FindInCurrentMemento(p_RefHeightBuilder) != null) {
                    DestroyBuilder(p_RefHeightBuilder);
                }

                if (CurrentSensorLocation != null) {
                    double deltaH = CurrentSensorLocation.Location.H + refHeight.SensorPoint.GetVertDist() - refHeight.ReferenceHeight;

                    CurrentSensorLocation.Location.H -= deltaH;
                    AdjustHeight(deltaH);

                    // The new reference height is not in the collection yet, so AdjustHeight did
                    // not reach it; it is shifted here by the same amount.
                    refHeight.ModelPoint.H -= deltaH;
                }
                AddMeasurement(refHeight, false, false);
            }
        }

        /// <summary>
        /// Installs the location in the memento and attaches it to up to two given points. It then
        /// gives a model point to each secure point and to the latest reference height that still
        /// lack one, because those can be recorded before any location exists.
        /// </summary>
        private void SetCurrentSensorLocation(CSensorLocation p_SensorLocation, CPoint p_Point1, CPoint p_Point2) {
            CurrentSensorLocation = p_SensorLocation;
            if (p_Point1 != null) {
                p_Point1.SensorLocation = CurrentSensorLocation;
            }
            if (p_Point2 != null) {
                p_Point2.SensorLocation = CurrentSensorLocation;
            }
            foreach (CMeasurement measurement in Measurements) {
                if (measurement is CSecurePoint) {
                    CSecurePoint securePoint = (CSecurePoint)measurement;
                    if (securePoint.ModelPoint == null) {
                        securePoint.ModelPoint = new CModelPoint(securePoint.SensorPoint, CurrentSensorLocation);
                    }
                }
            }
            {
                CReferenceHeight refHeight = GetReferenceHeight();
                if (refHeight != null && refHeight.ModelPoint == null)
                {
                    CModelPoint modelPoint = new CModelPoint(refHeight.SensorPoint, CurrentSensorLocation);
                    // Only east and north come from the sensor reading; H is taken from the stated
                    // reference height.
                    refHeight.ModelPoint = new CModelPoint(modelPoint.East, modelPoint.North, refHeight.ReferenceHeight);
                }
            }
        }

        public virtual void SetCurrentSensorLocation(CSensorLocation p_SensorLocation) {
            SetCurrentSensorLocation(p_SensorLocation, null, null);
        }

        /// <summary>
        /// Builds a location from one sensor reading placed at the first model point, which
        /// includes any reference height, using angle PiHalf and the reading's own serial number.
        /// </summary>
        public virtual void SetCurrentSensorLocation(CSensorPoint p_SensorPoint) {
            CModelPoint modelPoint = GetFirstModelPoint(p_SensorPoint);
            CSensorLocation sensorLocation = new CSensorLocation(p_SensorPoint, modelPoint, CMathConstants.PiHalf, p_SensorPoint.SensorSerialNumber);
            SetCurrentSensorLocation(sensorLocation, null, null);
        }

        /// <summary>
        /// Uses an existing point's sensor reading and model point, and attaches the resulting
        /// location to that point.
        /// </summary>
        public virtual void SetCurrentSensorLocation(CPoint p_Point, int p_SensorSerialNumber) {
            CSensorLocation sensorLocation = new CSensorLocation(p_Point.SensorPoint, p_Point.ModelPoint, CMathConstants.PiHalf, p_SensorSerialNumber);
            SetCurrentSensorLocation(sensorLocation, p_Point, null);
        }

        /// <summary>
        /// Subtracts p_DeltaH from the model height of each live point, secure point and reference
        /// height. Deleted measurements and other types keep their heights.
        /// </summary>
        private void AdjustHeight(double p_DeltaH) {
            foreach (CMeasurement measurement in Measurements) {
                if (measurement.Deleted) {
                    continue;
                }
                if (measurement is CPoint) {
                    ((CPoint)measurement).ModelPoint.H -= p_DeltaH;
                } else if (measurement is CSecurePoint) {
                    ((CSecurePoint)measurement).ModelPoint.H -= p_DeltaH;
                } else if (measurement is CReferenceHeight) {
                    ((CReferenceHeight)measurement).ModelPoint.H -= p_DeltaH;
                }
            }
        }

        /// <summary>
        /// Delete a measurement in the existing measurements.
        /// </summary>
        public virtual void DeleteMeasurement(CMeasurement p_Measurement, bool p_SuppressNotification)
        {
            // The two-argument form always takes an undo snapshot.
            DeleteMeasurement(p_Measurement, true, p_SuppressNotification);
        }

        /// <summary>
        /// Deletes a point and everything attached to it under one snapshot: each line from it
        /// (with that line's own cascade), a circle found for it, and, in ROOMSCAN files, a set-out
        /// that uses it. The point itself is flagged Deleted last, and one notification follows.
        /// </summary>
        public virtual void DeletePoint(CPoint p_Point)
        {
            lock (this)
            {
                SetUndoPoint();

                CPoint currentPoint = (CPoint) FindInCurrentMemento(p_Point);
                
                List<CLine> lines = CLine.GetLinesFromPoint(currentPoint, Measurements, true, true);
                foreach (CLine line in lines)
                {
                    DeleteMeasurement(line, false, true);
                }

                CCircle circle = CCircle.FindCircleOfPoint(p_Point, Measurements);
                if (circle != null)
                {
                    DeleteMeasurement(circle, false, true);
                }

                if (Measurements.IsUsedInSetOut(p_Point) && ApplicationId == "ROOMSCAN")
                {
                    DeleteContainingSetOut(p_Point);
                }
                
                currentPoint.Deleted = true;
                NotifyModelChanged();
            }
        }

        /// <summary>
        /// Splits a line at a middle point into two lines, skips either half that already exists,
        /// and deletes the original. The out parameters return the added lines (null when skipped)
        /// and the deleted current-memento line. Example: replacing A–B at M adds A–M and M–B
        /// unless one of them is already present. BeginEditMeasurements and EndEditMeasurements
        /// make this a single undo step with one notification.
        /// </summary>
        public virtual void ReplaceLine(CLine p_Line, CPoint p_MiddlePoint, out CLine p_LineAdded1, out CLine p_LineAdded2, out CLine p_LineDeleted)
        {
            lock (this)
            {
                BeginEditMeasurements();

                p_LineAdded1 = null;
                p_LineAdded2 = null;

                p_LineDeleted = (CLine) FindInCurrentMemento(p_Line);
                CPoint middlePoint = (CPoint) FindInCurrentMemento(p_MiddlePoint);

                if (Measurements.GetLine(p_LineDeleted.StartPoint, middlePoint, true) == null)
                {
                    p_LineAdded1 = new CLine(p_LineDeleted.StartPoint, middlePoint);
                    AddMeasurement(p_LineAdded1, false, true);
                }

                if (Measurements.GetLine(middlePoint, p_LineDeleted.EndPoint, true) == null)
                {
                    p_LineAdded2 = new CLine(middlePoint, p_LineDeleted.EndPoint);
                    AddMeasurement(p_LineAdded2, false, true);
                }
                DeleteMeasurement(p_LineDeleted, false, true);
                EndEditMeasurements();
            }
        }

        /// <summary>
        /// Turns the line from point1 to point2 into a vertical rectangle. point3 takes point1's
        /// east and north with point2's height, point4 takes point2's east and north with point1's
        /// height, and four CAD lines join point1, point3, point2 and point4. Example: (0,0,0) to
        /// (4,0,3) adds (0,0,3) and (4,0,0). The original line is flagged Deleted, and the new
        /// items are added in one batch under the snapshot taken first.
        /// </summary>
        public virtual void LineToRectangle(CLine p_Line)
        {
            SetUndoPoint();

            List<CMeasurement> newMeasurements = new List<CMeasurement>();

            CLine currentLine = (CLine)FindInCurrentMemento(p_Line);

            CPoint point1 = currentLine.StartPoint;
            CPoint point2 = currentLine.EndPoint;

            // Sample points are the end points that were located with the current sensor location.
            // A null result, which happens without a location, makes BuildPoint create points with
            // no sensor reading.
            CPoint[] samplePoints = GetSamplePoints(new[] { point1, point2 });

            CModelPoint modelPoint3 = new CModelPoint(point1.ModelPoint.East, point1.ModelPoint.North, point2.ModelPoint.H);
            CPoint point3 = BuildPoint(modelPoint3, samplePoints);
            point3.MeasurementKind = EMeasurementKind.Cad;

            CModelPoint modelPoint4 = new CModelPoint(point2.ModelPoint.East, point2.ModelPoint.North, point1.ModelPoint.H);
            CPoint point4 = BuildPoint(modelPoint4, samplePoints);
            point4.MeasurementKind = EMeasurementKind.Cad;

            newMeasurements.Add(point3);
            newMeasurements.Add(point4);

            // Create 4 lines linking 4 points.
            CLine line1 = new CLine(point1, point3) { MeasurementKind = EMeasurementKind.Cad};
            newMeasurements.Add(line1);
            CLine line2 = new CLine(point3, point2) { MeasurementKind = EMeasurementKind.Cad };
            newMeasurements.Add(line2);
            CLine line3 = new CLine(point2, point4) { MeasurementKind = EMeasurementKind.Cad };
            newMeasurements.Add(line3);
            CLine line4 = new CLine(point4, point1) { MeasurementKind = EMeasurementKind.Cad };
            newMeasurements.Add(line4);

            // Delete the original line.
            currentLine.Deleted = true;

            AddMeasurements(newMeasurements, false, true);
            NotifyModelChanged();
        }

        /// <summary>
        /// Keeps only points that have a sensor reading and whose sensor location equals the
        /// current one. Returns null, not an empty array, when no location is set.
        /// </summary>
        public virtual CPoint[] GetSamplePoints(IEnumerable<CPoint> p_Points)
        {
            if (CurrentSensorLocation == null)
            {
                return null;
            }
            List<CPoint> samplePoints = new List<CPoint>();
            foreach (CPoint point in p_Points)
            {
                if (point.SensorPoint != null && CurrentSensorLocation.Equals(point.SensorLocation))
                {
                    samplePoints.Add(point);
                }
            }
            return samplePoints.ToArray();
        }

        /// <summary>
        /// Null samples give a point that has only a model point. Otherwise the samples, possibly
        /// an empty array, go to the CPoint constructor together with the model point.
        /// </summary>
        private CPoint BuildPoint(CModelPoint p_ModelPoint, CPoint[] p_SamplePoints)
        {
            if (p_SamplePoints == null)
            {
                return new CPoint(null, p_ModelPoint);
            }
            return new CPoint(p_ModelPoint, p_SamplePoints);
        }

        /// <summary>
        /// point4 is line2's end point shifted by the vector from line1's end to line1's start.
        /// Example: line1 (0,0)→(4,0) and line2 (4,0)→(5,3) give point4 (1,3), closing (0,0),
        /// (4,0), (5,3), (1,3). Two lines, line2's end to point4 and point4 to line1's start, are
        /// added with point4 in one batch, without an undo snapshot.
        /// </summary>
        public virtual CLine[] BuildParallelogram(CLine p_Line1, CLine p_Line2)
        {
            List<CMeasurement> newMeasurements = new List<CMeasurement>();
            CLine currentLine1 = (CLine)FindInCurrentMemento(p_Line1);
            CLine currentLine2 = (CLine)FindInCurrentMemento(p_Line2);

            // Build point 4
            CPoint point4 = GetPoint4(currentLine1, currentLine2);
            point4.MeasurementKind = EMeasurementKind.Cad;
            newMeasurements.Add(point4);

            CLine line2 = new CLine(currentLine2.EndPoint, point4);
            newMeasurements.Add(line2);
            CLine line3 = new CLine(point4, currentLine1.StartPoint);
            newMeasurements.Add(line3);

            AddMeasurements(newMeasurements, false, true);
            // The lines are looked up after the batch add, so the caller receives the instances
            // stored in the current memento.
            CLine[] lines = new[] { (CLine)FindInCurrentMemento(line2), (CLine)FindInCurrentMemento(line3) };
            NotifyModelChanged();
            return lines;
        }

        private CPoint GetPoint4(CLine p_Line1, CLine p_Line2)
        {
            // Point 4 is the end point of line 2 moved by the vector from the end point to the start point of line 1.
            CVector line3Direction = new CVector(p_Line1.EndPoint.ModelPoint, p_Line1.StartPoint.ModelPoint);
            CModelPoint point2 = p_Line2.EndPoint.ModelPoint;
            CModelPoint point4 = new CModelPoint(point2, line3Direction);
            CPoint[] samplePoints = GetSamplePoints(new[] { p_Line1.StartPoint, p_Line2.EndPoint });
            return BuildPoint(point4, samplePoints);
        }

        /// <summary>
        /// Flags whatever GetLastMeasurement&lt;CPoint&gt; returns until it returns null, and
        /// leaves lines and other measurements as they are. It then drops the undo and redo
        /// snapshots and clears the active, point and current selections before notifying.
        /// </summary>
        public virtual void DeleteAllPoints()
        {
            for (CMeasurement lastPoint = Measurements.GetLastMeasurement<CPoint>(); lastPoint != null; lastPoint = Measurements.GetLastMeasurement<CPoint>())
            {
                lastPoint.Deleted = true;
            }
            _UndoMemento = null;
            _RedoMemento = null;
            ActiveMeasurement = null;
            ActivePoint = null;
            CurrentMeasurement = null;
            NotifyModelChanged();
        }

        /// <summary>
        /// Replaces any earlier undo snapshot with a clone of the current memento and discards
        /// redo, so only one step back exists at any time.
        /// </summary>
        public virtual void SetUndoPoint() {
            _UndoMemento = _Memento.Clone();
            _RedoMemento = null;
        }
        public virtual void ResetUndo() {
            _UndoMemento = null;
            _RedoMemento = null;
        }

        /// <summary>
        /// The replaced state becomes the redo snapshot and the undo slot is emptied, so Undoable
        /// is false until the next SetUndoPoint or Redo.
        /// </summary>
        public virtual void Undo()
        {
            _RedoMemento = _Memento;
            _Memento = _UndoMemento;
            _UndoMemento = null;
            NotifyModelChanged();
        }

        /// <summary>
        /// Mirror of Undo: the replaced state becomes the undo snapshot and the redo slot is
        /// emptied.
        /// </summary>
        public virtual void Redo()
        {
            _UndoMemento = _Memento;
            _Memento = _RedoMemento;
            _RedoMemento = null;
            NotifyModelChanged();
        }

        /// <summary>
        /// List of calls to be performed in case of changes.
        /// </summary>
        public virtual void NotifyModelChanged()
        {
            // Does nothing when there is no memento. The unsaved flag and derived values are
            // updated, and projection measurements refreshed, before any handler runs. A last
            // set-out builder with no targeted points leaves the unsaved flag untouched.
            if (_Memento != null)
            {
                _Logger.Debug(ToString());

                if (!ContainsEmptySetoutBuilder())
                {
                    _IsUnsaved = true;
                }
                UpdateBasicTypeAndLastSecurePointNumber();
                _Memento.UpdateProjectionMeasurements();
                if (ModelChanged != null)
                {
                    ModelChanged(this);
                }
            }
        }

        /// <summary>
        /// True only when a last set-out builder exists and it has no targeted points yet.
        /// </summary>
        private bool ContainsEmptySetoutBuilder()
        {
            CProjectionSetOutBuilder pointPickingBuilder = GetLastMeasurement<CProjectionSetOutBuilder>();
            if (pointPickingBuilder == null)
            {
                return false;
            }
            return pointPickingBuilder.TargetedPoints.Count == 0;
        }

        /// <summary>
        /// Given measurement will be definitively deleted from each of its memento. 
        /// </summary>
        public virtual void PermanentlyDeleteMeasurementFromAllMementos(CMeasurement p_Measurement) {
            // History is cleared first, so the measurement leaves undo and redo because those
            // snapshots are dropped, not because they are edited.
            ResetUndo();
            _Memento.PermanentlyDeleteMeasurement(p_Measurement);
        }

        /// <summary>
        /// Given measurement will be definitively deleted from each of its memento. 
        /// </summary>
        public virtual void PermanentlyDeleteMeasurementsFromAllMementos(CMeasurement p_LastMeasurementToKeep) {
            // Removes measurements from the end one at a time until the last one equals
            // p_LastMeasurementToKeep or none remain; each removal also clears history. If the
            // measurement to keep is not present, every measurement is removed.
            CMeasurement lastMeasurement = GetLastMeasurement();
            while (lastMeasurement != null && !lastMeasurement.Equals(p_LastMeasurementToKeep))
            {
                PermanentlyDeleteMeasurementFromAllMementos(lastMeasurement);
                lastMeasurement = GetLastMeasurement();
            }
        }

        /// <summary>
        /// Given measurement will be definitively deleted from each of its mementos.
        /// </summary>
        public virtual void PermanentlyDeleteMeasurementsFromAllMementos(List<CMeasurement> p_Measurements)
        {
            // Unlike the single-item form, this edits the undo and redo snapshots in place and
            // keeps them.
            _Memento.PermanentlyDeleteMeasurements(p_Measurements);
            if (_UndoMemento != null)
            {
                _UndoMemento.PermanentlyDeleteMeasurements(p_Measurements);
            }
            if (_RedoMemento != null)
            {
                _RedoMemento.PermanentlyDeleteMeasurements(p_Measurements);
            }
        }
        /// <summary>
        /// Given measurement will be definitively deleted. 
        /// </summary>
        public virtual void PermanentlyDeleteMeasurements(List<CMeasurement> p_Measurements)
        {
            // Only the current memento changes; undo and redo snapshots still hold these
            // measurements.
            _Memento.PermanentlyDeleteMeasurements(p_Measurements);
        }

        /// <summary>
        /// Handles the SecurePoint validity on a rather crude basis:
        /// Performs essentially the same validity checks as done on the stationing but uses less info: it compares
        /// the intersections between a complete set of possible point pairs and compares the intersection points 
        /// with the points actually in the StationingData. 
        /// There is a subtle distinction between the setting validity from a StationingData and a Stationing-
        /// Points are identified by id and not by value!!!  
        /// </summary>
        public virtual void SetSecurePointValidity(CStationing p_Stationing)
        {
            // The list returned by the stationing is overwritten in place with current-memento
            // instances. Each secure point's IsValid is then set by membership in that list, so
            // points missing from it become invalid.
            IList<CSecurePoint> validPoints = p_Stationing.GetValidSecurePoints();

            for (int i = 0; i < validPoints.Count; i++)
            {
                validPoints[i] = (CSecurePoint)FindInCurrentMemento(validPoints[i]);
            }

            foreach (CMeasurement measurement in Measurements)
            {
                CSecurePoint securePoint = measurement as CSecurePoint;
                if (securePoint != null)
                {
                    securePoint.IsValid = validPoints.Contains(securePoint);
                }
            }
            NotifyModelChanged();
        }

        /// <summary>
        /// Volume wins over Area. A live area/volume with positive height makes the type Volume.
        /// One with zero or negative height makes it Area unless Volume is already set. Without any
        /// area/volume the type stays Basic. Example: heights 0 and 2.5 in either order give
        /// Volume. The same pass raises _LastSecurePointNumber to the highest index of a live
        /// secure point.
        /// </summary>
        private void UpdateBasicTypeAndLastSecurePointNumber()
        {
            EMeasurementFileType measurementFileType = EMeasurementFileType.Basic;
            foreach (CMeasurement measurement in Measurements)
            {
                if (!measurement.Deleted)
                {
                    if (measurement is CAreaVol)
                    {
                        if (((CAreaVol) measurement).Height > 0)
                        {
                            measurementFileType = EMeasurementFileType.Volume;
                            continue;
                        }
                        if (measurementFileType != EMeasurementFileType.Volume)
                        {
                            measurementFileType = EMeasurementFileType.Area;
                        }
                    }
                    else
                    {
                        if (measurement is CSecurePoint)
                        {
                            CSecurePoint securePoint = (CSecurePoint) measurement;
                            int index = securePoint.GetTypeSpecificIndex();
                            if (index > _LastSecurePointNumber)
                            {
                                _LastSecurePointNumber = index;
                            }
                        }
                    }
                }
            }
            // Files whose application id is not DISTO always get Basic, whatever they contain.
            _BasicType = _ApplicationId == "DISTO" ? measurementFileType : EMeasurementFileType.Basic;
        }

        /// <summary>
        /// Both overloads pass straight to the memento; the second also passes along the last
        /// selective measurement.
        /// </summary>
        public virtual void SetProjection(ITransformation3DTo2D p_Projection)
        {
            _Memento.SetProjectionMeasurements(p_Projection);
        }

        public virtual void SetProjection(ITransformation3DTo2D p_Projection, CMeasurement p_LastSelective) {
            _Memento.SetProjectionMeasurements(p_Projection, p_LastSelective);
        }

        public virtual CDimension2D GetReferenceDimension()
        {
            return _Memento.GetReferenceDimension();
        }

        public virtual CProjectedMeasurementCollection GetProjectionMeasurements(ITransformation3DTo2D p_Projection)
        {
            return _Memento.GetProjectionMeasurements(p_Projection);
        }

        // Get all projections defined on this context.
        // For instance: unfold projections, scan projections and setOut projections
        public virtual List<CPair<ITransformation3DTo2D, CMeasurement>> GetProjectionItems()
        {
            // The ground view, paired with no measurement, comes first for ROOMSCAN and for any
            // other id. ROOMSCAN then appends unfold, scan and set-out projections. PROJECTOR
            // clears the list and returns set-out projections only.
            List<CPair<ITransformation3DTo2D, CMeasurement>> result = new List<CPair<ITransformation3DTo2D, CMeasurement>> 
                { new CPair<ITransformation3DTo2D, CMeasurement>(CTransformationToGroundView.Default, null) };
            if (_ApplicationId == "ROOMSCAN")
            {
                result.AddRange(GetUnfoldProjections());
                result.AddRange(GetScanProjections());
                result.AddRange(GetSetOutProjections());
            }
            else if (_ApplicationId == "PROJECTOR")
            {
                result.Clear();
                result.AddRange(GetSetOutProjections());
            }
            return result;
        }

        /// <summary>
        /// Pairs each set-out that has at least one targeted point with the projection of its
        /// alignment's projection surface. Needs that alignment and surface to be present.
        /// </summary>
        private IEnumerable<CPair<ITransformation3DTo2D, CMeasurement>> GetSetOutProjections()
        {
            List<CPair<ITransformation3DTo2D, CMeasurement>> result =
                new List<CPair<ITransformation3DTo2D, CMeasurement>>();
            foreach (CMeasurement measurement in Measurements)
            {
                CProjectionSetOut surfaceScan = measurement as CProjectionSetOut;
                if (surfaceScan != null)
                {
                    if (surfaceScan.TargetedPoints.Count > 0)
                    {
                        result.Add(new CPair<ITransformation3DTo2D, CMeasurement>(
                            surfaceScan.Alignment.ProjectionSurface.Projection, surfaceScan
                            ));
                    } 
                }
            }
            return result;
        }

        /// <summary>
        /// One scan projection per live scan, built from the scan's plane, the sensor location's
        /// position, the scan dimension and the configured ScanProjectionDepth. Needs a sensor
        /// location.
        /// </summary>
        private IEnumerable<CPair<ITransformation3DTo2D, CMeasurement>> GetScanProjections()
        {
            List<CPair<ITransformation3DTo2D, CMeasurement>> result = new List<CPair<ITransformation3DTo2D, CMeasurement>>();
            foreach (CMeasurement measurement in Measurements)
            {
                CScan scan = measurement as CScan;
                if (scan != null && !scan.Deleted)
                {
                    double scanProjectionDepth = CConfiguration.Instance.SystemSettings.ScanProjectionDepth;
                    ITransformation3DTo2D transformation = new CScanProjection(scan.Plane,
                        CurrentSensorLocation.Location, scan.GetDimension(), scanProjectionDepth);
                    result.Add(new CPair<ITransformation3DTo2D, CMeasurement>(transformation, scan));
                }
            }
            return result;
        }

        /// <summary>
        /// Selects manual, live lines whose folded slope exceeds maxSlopeAllowed. Since 50 grad is
        /// π/4 rad, that threshold is π/4. A candidate is kept only if its projection holds more
        /// than three real measurements. If it shares a line with a projection already kept, the
        /// one with more measurements wins, and a tie keeps the earlier one. A kept candidate also
        /// removes earlier entries whose key line it contains. The result pairs each surviving
        /// projection with no measurement.
        /// </summary>
        private IEnumerable<CPair<ITransformation3DTo2D, CMeasurement>> GetUnfoldProjections()
        {
            double maxSlopeAllowed = Math.PI / 2 - CUnitConverter.GradToRad(50);
            double depth = CConfiguration.Instance.SystemSettings.UnfoldDepth;
            double overWidth = CConfiguration.Instance.SystemSettings.UnfoldOverwidth;

            Dictionary<CLine, CProjectionData> dictionary = new Dictionary<CLine, CProjectionData>();

            foreach (CMeasurement measurement in Measurements)
            {
                if (!measurement.Deleted && !measurement.IsAutomaticMeasurement && measurement is CLine)
                {
                    CLine line = (CLine) measurement;
                    double angle = line.GetSlopeAngle();
                    // Folds the angle into the range ±π/2 so a line and its reverse compare alike.
                    // Example: -2.5 becomes -2.5 + π ≈ 0.64, which is below π/4, so that line is
                    // not used.
                    if (Math.Abs(angle) > Math.PI / 2)
                    {
                        angle -= Math.Sign(angle) * Math.PI;
                    }
                    if (Math.Abs(angle) > maxSlopeAllowed )
                    {
                        CUnfoldProjection unfoldProjection = new CUnfoldProjection(line.StartPoint.ModelPoint, line.EndPoint.ModelPoint, 
                            CurrentSensorLocation.Location ,depth, overWidth);
                        CProjectedMeasurementCollection projectionMeasurements = GetProjectionMeasurements(unfoldProjection);
                        if (projectionMeasurements.RealMeasurementCount > 3)
                        {
                            // Unfold projection can't add more than 2 projection measurements out of its line.
                            bool addProjection = true;
                            List<CLine> lineToRemove = new List<CLine>();
                            // An earlier projection that contains this line and has fewer real
                            // measurements is marked for removal; one with as many or more blocks
                            // the new candidate.
                            foreach (KeyValuePair<CLine, CProjectionData> pair in dictionary)
                            {
                                // Avoid duplication between two projections.
                                if (pair.Value.Measurements.Find(line) != null)
                                {
                                    if (pair.Value.Measurements.RealMeasurementCount < projectionMeasurements.RealMeasurementCount)
                                    {
                                        lineToRemove.Add(pair.Key);
                                    }
                                    else
                                    {
                                        addProjection = false;
                                    }
                                }
                            }
                            if(addProjection)
                            {
                                // Earlier entries whose key line the new projection contains are
                                // also dropped, so one line is not unfolded twice.
                                foreach (CLine lineInProjection in dictionary.Keys)
                                {
                                    if (projectionMeasurements.Find(lineInProjection) != null)
                                    {
                                        lineToRemove.Add(lineInProjection);
                                    }
                                }
                                foreach (CLine line1 in lineToRemove)
                                {
                                    dictionary.Remove(line1);
                                }
                                dictionary.Add(line, new CProjectionData(unfoldProjection, projectionMeasurements));
                            }
                        }
                    }
                }
            }
            List<CPair<ITransformation3DTo2D, CMeasurement>> result = new List<CPair<ITransformation3DTo2D, CMeasurement>>();
            foreach (CProjectionData projectionData in dictionary.Values)
            {
                result.Add(new CPair<ITransformation3DTo2D, CMeasurement>(projectionData.Projection, null));
            }
            return result;
        }

        /// <summary>
        /// Pairs an unfold projection with its projected measurements, so candidates can be
        /// compared by RealMeasurementCount and searched for shared lines.
        /// </summary>
        private class CProjectionData
        {
            private readonly ITransformation3DTo2D _Projection;
            private readonly CProjectedMeasurementCollection _Measurements;

            public ITransformation3DTo2D Projection
            {
                get { return _Projection; }
            }

            public CProjectedMeasurementCollection Measurements
            {
                get { return _Measurements; }
            }

            public CProjectionData(ITransformation3DTo2D p_Projection, CProjectedMeasurementCollection p_Measurements)
            {
                _Measurements = p_Measurements;
                _Projection = p_Projection;
            }
        }

        // Selective

        public virtual CMeasurement GetFirstActivableMeasurement(IsNotActivable p_IsNotActivable) {
            return _Memento.GetFirstActivableMeasurement(p_IsNotActivable);
        }

        public virtual CMeasurement GetLastActivableMeasurement(IsNotActivable p_IsNotActivable) {
            return _Memento.GetLastActivableMeasurement(p_IsNotActivable);
        }

        // Measurement collection 
        public virtual T GetFirstMeasurement<T>() where T : CMeasurement
        {
            // The as-cast returns null when nothing is found or the result is not a T.
            return Measurements.GetFirstMeasurement(typeof(T)) as T;
        }

        public virtual bool HasMeasurementCount(Type p_MeasurementType, int p_MinCount)
        {
            return Measurements.HasMeasurementCount(p_MeasurementType, p_MinCount);
        }


        public virtual CMeasurement GetFirstMeasurement()
        {
            return Measurements.GetFirstMeasurement();
        }

        public virtual T GetLastMeasurement<T>() where T : CMeasurement
        {
            return Measurements.GetLastMeasurement<T>();
        }

        public virtual CMeasurement GetLastMeasurement()
        {
            return Measurements.GetLastMeasurement();
        }

        public virtual CMeasurement GetPreviousMeasurement(CMeasurement p_Measurement)
        {
            return Measurements.GetPreviousMeasurement(p_Measurement);
        }

        public virtual T GetPreviousMeasurement<T>(CMeasurement p_Measurement) where T : CMeasurement
        {
            return Measurements.GetPreviousMeasurement(p_Measurement, typeof(T)) as T;
        }

        public virtual T GetNextMeasurement<T>(CMeasurement p_Measurement) where T : CMeasurement
        {
            return Measurements.GetNextMeasurement(p_Measurement, typeof(T)) as T;
        }

        public virtual CMeasurement GetNextMeasurement(CMeasurement p_Measurement)
        {
            return Measurements.GetNextMeasurement(p_Measurement);
        }

        /// <summary>
        /// These activation calls go to whichever memento is current, so after Undo or Redo they
        /// act on the swapped-in state.
        /// </summary>
        public virtual void ActivateNext(IsNotActivable p_IsNotActivable) {
            _Memento.ActivateNext(p_IsNotActivable);
        }

        public virtual void ActivatePrev(IsNotActivable p_IsNotActivable) {
            _Memento.ActivatePrev(p_IsNotActivable);
        }

        public virtual void ActivateLast(IsNotActivable p_IsNotActivable) {
            _Memento.ActivateLast(p_IsNotActivable);
        }

        public virtual void ActivateLast<T>(IsNotActivable p_IsNotActivable) where T : CMeasurement {
            _Memento.ActivateLast<T>(p_IsNotActivable);
        }

        public virtual void ActivateMeasurement(CMeasurement p_Measurement, IsNotActivable p_IsNotActivable) {
            _Memento.ActivateMeasurement(p_Measurement, p_IsNotActivable);
        }

        public virtual void UpdateActiveElements(IsNotActivable p_IsNotActivable) {
            _Memento.UpdateActiveElements(p_IsNotActivable);
        }

        public virtual bool SelectMeasurement(CMeasurement p_Measurement, IsNotActivable p_IsNotActivable)
        {
            return _Memento.SelectMeasurement(p_Measurement, p_IsNotActivable);
        }

        public virtual CTemporaryLine GetProposedLine()
        {
            return _Memento.GetProposedLine();
        }

        // Line management
        public virtual bool IsPolygonStartPoint(CPoint p_Point)
        {
            return Measurements.IsPolygonStartPoint(p_Point);
        }

        public virtual bool IsNeverEndpoint(CPoint p_Point)
        {
            return Measurements.IsNeverEndpoint(p_Point);
        }

        public virtual bool IsOldestLineWithStartPoint(CLine p_Line)
        {
            return Measurements.IsOldestLineWithStartPoint(p_Line);
        }

        public virtual bool IsUsedInSequence(CMeasurement p_Measurement)
        {
            return Measurements.IsUsedInSequence(p_Measurement);
        }

        public virtual bool IsUsedInScan(CMeasurement p_Measurement)
        {
            return Measurements.IsUsedInScan(p_Measurement);
        }

        public virtual bool IsUsedInSurfaceScan(CMeasurement p_Measurement)
        {
            return Measurements.IsUsedInSurfaceScan(p_Measurement);
        }

        public virtual bool IsUsedInAreaVol(CMeasurement p_Measurement)
        {
            return Measurements.IsUsedInAreaVol(p_Measurement);
        }

        public virtual bool IsUsedInCircle(CMeasurement p_Measurement)
        {
            return Measurements.IsUsedInCircle(p_Measurement);
        }

        /// <summary>
        /// Returns the current memento's instance matching a measurement, or an id in the overload.
        /// The editing methods call it before changing anything so the change lands on that
        /// instance.
        /// </summary>
        public virtual CMeasurement FindInCurrentMemento(CMeasurement p_Measurement)
        {
            return Measurements.Find(p_Measurement);
        }
        public virtual CMeasurement FindInCurrentMemento(string p_MeasurementId)
        {
            return Measurements.Find(p_MeasurementId);
        }

        public virtual CSnapshot FindPointsSnapshot(string p_PointId)
        {
            // Matches a snapshot by comparing its AssociatedPointId string with the point id, not
            // by reference.
            return (CSnapshot) Measurements.Find(p_M => (p_M is CSnapshot) && ((CSnapshot) p_M).AssociatedPointId == p_PointId);
        }

        public virtual CCircle FindCircle(CPoint p_Center)
        {
            return Measurements.FindCircle(p_Center);
        }

        public virtual bool ContainsBuilder()
        {
            return Measurements.ContainsBuilder();
        }

        public virtual CMeasurementBuilder GetLastBuilder()
        {
            return Measurements.GetLastBuilder();
        }

        public virtual bool CheckForOtherBuilders(out CHiddenPointBuilder p_HiddenPointBuilder, out CMeasurementBuilder p_OtherBuilder)
        {
            return Measurements.CheckForOtherBuilders(out p_HiddenPointBuilder, out p_OtherBuilder);
        }

        /// <summary>
        /// Makes sure a sensor location exists, from the first point or else the first secure
        /// point. It then resolves every builder. A set-out builder with targeted points becomes a
        /// set-out, and an alignment builder becomes an alignment, each with its base point moved
        /// onto the first cloud point. Every builder is then removed for good. Each removal clears
        /// undo and redo, and each added measurement sends its own notification.
        /// </summary>
        public virtual void PrepareForSaving()
        {
            lock (this)
            {
                if (CurrentSensorLocation == null)
                {
                    CPoint firstPoint = (CPoint) Measurements.GetFirstMeasurement(typeof(CPoint));
                    if (firstPoint != null)
                    {
                        SetCurrentSensorLocation(firstPoint.SensorPoint);
                    }
                }

                if (CurrentSensorLocation == null)
                {
                    CSecurePoint firstSecurePoint = (CSecurePoint) Measurements.GetFirstMeasurement(typeof (CSecurePoint));
                    if (firstSecurePoint != null)
                    {
                        SetCurrentSensorLocation(firstSecurePoint.SensorPoint);
                    }
                }

                // Delete all builders and create their final measurements (if any).
                for (CMeasurement measurement = Measurements.GetFirstBuilder(); measurement != null; measurement = Measurements.GetFirstBuilder())
                {
                    // The loop reads the first builder again after each permanent removal and ends
                    // when none is left; builders of other kinds are removed without producing a
                    // measurement.
                    if (measurement is CProjectionSetOutBuilder)
                    {
                        CProjectionSetOutBuilder pointPickingBuilder = (CProjectionSetOutBuilder) measurement;
                        if (pointPickingBuilder.TargetedPoints.Count > 0)
                        {
                            CProjectionSetOut projectionSetOut = pointPickingBuilder.ToProjectionSetOut();
                            CAlignment alignment = projectionSetOut.Alignment;
                            SetBasePointOnFirstCloudPoint(alignment);
                            AddMeasurement(projectionSetOut, false, false);
                        }
                    } else if (measurement is CAlignmentBuilder) {
                        CAlignment alignment = ((CAlignmentBuilder) measurement).ToAlignement();
                        SetBasePointOnFirstCloudPoint(alignment);
                        AddMeasurement(alignment, false, false);
                    }
                    PermanentlyDeleteMeasurementFromAllMementos(measurement);
                }
            }
        }

        /// <summary>
        /// For imported clouds only, shifts the base point by the first cloud point's offset from
        /// the cloud origin, in the 2D frame of the surface projection. Example: first point (12,
        /// 7), origin (10, 5) and base (100, 200) give (102, 202). Needs at least one cloud point;
        /// other cloud types keep their base point.
        /// </summary>
        private static void SetBasePointOnFirstCloudPoint(CAlignment p_Alignment)
        {
            CImportedPointCloud cloud = p_Alignment.PointCloud as CImportedPointCloud;
            if (cloud != null)
            {
                CPoint2D firstCloudPoint = cloud.GetCloudPoints()[0];
                CPoint2D cloudOrigin = cloud.GetCloudOrigin();
                CPoint2D basepPointOriginal =
                    p_Alignment.BasePoint.ToPoint2D(p_Alignment.ProjectionSurface.Projection);
                double baseEast = (firstCloudPoint.X - cloudOrigin.X) + basepPointOriginal.X;
                double baseNorth = (firstCloudPoint.Y - cloudOrigin.Y) + basepPointOriginal.Y;
                CPoint2D baseOnFirstPoint = new CPoint2D(baseEast, baseNorth);
                p_Alignment.SetBasePoint(baseOnFirstPoint);
            }
        }


        public virtual bool SameSequenceExists(List<CSequenceItem> p_Items)
        {
            return Measurements.SameSequenceExists(p_Items);
        }

        #region Overrides of Object

        /// <summary>
        /// A header with the name, then one line per measurement the collection enumerates;
        /// NotifyModelChanged logs this on every change.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Measurement File: ");
            builder.AppendLine(_Name);
            foreach (CMeasurement measurement in Measurements)
            {
                builder.AppendLine(measurement.ToString());
            }
            return builder.ToString();
        }
        #endregion

        /// <summary>
        /// Copies the metadata and a clone of the current memento, but not the undo and redo
        /// snapshots, IsUnsaved, the last secure point number or ModelChanged handlers. The
        /// initializer assigns CurrentSensorLocation before it replaces _Memento, so that
        /// assignment goes into the new instance's empty memento, and the clone's location is
        /// whatever the cloned memento holds.
        /// </summary>
        public virtual CMeasurementFile Clone()
        {
            CMeasurementFile measurementFile = new CMeasurementFile
                                        {
                                            Name = _Name,
                                            DisplayName = _DisplayName,
                                            ApplicationId = _ApplicationId,
                                            SoftwareVersion = _SoftwareVersion,
                                            Description = _Description,
                                            CurrentSensorLocation = CurrentSensorLocation,
                                            BasicType = _BasicType,
                                            ProjectName = _ProjectName,
                                            _Memento = _Memento.Clone()
                                        };
            return measurementFile;
        }
        #endregion Public
    }
}
