/*
 * Holds one editing state for a set of measurements, such as a snapshot kept for undo. It keeps
 * the full measurement list, a filtered "projected" list built for the current 2D projection, the
 * sensor location, and the active and current selection. SetProjectionMeasurements and
 * UpdateProjectionMeasurements rebuild the projected list through GetProjectionMeasurements, which
 * filters the full list. UpdateActiveElements and the Activate/Select methods then fit the
 * selection to that projected list, using the caller's IsNotActivable delegate to skip items.
 * Clone copies both collections so that each snapshot has its own lists. Building the list and
 * proposing a line lock on the memento itself, while UpdateActiveElements locks on the projected
 * collection object.
 */
namespace CyleNor.GeoModel.Common
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using log4net;
    using CyleNor.Core.ExceptionManagement;
    using CyleNor.Core.GeoMath;

    /// <summary>
    ///  Implements the Memento design pattern for undo purposes
    /// </summary>
    internal class CMemento
    {
        #region Private fields

        /// <summary>
        /// A single static instance, so every memento whose list field is null returns this same
        /// object from Measurements and from EmptyCollection.
        /// </summary>
        private static readonly CMeasurementCollection _EmptyCollection = new CMeasurementCollection();

        /// <summary>
        /// The list of the measurements stored in the State
        /// </summary>
        private CMeasurementCollection _Measurements;

        /// <summary>
        /// The projected list of the measurements stored in the State
        /// </summary>
        private CProjectedMeasurementCollection _ProjectedMeasurements;

        ///<summary>
        /// The Origin of the view
        ///</summary>        
        private CSensorLocation _SensorLocation;

        /// <summary>
        /// The Active Point
        /// </summary>
        private CPoint _ActivePoint;

        /// <summary>
        /// The reference of the Active measurement
        /// </summary>
        private CMeasurement _ActiveMeasurement;

        /// <summary>
        /// The Current measurement
        /// </summary>
        private CMeasurement _CurrentMeasurement;

        /// <summary>
        /// Projection, on which the 2D Measurements are calculated
        /// </summary>
        private ITransformation3DTo2D _Projection;

        /// <summary>
        /// Used to determine if posible to change projection
        /// </summary>
        private CMeasurement _LastSelectiveMeasurement;
        /// <summary>
        /// Created once per instance in the constructor; Clone copies the reference, so a clone
        /// logs through the same logger.
        /// </summary>
        private readonly ILog _Logger;

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Gets or sets the list of the measurements
        /// </summary>
        public CMeasurementCollection Measurements
        {
            // The field is only null if a caller assigns null through the setter, because the
            // constructor and Reset always create a collection; the getter then falls back to the
            // shared empty collection instead of returning null.
            get { return this._Measurements ?? _EmptyCollection; }
            set { this._Measurements = value; }
        }

        /// <summary>
        /// Gets or sets the sensor location geodatic position
        /// </summary>
        public CSensorLocation SensorLocation
        {
            get
            {
                return this._SensorLocation;
            }
            set
            {
                this._SensorLocation = value;
            }
        }

        /// <summary>
        /// Gets the used projection
        /// </summary>
        public ITransformation3DTo2D Projection
        {
            get { return this._Projection; }
        }

        /// <summary>
        /// Gets the projected list of the measurements stored in the State
        /// </summary>
        public CProjectedMeasurementCollection ProjectedMeasurements
        {
            get { return this._ProjectedMeasurements; }
        }

        /// <summary>
        /// Gets or sets the Active Point
        /// </summary>
        public CPoint ActivePoint
        {
            get { return this._ActivePoint; }
            set { this._ActivePoint = value; }
        }

        /// <summary>
        /// Gets or sets the reference of the Active measurement
        /// </summary>
        public CMeasurement ActiveMeasurement
        {
            get { return this._ActiveMeasurement; }
            set { this._ActiveMeasurement = value; }
        }

        /// <summary>
        /// Gets or sets the current measurement
        /// </summary>
        public CMeasurement CurrentMeasurement
        {
            get { return this._CurrentMeasurement; }
            set { this._CurrentMeasurement = value; }
        }

        /// <summary>
        /// Gets the empty measurement collection
        /// </summary>
        public static CMeasurementCollection EmptyCollection
        {
            get { return _EmptyCollection; }
        }

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Creates a new instance
        /// </summary>
        internal CMemento()
        {
            // Starts on the default ground-view projection with no selective cutoff.
            // _ProjectedMeasurements stays null until a Set/Update/GetLast call builds it, which
            // is why several methods check it for null.
            this._Projection = CTransformationToGroundView.Default;
            this._LastSelectiveMeasurement = null;
            this._Measurements = new CMeasurementCollection();
            this._Logger = LogManager.GetLogger(EPackages.GeoModel.ToString());
        }

        #endregion Constructor / Destructor

        #region Methods

        /// <summary>
        /// Sets the new Name in the measurements
        /// </summary>
        /// <param name="p_Name">New name</param>
        internal void SetMeasurementFileName(string p_Name)
        {
            // Walks the full stored list, not the projected subset.
            foreach (CMeasurement measurement in this._Measurements)
            {
                measurement.SetMeasurementFile(p_Name);
            }
        }

        /// <summary>
        /// Permanently deletes a measurement from the list of measurements
        /// </summary>
        /// <param name="p_Measurement">Measurement which should be removed</param>
        internal virtual void PermanentlyDeleteMeasurement(CMeasurement p_Measurement)
        {
            // Removes the measurement from both lists so the projected view stays consistent
            // without a rebuild. The projected list may still be null if no projection has been
            // built yet.
            this._Measurements.PermanentlyDeleteMeasurement(p_Measurement);
            if (this._ProjectedMeasurements != null)
            {
                this._ProjectedMeasurements.PermanentlyDeleteMeasurement(p_Measurement);
            }
        }

        /// <summary>
        /// Deletes a collection of measurements from the list of measurements
        /// </summary>
        /// <param name="p_Measurements">List of measurements which should be removed</param>
        internal virtual void PermanentlyDeleteMeasurements(IList<CMeasurement> p_Measurements)
        {
            // Same two-list removal as the single-item version, for a batch of measurements.
            this._Measurements.PermanentlyDeleteMeasurements(p_Measurements);
            if (this._ProjectedMeasurements != null)
            {
                this._ProjectedMeasurements.PermanentlyDeleteMeasurements(p_Measurements);
            }
        }

        /// <summary>
        /// Sets the projection
        /// </summary>
        /// <param name="p_Projection">New projected plane</param>
        internal void SetProjectionMeasurements(ITransformation3DTo2D p_Projection)
        {
            // A null last-selective measurement means no index cutoff, so only IsInProjection
            // decides which measurements are kept.
            this.SetProjectionMeasurements(p_Projection, null);
        }

        /// <summary>
        /// Sets the projection
        /// </summary>
        /// <param name="p_Projection">New projected plane</param>
        /// <param name="p_LastSelective">Last measurement where selective delete was done</param>
        internal void SetProjectionMeasurements(ITransformation3DTo2D p_Projection, CMeasurement p_LastSelective)
        {
            // Rebuilds only when the projection or the selective cutoff differs from the stored
            // one (compared with !=). If both are unchanged, the projected list is left as it is
            // even if measurements changed since; UpdateProjectionMeasurements covers that case.
            if (p_Projection != this._Projection || p_LastSelective != this._LastSelectiveMeasurement)
            {
                this._Projection = p_Projection;
                this._LastSelectiveMeasurement = p_LastSelective;
                this._ProjectedMeasurements = this.GetProjectionMeasurements(p_Projection, p_LastSelective);

                // After a rebuild, the last alignment visible in the new projection gets its
                // reference dimension from the freshly projected set, so it matches the new view.
                CAlignment alignment = this._ProjectedMeasurements.GetLastMeasurement<CAlignment>();
                if (alignment != null)
                {
                    alignment.ReferenceDimension = this.GetReferenceDimension();
                }
            }
        }

        /// <summary>
        /// Gets the reference dimension.
        /// Dependent on the projection the width / height is mirrored
        /// in this case it might happen that a wrong dimension is used
        /// </summary>
        internal CDimension2D GetReferenceDimension()
        {
            // Reads the dimension from the projected list under the stored projection, so it needs
            // a projected list that has already been built.
            return this._ProjectedMeasurements.GetDimension2D(this._Projection, false);
        }

        /// <summary>
        /// Updates the projected measurements
        /// </summary>
        internal void UpdateProjectionMeasurements()
        {
            // Rebuilds unconditionally with the stored projection and cutoff, for when the
            // measurements themselves have changed.
            this._ProjectedMeasurements = this.GetProjectionMeasurements(this._Projection, this._LastSelectiveMeasurement);
        }

        /// <summary>
        /// Gets the measuremnts projected as projection
        /// </summary>
        /// <param name="p_Projection">Projection</param>
        internal CProjectedMeasurementCollection GetProjectionMeasurements(ITransformation3DTo2D p_Projection)
        {
            return this.GetProjectionMeasurements(p_Projection, null);
        }

        private CProjectedMeasurementCollection GetProjectionMeasurements(ITransformation3DTo2D p_Projection, CMeasurement p_LastSelective)
        {
            var measurements = this.Measurements;
            // By default the cutoff is Count, so the test index > lastSelectiveIndex can never
            // pass and only IsInProjection decides.
            int lastSelectiveIndex = measurements.Count;

            if (p_LastSelective != null)
            {
                // With a cutoff, every measurement after it is kept whatever the projection. For
                // example, with five measurements and the cutoff at index 2, indices 3 and 4 are
                // always kept, while 0 to 2 must pass IsInProjection.
                lastSelectiveIndex = measurements.IndexOf(p_LastSelective);
            }

            var result = new CProjectedMeasurementCollection();

            // Locks on the memento instance. UpdateActiveElements locks on the projected
            // collection instead, so the two locks do not exclude each other.
            Monitor.Enter(this);
            try
            {
                for (int index = 0; index < measurements.Count; index++)
                {
                    // Deleted measurements are never projected, even those after the selective
                    // cutoff.
                    if (measurements[index].Deleted == false)
                    {
                        // IsInProjection receives the whole list as context, not just the
                        // measurement being tested.
                        if (measurements[index].IsInProjection(p_Projection, measurements) || index > lastSelectiveIndex)
                        {
                            result.Add(measurements[index]);
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            return result;
        }

        /// <summary>
        /// Constructs a temporary line based on the current active measurement.
        /// Condition: A line is the ActiveMeasurement and may not be part of a line - loop
        /// </summary>
        internal CTemporaryLine GetProposedLine()
        {
            CTemporaryLine temporaryLine = null;

            CLine line = this.ActiveMeasurement as CLine;

            Monitor.Enter(this);
            try
            {
                // Proposes a closing line only when the active line's end point touches exactly
                // one line (an open end) and its start point touches two (it continues an existing
                // chain).
                if (line != null
                    && !line.Deleted
                    && CLine.GetLinesFromPoint(line.EndPoint, this._Measurements, true, true).Count == 1
                    && CLine.GetLinesFromPoint(line.StartPoint, this._Measurements, true, true).Count == 2)
                {
                    // The proposed line runs from the active line's end back to the first point of
                    // the open polygon. It is only offered when that point is visible in the
                    // current projection.
                    CPoint otherStart = this._Measurements.GetFirstPointInOpenPolygon(line);
                    if (otherStart != null && this._ProjectedMeasurements.ContainsMeasurement(otherStart))
                    {
                        temporaryLine = new CTemporaryLine(line.EndPoint, otherStart);
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }

            // Null means no closing line can be proposed.
            return temporaryLine;
        }

        public void UpdateActiveElements(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            // Makes sure a projected list exists before it is used as the lock object below.
            if (this._ProjectedMeasurements == null)
            {
                this.UpdateProjectionMeasurements();
            }

            // Keeps the reference that was locked, because UpdateProjectionMeasurements inside the
            // block may replace the field and Monitor.Exit must release the same object that was
            // entered.
            CProjectedMeasurementCollection lockObject = this._ProjectedMeasurements;
            Monitor.Enter(lockObject);
            try
            {
                // If the active measurement or point cannot be found in the projected list, the
                // list is treated as stale and rebuilt before the selection is adjusted.
                if ((this._ActiveMeasurement != null && this._ProjectedMeasurements.Find(this._ActiveMeasurement) == null)
                  || (this._ActivePoint != null && this._ProjectedMeasurements.Find(this._ActivePoint) == null))
                {
                    this._Logger.Debug("Memento - update active elements: Update projeced measurments first!");
                    // Recalculate
                    this.UpdateProjectionMeasurements();
                }

                // If there is still no projected list, every selection field is cleared rather
                // than left pointing at measurements outside the view.
                if (this._ProjectedMeasurements == null)
                {
                    this._CurrentMeasurement = null;
                    this._ActiveMeasurement = null;
                    this._ActivePoint = null;

                    return;
                }

                // Find maps the stored reference to its entry in the projected list, or to null if
                // it is absent. A current measurement that is deleted or not activable is then
                // dropped.
                this._CurrentMeasurement = this._ProjectedMeasurements.Find(this._CurrentMeasurement);
                if (this._CurrentMeasurement != null)
                {
                    if (this._CurrentMeasurement.Deleted || p_IsNotActivable(this._CurrentMeasurement))
                    {
                        this._CurrentMeasurement = null;
                    }
                }

                // Same lookup and filtering for the active measurement; the setter on the next
                // branch has the same effect as writing the field.
                this._ActiveMeasurement = this._ProjectedMeasurements.Find(this.ActiveMeasurement);
                if (this._ActiveMeasurement != null)
                {
                    if (this._ActiveMeasurement.Deleted || p_IsNotActivable(this._ActiveMeasurement))
                    {
                        this.ActiveMeasurement = null;
                    }
                }

                // The active point is only re-found in the projected list, not checked for
                // deletion or activability.
                this._ActivePoint = (CPoint)this._ProjectedMeasurements.Find(this.ActivePoint);

                // With nothing active, a current line that does not start at the active point
                // becomes active, and its end point becomes the active point.
                if (this._ActiveMeasurement == null
                    && this._CurrentMeasurement != null
                    && this._CurrentMeasurement is CLine && ((CLine)this._CurrentMeasurement).StartPoint != this._ActivePoint)
                {
                    this.ActiveMeasurement = this.CurrentMeasurement;

                    if (this._ActiveMeasurement is CLine)
                    {
                        this._ActivePoint = ((CLine)(this.ActiveMeasurement)).EndPoint;
                    }
                    else
                    {
                        this._ActivePoint = null;
                    }
                }
                else if (this._CurrentMeasurement is CPoint)
                {
                    // The current measurement is currently been changed, 
                    // calculate the active measurement
                    this._ActivePoint = (CPoint)this._CurrentMeasurement;
                }
                else if (this.CurrentMeasurement is CCircle)
                {
                    // A current circle always becomes active, even over an existing active
                    // measurement, with its center as the active point.
                    this._ActiveMeasurement = this._CurrentMeasurement;
                    this._ActivePoint = ((CCircle)this._ActiveMeasurement).Center;
                }
                else if ((this._ActiveMeasurement == null && (this._CurrentMeasurement is CSequence || this._CurrentMeasurement is CAreaVol || this._CurrentMeasurement is CScan)) || this._CurrentMeasurement is CProjectionSurface)
                {
                    // Sequences, area/volumes and scans take over only when nothing is active; a
                    // projection surface always does. None of these has an active point.
                    this._ActiveMeasurement = this._CurrentMeasurement;
                    this._ActivePoint = null;
                }
            }
            finally
            {
                Monitor.Exit(lockObject);
            }
        }

        private T GetLastActivableMeasurement<T>(CMeasurementFile.IsNotActivable p_IsNotActivable) where T : CMeasurement
        {
            // Rebuilds the projected list from the stored settings before searching, so the result
            // reflects the current measurements.
            this._ProjectedMeasurements = this.GetProjectionMeasurements(this._Projection, this._LastSelectiveMeasurement);
            if (this._ProjectedMeasurements == null)
            {
                // speeds up draw events
                // seen as irrelevant for display
                return default(T);
            }

            var measurement = (CMeasurement)this._ProjectedMeasurements.GetLastMeasurement<T>();
            // Walks backwards through measurements of type T only, skipping any that the delegate
            // rejects; returns null if none qualifies.
            while (measurement != null && p_IsNotActivable(measurement))
            {
                measurement = this._ProjectedMeasurements.GetPreviousMeasurement(measurement, typeof(T));
            }

            return measurement as T;
        }

        public CMeasurement GetLastActivableMeasurement(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            // Like the generic version, this rebuilds the projected list first; other callers then
            // see the refreshed field.
            this._ProjectedMeasurements = this.GetProjectionMeasurements(this._Projection, this._LastSelectiveMeasurement);
            if (this._ProjectedMeasurements == null)
            {
                // speeds up draw events
                // seen as irrelevant for display
                return null;
            }

            // Searches backwards from the last projected measurement of any type until one is
            // activable.
            var measurement = this._ProjectedMeasurements.GetLastMeasurement();
            while (measurement != null && p_IsNotActivable(measurement))
            {
                measurement = this._ProjectedMeasurements.GetPreviousMeasurement(measurement, null);
            }

            return measurement;
        }

        public CMeasurement GetFirstActivableMeasurement(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            // Unlike the "last" searches, this does not rebuild the list; it uses whatever
            // projected list already exists and returns null if there is none.
            if (this._ProjectedMeasurements == null)
            {
                // speeds up draw events
                // seen as irrelevant for display
                return null;
            }

            var measurement = this._ProjectedMeasurements.GetFirstMeasurement(null);
            while (measurement != null && p_IsNotActivable(measurement))
            {
                measurement = this._ProjectedMeasurements.GetNextMeasurement(measurement, null);
            }

            return measurement;
        }

        public void ActivateNext(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            if (this._ProjectedMeasurements == null)
            {
                // speeds up draw events
                // seen as irrelevant for display
                return;
            }

            // The active measurement takes priority; the active point is used only when no
            // measurement is active.
            var oldActive = this._ActiveMeasurement ?? (CMeasurement)this._ActivePoint;
            // Calling this also rebuilds _ProjectedMeasurements, so the Contains checks below test
            // against the fresh list. Activation stops if the current item is already the last
            // activable one.
            var lastActivable = this.GetLastActivableMeasurement(p_IsNotActivable);
            if (oldActive == lastActivable)
            {
                return;
            }

            // Steps through the full list in its own order, skipping items that are not activable
            // or not in the projected view. If the end is reached, it falls back to the last
            // activable item; for example, if only hidden items follow, the last visible activable
            // item is chosen.
            CMeasurement found = this._Measurements.GetNextMeasurement(oldActive, null);
            while (found != null && (p_IsNotActivable(found) || !this._ProjectedMeasurements.Contains(found)))
            {
                found = this._Measurements.GetNextMeasurement(found, null);
            }

            if (found == null)
            {
                found = lastActivable;
            }

            this.ActivateMeasurement(found, p_IsNotActivable);
        }

        public void ActivatePrev(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            if (this._ProjectedMeasurements == null)
            {
                // speeds up draw events
                // seen as irrelevant for display
                return;
            }

            var oldActive = this._ActiveMeasurement ?? this._ActivePoint as CMeasurement;
            // Does not rebuild the projected list, unlike ActivateNext, so the existing view is
            // used.
            var firstActivable = this.GetFirstActivableMeasurement(p_IsNotActivable);
            if (oldActive == firstActivable)
            {
                return;
            }

            // Walks backwards through the full list with the same skip rules, falling back to the
            // first activable item when the start is reached.
            CMeasurement found = this._Measurements.GetPreviousMeasurement(oldActive);
            while (found != null && (p_IsNotActivable(found) || !this._ProjectedMeasurements.Contains(found)))
            {
                found = this._Measurements.GetPreviousMeasurement(found);
            }

            if (found == null)
            {
                found = firstActivable;
            }

            this.ActivateMeasurement(found, p_IsNotActivable);
        }

        public void ActivateLast(CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            // If nothing is activable, the null result clears the selection.
            var found = this.GetLastActivableMeasurement(p_IsNotActivable);
            this.ActivateMeasurement(found, p_IsNotActivable);
        }

        public void ActivateLast<T>(CMeasurementFile.IsNotActivable p_IsNotActivable) where T : CMeasurement
        {
            // Activates the last activable measurement of type T, or clears the selection if there
            // is none.
            CMeasurement found = this.GetLastActivableMeasurement<T>(p_IsNotActivable);
            this.ActivateMeasurement(found, p_IsNotActivable);
        }

        public void ActivateMeasurement(CMeasurement p_Measurement, CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            // Maps a measurement to the pair of active measurement and active point: a line gives
            // its end point; a circle gives its center; a point gives itself plus the first line
            // using it; anything else has no point. Null clears both.
            if (p_Measurement != null)
            {
                if (p_Measurement is CLine)
                {
                    var line = (CLine)p_Measurement;
                    this._ActivePoint = line.EndPoint;
                    this._ActiveMeasurement = line;
                }
                else if (p_Measurement is CCircle)
                {
                    this._ActivePoint = ((CCircle)p_Measurement).Center;
                    this._ActiveMeasurement = p_Measurement;
                }
                else if (p_Measurement is CPoint)
                {
                    this._ActivePoint = (CPoint)p_Measurement;
                    // Uses only lines present in the projected list; a point with no such line
                    // leaves no active measurement.
                    var lines = this._ProjectedMeasurements.GetLinesFromPoint(this._ActivePoint, false, true);
                    this._ActiveMeasurement = lines.Count > 0 ? lines[0] : null;
                }
                else
                {
                    this._ActivePoint = null;
                    this._ActiveMeasurement = p_Measurement;
                }
            }
            else
            {
                this._ActiveMeasurement = null;
                this._ActivePoint = null;
            }
        }

        /// <summary>
        /// Select that measurements that contains the given point and given line
        /// </summary>
        /// <param name="p_Measurement">The measurement which has been clicked</param>
        public bool SelectMeasurement(CMeasurement p_Measurement, CMeasurementFile.IsNotActivable p_IsNotActivable)
        {
            CMeasurement measurementToActivate = p_Measurement;

            // A clicked point is redirected to its circle if it is used in one, otherwise to its
            // first projected line. It is dropped only when it has no line and is itself not
            // activable.
            if (p_Measurement is CPoint)
            {
                var point = (CPoint)p_Measurement;

                if (this._Measurements.IsUsedInCircle(point))
                {
                    // FindCircle searches the projected list, so a circle outside the view gives
                    // null and the method returns false.
                    measurementToActivate = this._ProjectedMeasurements.FindCircle(point);
                }
                else
                {
                    List<CLine> lines = this._ProjectedMeasurements.GetLinesFromPoint(point, false, true);
                    if (lines.Count > 0)
                    {
                        measurementToActivate = lines[0];
                    }

                    // A not activatble measurement has been found,
                    // the point is not activatable as well
                    else if (p_IsNotActivable(point))
                    {
                        measurementToActivate = null;
                    }
                }
            }

            // Points are activated without a second activability check; any other candidate must
            // be activable. Returns true only when a selection was made.
            if (measurementToActivate != null && (!p_IsNotActivable(measurementToActivate) || measurementToActivate is CPoint))
            {
                ActivateMeasurement(measurementToActivate, p_IsNotActivable);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Resets the list of the measurements
        /// </summary>
        public void Reset()
        {
            // Replaces only the full list. The projected list, the selection and the projection
            // stay as they are until the next rebuild.
            this._Measurements = new CMeasurementCollection();
        }

        /// <summary>
        /// Creates a copy of the memento
        /// </summary>
        /// <returns>The copied memento object</returns>
        internal CMemento Clone()
        {
            // A shallow copy: the projection, sensor location, selection references and logger are
            // shared with the original. Only the two collections are replaced by their own clones
            // below.
            var memento = (CMemento)this.MemberwiseClone();

            if (this._Measurements != null)
            {
                memento._Measurements = (CMeasurementCollection)this._Measurements.Clone();
            }

            if (this._ProjectedMeasurements != null)
            {
                memento._ProjectedMeasurements = (CProjectedMeasurementCollection)this._ProjectedMeasurements.Clone();
            }

            // The clone's selection fields still hold the original references;
            // UpdateActiveElements maps them into its own projected list through Find.
            return memento;
        }

        #endregion Methods
    }
}
