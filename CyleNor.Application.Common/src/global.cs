/*
 * Shared application-layer types: dispatcher messages, observable wrappers, controller contracts
 * and enums used across measurement applications. CObservedErrors, CObservedFolderItem and
 * CObservedResult each hold one model object and raise their own change event after they mutate
 * it, so views can subscribe rather than poll. CObservedFolderItem casts its current folder to the
 * kind each operation needs, so callers must have opened the right folder level first.
 * CSpecialControllerManager registers ISpecialController instances by Name and answers aggregate
 * questions by scanning all of them.
 */
using System;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Core.Configuration;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Targeting.PointFinder;
using System.Collections.Generic;
using System.Drawing;

namespace CyleNor.Application.Common
{
    #region Messages

    /// <summary>
    /// Result message for an import, carrying the imported file path and a validity flag; both stay
    /// writable after construction.
    /// </summary>
    public class CMessageResultImport : CMessageResult
    {
        private string _ImportFile;
        private bool _IsValid;

        public string  ImportFile
        {
            get { return _ImportFile; }
            set { _ImportFile = value; }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        public CMessageResultImport(string p_ImportFile, bool p_IsValid)
        {
            _ImportFile = p_ImportFile;
            _IsValid = p_IsValid;
        }
    }


    /// <summary>
    /// Message for a iterate through auto scan views
    /// </summary>
    public class CMessageChangeAutoscanView : CDispatcherMessage
    {
        /// <summary>
        /// Readonly and set only in the constructor, so a dispatched view-change message cannot be
        /// altered by any receiver.
        /// </summary>
        private readonly EAutoscanView _View;
        
        public EAutoscanView View
        {
            get { return _View; }
        }

        /// <summary>
        /// The sender goes to CDispatcherMessage; the view is the only payload.
        /// </summary>
        public CMessageChangeAutoscanView(object p_Sender, EAutoscanView p_View)
            : base(p_Sender)
        {
            _View = p_View;
        }
    }
    #endregion


    #region Delegates

    public delegate void ErrorsChangedHandler(object p_Sender);

    /// <summary>
    /// Observable cursor over a CItemErrorFolder. FolderItem must be assigned before Items,
    /// CurrentItem or the move methods are used, because they all read through it. Unlike
    /// CObservedFolderItem, the cursor index lives here and not in the folder.
    /// </summary>
    public class CObservedErrors
    {
        public event ErrorsChangedHandler ErrorItemsChanged;

        private CItemErrorFolder _ErrorFolder;
        /// <summary>
        /// Not reset when FolderItem is replaced, so it can point past the new list until
        /// CurrentItem clamps it.
        /// </summary>
        private int _CurrentItemIndex;

        public CItemErrorFolder FolderItem
        {
            get { return _ErrorFolder; }
            set 
            { 
                // Notify runs after the field is stored, so handlers already see the new folder.
                _ErrorFolder = value;
                Notify();
            }
        }

        public List<CItemBase> Items
        {
            get { return _ErrorFolder.Items; }
        }

        public int CurrentItemIndex
        {
            get { return _CurrentItemIndex; }
            set { _CurrentItemIndex = value; }
        }

        /// <summary>
        /// Returns null for an empty folder. An index past the end is clamped to the last item and
        /// written back. For example, with 5 items and index 7 the index becomes 4 and Items[4] is
        /// returned.
        /// </summary>
        public CItemBase CurrentItem 
        {
            get
            {
                if (Items.Count == 0)
                {
                    return null;
                }
                if (CurrentItemIndex >= Items.Count)
                {
                    CurrentItemIndex = Items.Count - 1;
                }

                return Items[_CurrentItemIndex];
            }

            set
            {
                // Linear search using Equals. If no item matches, the loop ends with i equal to
                // Items.Count; the next get clamps it to the last item. For example, with 3 items
                // and an absent value, the index becomes 3 and the getter then returns Items[2].
                // The event fires in both cases.
                int i;
                for (i = 0; i < Items.Count; i++ )
                {
                    if (Items[i].Equals(value))
                    {
                        break;
                    }
                }
                CurrentItemIndex = i;
                Notify();
            }
        }

        /// <summary>
        /// Advances only while another item exists, so at the last index nothing changes and no
        /// event is raised. For example, with 4 items and index 3 it stays at 3.
        /// </summary>
        public void MoveNextItem()
        {
            if (_CurrentItemIndex < Items.Count - 1)
            {
                _CurrentItemIndex++;
                Notify();
            }
        }

        /// <summary>
        /// Stops at index 0 without raising the event.
        /// </summary>
        public void MovePrevItem()
        {
            if (_CurrentItemIndex > 0)
            {
                _CurrentItemIndex--;
                Notify();
            }
        }

        public void DeleteError(string p_ErrorId)
        {
            Notify();
        }

        /// <summary>
        /// The text is built from the id alone, without looking in the folder; id "12" gives "Error
        /// 12".
        /// </summary>
        public string GetItemDescription(string p_ErrorId)
        {
            return "Error " + p_ErrorId;
        }

        /// <summary>
        /// The null check guards against raising an event with no subscribers, which would throw a
        /// NullReferenceException.
        /// </summary>
        private void Notify()
        {
            if (ErrorItemsChanged != null)
            {
                ErrorItemsChanged(this);
            }
        }
    }

    public delegate void FolderChangedHandler(object p_Sender);

    public delegate void ToolFunction();

    /// <summary>
    /// Observable view of a CItemFolder used for navigation and for editing projects, measurement
    /// files and snapshots. The selection index is stored in the folder itself, so each folder
    /// keeps its own position when the wrapper switches between folders. Mutating methods cast the
    /// folder (or its parent) to CItemRoot or CItemProjectFolder; the wrong folder level throws
    /// InvalidCastException. Every successful mutation refreshes the items before raising
    /// FolderItemsChanged.
    /// </summary>
    public class CObservedFolderItem
    {
        public event FolderChangedHandler FolderItemsChanged;

        private CItemFolder _FolderItem;
        private ToolFunction _OpenItemCallback;
        private bool _IncludeTempFolder;

        public CItemFolder FolderItem
        {
            get { return _FolderItem; }
            set 
            { 
                _FolderItem = value;
                Notify();
            }
        }

        public List<CItemBase> Items
        {
            get { return _FolderItem.Items; }
        }

        /// <summary>
        /// Delegates to the folder, so the selection survives leaving the folder and coming back to
        /// it.
        /// </summary>
        public int CurrentItemIndex
        {
            get { return _FolderItem.CurrentItemIndex; }
            set { _FolderItem.CurrentItemIndex = value; }
        }

        /// <summary>
        /// Same clamping as the error cursor, except the clamped index is written into the folder:
        /// an index of 9 in a 6-item folder becomes 5 there.
        /// </summary>
        public CItemBase CurrentItem 
        {
            get
            {
                if (Items.Count == 0)
                {
                    return null;
                }
                if (CurrentItemIndex >= Items.Count)
                {
                    CurrentItemIndex = Items.Count - 1;
                }

                return Items[CurrentItemIndex];
            }

            // An unmatched value leaves the folder index at Items.Count; the getter then clamps it
            // to the last item.
            set
            {
                int i;
                for (i = 0; i < Items.Count; i++)
                {
                    if (Items[i].Equals(value))
                    {
                        break;
                    }
                }
                CurrentItemIndex = i;
                Notify();
            }
        }

        /// <summary>
        /// Casting a null Parent yields null. A parent that is not a CItemFolder throws
        /// InvalidCastException.
        /// </summary>
        public CItemFolder ParentFolder
        {
            get { return (CItemFolder)_FolderItem.Parent; }
        }

        /// <summary>
        /// Passed to the folder's MoveNextItem and MovePrevItem, which decide whether the temporary
        /// folder counts as a navigation stop.
        /// </summary>
        public bool IncludeTempFolder
        {
            get { return _IncludeTempFolder; }
            set { _IncludeTempFolder = value; }
        }

        /// <summary>
        /// The callback may be null; OpenItem then does nothing.
        /// </summary>
        public CObservedFolderItem(ToolFunction p_OpenItemCallback, bool p_IncludeTempFolder)
        {
            _OpenItemCallback = p_OpenItemCallback;
            _IncludeTempFolder = p_IncludeTempFolder;
        }

        /// <summary>
        /// The folder reports whether it actually moved; the event is raised only then.
        /// </summary>
        public void MoveNextItem()
        {
            if (_FolderItem.MoveNextItem(_IncludeTempFolder))
            {
                Notify();
            }
        }

        public void MovePrevItem()
        {
            if (_FolderItem.MovePrevItem(_IncludeTempFolder))
            {
                Notify();
            }
        }

        public void OpenItem()
        {
            if (_OpenItemCallback != null)
            {
                _OpenItemCallback();
            }
        }

        /// <summary>
        /// Valid only while the wrapper shows the root folder, because the cast to CItemRoot throws
        /// at any other level.
        /// </summary>
        public void AddNewProject(string p_Name, bool p_CreateMeasurementFile)
        {
            CItemRoot root = (CItemRoot)_FolderItem;
            root.AddNewProject(p_Name, p_CreateMeasurementFile);
            Notify();
        }

        /// <summary>
        /// Deletes the specified projects.
        /// </summary>
        /// <param name="p_ProjectFolders">The project folders.</param>
        public void DeleteProjects(List<CItemProjectFolder> p_ProjectFolders)
        {
            // Root-level operation like AddNewProject; one event is raised for the whole batch.
            CItemRoot root = (CItemRoot)_FolderItem;
            root.DeleteProjectFolders(p_ProjectFolders);
            Notify();
        }
        /// <summary>
        /// Deletes the specified project.
        /// </summary>
        /// <param name="p_ProjectFolder">The project folder.</param>
        public void DeleteProject(CItemProjectFolder p_ProjectFolder)
        {
            // Wraps the single folder in a list so single and batch deletes share one code path.
            DeleteProjects(new List<CItemProjectFolder>() { p_ProjectFolder });
        }

        /// <summary>
        /// Deletes the specified projects.
        /// </summary>
        /// <param name="p_ProjectNames">Names of the projects.</param>
        public void DeleteProjects(List<string> p_ProjectNames)
        {
            // Name-based variant of the batch delete; it needs the same root-level folder.
            CItemRoot root = (CItemRoot)_FolderItem;
            root.DeleteProjectFolders(p_ProjectNames);
            Notify();
        }
        /// <summary>
        /// Deletes the specified project.
        /// </summary>
        /// <param name="p_ProjectName">Name of the project.</param>
        public void DeleteProject(string p_ProjectName)
        {
            DeleteProjects(new List<string>() { p_ProjectName });
        }

        /// <summary>
        /// Requires the current folder to be a project folder. UpdateItems runs before Notify so
        /// handlers see the list without the deleted file.
        /// </summary>
        public void DeleteMeasurementFile(string p_Name)
        {
            CItemProjectFolder projectFolder = (CItemProjectFolder)_FolderItem;
            projectFolder.DeleteMeasurementFile(p_Name);
            projectFolder.UpdateItems();
            Notify();
        }

        /// <summary>
        /// Deletes the snapshot folder and all results inside that folder.
        /// </summary>
        /// <returns>True if all snapshots are deleted.
        /// False if there are snapshots that were not deleted (e. g. the measurement file is still open >> snapshots can't be deleted.</returns>
        public bool DeleteSnapshotFolder()
        {
            // Project-folder level. The result is read after UpdateItems: true only when
            // HasSnapshots reports none left.
            CItemProjectFolder projectFolder = (CItemProjectFolder)_FolderItem;
            projectFolder.DeleteAllSnapshots();
            _FolderItem.UpdateItems();
            Notify();

            return ((CItemProjectFolder)_FolderItem).HasSnapshots == false;
        }

        /// <summary>
        /// Here the current folder is a child of the project folder, so the parent is cast. If the
        /// deletion empties the current folder, the wrapper steps up to the parent and refreshes
        /// it. The field is assigned directly rather than through FolderItem, so only the single
        /// final Notify fires.
        /// </summary>
        public void DeleteSnapshotOrSecurePoint(string p_MeasurementId)
        {
            CItemProjectFolder projectFolder = (CItemProjectFolder)_FolderItem.Parent;
            projectFolder.DeleteSnapshotOrSecurePoint(p_MeasurementId);
            _FolderItem.UpdateItems();
            if (_FolderItem.Items.Count == 0)
            {
                _FolderItem = (CItemFolder)_FolderItem.Parent;
                _FolderItem.UpdateItems();
            }
            Notify();
        }

        /// <summary>
        /// Same step-up rule as DeleteSnapshotOrSecurePoint, applied to error snapshots.
        /// </summary>
        public void DeleteErrorSnapshot(string p_MeasurementId)
        {
            CItemProjectFolder projectFolder = (CItemProjectFolder)_FolderItem.Parent;
            projectFolder.DeleteErrorSnapshot(p_MeasurementId);
            _FolderItem.UpdateItems();
            if (_FolderItem.Items.Count == 0)
            {
                _FolderItem = (CItemFolder)_FolderItem.Parent;
                _FolderItem.UpdateItems();
            }
            Notify();
        }

        /// <summary>
        /// Finds the first item whose Name equals p_ItemName exactly (ordinal string equality).
        /// Returns null if there is none, as does GetItemDisplayName.
        /// </summary>
        public string GetItemDescription(string p_ItemName)
        {
            CItemBase item;
            item = _FolderItem.Items.Find(i => (p_ItemName == i.Name));
            if (item == null)
            {
                return null;
            }
            return item.Description;
        }

        public string GetItemDisplayName(string p_ItemName)
        {
            CItemBase item;
            item = _FolderItem.Items.Find(i => (p_ItemName == i.Name));
            if (item == null)
            {
                return null;
            }
            return item.DisplayName;
        }

        /// <summary>
        /// A display name that already exists in the folder is rejected with false before any
        /// lookup. Only CItemMeasurementFile items are actually given the new display name.
        /// </summary>
        public bool SetItemDisplayName(string p_ItemName, string p_DisplayName)
        {
            if (_FolderItem.ExistsDisplayName(p_DisplayName))
            {
                return false;
            }

            CItemBase item;
            item = _FolderItem.Items.Find(i => (p_ItemName == i.Name));
            if (item is CItemMeasurementFile)
            {
                ((CItemMeasurementFile)item).SetDisplayName(p_DisplayName);
            }
            Notify();

            return true;
        }

        /// <summary>
        /// An unknown name returns without raising the event. Only project folders are renamed.
        /// </summary>
        public void RenameItem(string p_ItemName, string p_NewName)
        {
            CItemBase item = _FolderItem.Items.Find(i => (p_ItemName == i.Name));
            if (item == null)
            {
                return;
            }

            if (item is CItemProjectFolder)
            {
                ((CItemProjectFolder)item).Rename(p_NewName);
            }

            Notify();
        }

        //-----------------------------------------------------------------------------------
        public int GetMeasurementFilesCount()
        {
            // Counts only items that are CItemMeasurementFile (subclasses included, via is) in the
            // current folder; subfolders and other items are ignored.
            int copyables = 0;
            foreach (CItemBase item in _FolderItem.Items)
            {
                if (item is CItemMeasurementFile)
                {
                    copyables++;
                }
            }
            return copyables;
        }

        private void Notify()
        {
            if (FolderItemsChanged != null)
            {
                FolderItemsChanged(this);
            }
        }
    }

    //-----------------------------------------------------------------------------------
    public class CObservedResult
    {
        /// <summary>
        /// Nested delegate type, so handlers are declared as CObservedResult.ValueChangedDelegate.
        /// </summary>
        public delegate void ValueChangedDelegate(Object p_Sender);

        public event ValueChangedDelegate ResultValueChanged;

        private string _ResultID;
        private EResultValueType _ValueType;
        private CResult _Result;
        private Image _Icon;

        public string ResultID
        {
            get { return _ResultID; }
            set { _ResultID = value; }
        }

        /// <summary>
        /// With no result set, the value is NaN rather than an exception, so callers test with
        /// double.IsNaN.
        /// </summary>
        public double Value
        {
            get 
            {
                if (_Result != null)
                {
                    return _Result.Value;
                }
                return double.NaN; 
            }
        }

        public CResult Result
        {
            get { return _Result; }
            // Assigning the same reference does nothing. A new reference is always stored, but the
            // event fires only when the old or new result is null or the values differ. For
            // example, replacing a result of 2.5 with another object holding 2.5 raises no event.
            // A NaN value always compares unequal, so it always notifies.
            set
            {
                if (value != _Result)
                {
                    CResult oldValue = _Result;
                    _Result = value;
                    if ((null == oldValue)
                        || (null == _Result)
                        || (_Result.Value != oldValue.Value))
                    {
                        NotifyValueChanged();
                    }
                }
            }
        }

        public EResultValueType ValueType
        {
            get { return _ValueType; }
            set { _ValueType = value; }
        }

        public Image Icon
        {
            get { return _Icon; }
            set { _Icon = value; }
        }

        /// <summary>
        /// Chains to the full constructor with no result, so Value reads NaN until Result is set.
        /// </summary>
        public CObservedResult(string p_ResultID, Image p_Icon, EResultValueType p_ResultType)
            : this(p_ResultID, p_Icon, p_ResultType, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CObservedResult"/> class.
        /// </summary>
        /// <param name="p_ResultID">The result ID.</param>
        /// <param name="p_Icon">The icon.</param>
        /// <param name="p_ResultType">Type of the result.</param>
        /// <param name="p_Result">The result.</param>
        public CObservedResult(string p_ResultID, Image p_Icon, EResultValueType p_ResultType, CResult p_Result)
        {
            _ValueType = p_ResultType;
            _ResultID = p_ResultID;
            // Assigns the field directly, bypassing the Result setter, so construction never
            // raises ResultValueChanged.
            _Result = p_Result;
            _Icon = p_Icon;
        }

        /// <summary>
        /// Notifies the value changed.
        /// </summary>
        private void NotifyValueChanged()
        {
            if (ResultValueChanged != null)
            {
                ResultValueChanged(this);
            }
        }
    }

    //-----------------------------------------------------------------------------------
    public enum EApplicationLock
    {
        /// <summary>
        /// Each member is a distinct single bit: 1, 2 and 4.
        /// </summary>
        Unlocked = 0x0001,
        LockedByOperation = 0x0002,
        LockedByApplication = 0x0004,
    }

    //-----------------------------------------------------------------------------------
    public interface IAppController : IViewController
    {
        /// <summary>
        /// Contract between the host and an application controller. The set-only properties are
        /// injected by the host; Activate, Deactivate, Close and ExitInstance drive the
        /// controller's lifecycle.
        /// </summary>
        string ApplicationID
        {
            get;
        }

        /// <summary>
        /// Tells the viewfinder which control flags from EViewfinderControlConfiguration apply
        /// while this controller is active.
        /// </summary>
        EViewfinderControlConfiguration ViewfinderControlConfiguration
        {
            get;
        }

        EApplicationLock IsLocked
        {
            get;
        }

        CMeasurementFile MeasurementFile
        {
            set;
        }

        CPointFinderInterface PointFinder
        {
            set;
        }

        ISensor Sensor
        {
            set;
        }

        bool IsSensorAccessible
        {
            get;
        }

        /// <summary>
        /// Read-only capability flags the host can query before routing distance responses or
        /// remote keys to the controller.
        /// </summary>
        bool IsDistEnabled
        {
            get;
        }

        /// <summary>
        /// CompensatorMessagesEnabled defines if connected sensor is supporting sensor messages of compensator state
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [compensator messages enabled]; otherwise, <c>false</c>.
        /// </value>
        bool CompensatorMessagesEnabled
        {
            get;
        }

        List<CObservedResult> Results
        {
            get;
        }

        /// <summary>
        /// Sets the common slider values.
        /// </summary>
        /// <value>The common slider values.</value>
        CCommonSliderValues CommonSliderValues
        {
            set;
        }

        CSpecialControllerManager SpecialControllerManager
        {
            set;
        }

        /// <summary>
        /// Activates the controller.
        /// </summary>
        void Activate(bool p_MeasurementApplicationChanged);

        /// <summary>
        /// Deactivates the controller.
        /// </summary>
        void Deactivate();

        /// <summary>
        /// Closes the controller.
        /// </summary>
        void Close();

        /// <summary>
        /// Unlocks the controller.
        /// </summary>
        bool Unlock(bool p_Force);

        void ExitInstance();

        CAppTool[] GetAppTools();

        /// <summary>
        /// Returns whether the response was handled, as ProcessRemoteKey does for key events.
        /// </summary>
        bool ProcessDistResponse(IResponse p_Response);

        bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent);

        void UpdateToolState();
    }

    //-----------------------------------------------------------------------------------
    [Flags]
    public enum EViewfinderControlConfiguration : uint
    {
        /// <summary>
        /// Normal is zero, the absence of every flag. Members combine bitwise: VerticalOnly |
        /// ToolKit equals 5, and each is tested with a mask.
        /// </summary>
        Normal = 0,
        VerticalOnly = 1,
        HorizontalOnly = 2,
        ToolKit = 4,
        HeightTracking = 8,

        /// <summary>
        /// The calibration crosshair and vindex modes use bits 0x10 to 0x40, apart from the axis
        /// and toolkit bits.
        /// </summary>
        CalibrationCrosshairLaser = 0x0010,
        CalibrationCrosshairViewfinder = 0x0020,
        CalibrationVindex = 0x0040,

        /// <summary>
        /// Highest bit used, 0x80; it can be combined with any of the other flags.
        /// </summary>
        RemoteControlDisabled = 0x0080,
    }

    /// <summary>
    /// Describes an application by id and name, and whether it works on measurement files.
    /// </summary>
    public interface IApplication
    {
        string ApplicationID
        {
            get;
        }

        string ApplicationName
        {
            get;
        }

        bool IsMeasurementApplication
        {
            get;
        }

        /// <summary>
        /// Lets an application accept or refuse opening a given measurement file.
        /// </summary>
        bool IsMeasurementFileOpenAllowed(CMeasurementFile p_MeasurementFile);
    }

    //-----------------------------------------------------------------------------------
    public interface IMeasurementAppController : IAppController
    {
        /// <summary>
        /// Extends the controller contract with the active measurement and point, sketch sizing and
        /// builder handling for measurement applications.
        /// </summary>
        string MeasurementFileApplicationID
        {
            get;
        }

        CMeasurement ActiveMeasurement
        {
            get;
        }

        CPoint ActivePoint
        {
            get;
        }

        bool IsReferenceHeightRequired
        {
            get;
        }

        /// <summary>
        /// Gets the sketch dimension.
        /// </summary>
        /// <param name="p_SensorLocation">The sensor location.</param>
        /// <returns></returns>
        CDimension2D GetSketchDimension(CProjectedMeasurementCollection p_ProjectedMeasurements, ITransformation3DTo2D p_Projection, CSensorLocation p_SensorLocation,
            bool p_IsCloudPointSelectable, bool p_IncludeAllMeasurements);

        /// <summary>
        /// Returns a bool for the finished builder, like the Process methods of the base
        /// controller.
        /// </summary>
        bool ProcessBuilderCompleted(CMeasurementBuilder p_HiddenPointBuilder);

        /// <summary>
        /// Sets the results to their current state.
        /// </summary>
        void SetResults();

        void SetModelChangedHandler(CMeasurementFile.ModelChangedHandler p_Handler);

        void UpdateActiveElements();
 
    }

    //-----------------------------------------------------------------------------------
    public enum EAutoscanView : int
    {
        /// <summary>
        /// Implicit values: Sketch is 0 and Viewfinder is 1; the default of an uninitialised field
        /// is Sketch.
        /// </summary>
        Sketch,
        Viewfinder,
    }

    //-----------------------------------------------------------------------------------
    public enum ESensorMovementDirection
    {
        /// <summary>
        /// None is 0, so a default-initialised direction means no movement. All is last, after the
        /// four single directions.
        /// </summary>
        None,
        Up,
        Down,
        Left,
        Right,
        All
    }

    //-----------------------------------------------------------------------------------
    public enum ESnapPointAction
    {
        /// <summary>
        /// CreateNewPoint is 0, so it is the default value.
        /// </summary>
        CreateNewPoint,
        UseSnapPoint,
        Cancel
    }

    //-----------------------------------------------------------------------------------
    public interface ISpecialController
    {
        /// <summary>
        /// Contract for a controller registered with CSpecialControllerManager. Name is its
        /// dictionary key there, so each registered controller needs a distinct name.
        /// </summary>
        string Name
        {
            get;
        }
        bool IsReady
        {
            get;
        }
        bool IsStarted
        {
            get;
        }
        bool IsWaitingForMeasurement
        {
            get;
        }
        bool IsWaitingForDelayedCommand
        {
            get;
        }
        bool IsAbortable
        {
            get;
        }
        bool IsMeasurementEditingAllowed
        {
            get;
        }

        void Start();

        void Abort();

        /// <summary>
        /// The Process methods return a bool, like ProcessDelayedCommand, whose summary defines it
        /// as whether the input was processed.
        /// </summary>
        bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor);

        bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor);

        /// <summary>
        /// Processes the delayed command.
        /// </summary>
        /// <param name="p_Parameter">The params object.</param>
        /// <returns>True if message was processed, otherwise false.</returns>
        bool ProcessDelayedCommand(Object p_Parameter);

        /// <summary>
        /// Handles the lost connection to sensor.
        /// </summary>
        void HandleConnectionLost();
    }

    //-----------------------------------------------------------------------------------
    public class CSpecialControllerManager
    {
        /// <summary>
        /// Keyed by ISpecialController.Name. Dictionary enumeration order is not specified, so
        /// scans that return the first match get whichever controller enumeration yields first.
        /// </summary>
        private Dictionary<string, ISpecialController> _SpecialControllers;

        /// <summary>
        /// False as soon as any controller forbids editing. With no controllers registered the loop
        /// never runs, so it returns true.
        /// </summary>
        public bool IsMeasurementEditable
        {
            get
            {
                foreach (ISpecialController sc in _SpecialControllers.Values)
                {
                    if (sc.IsMeasurementEditingAllowed == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool IsWaitingForMeasurement
        {
            get
            {
                // True when at least one registered controller reports that it is waiting for a
                // measurement.
                return GetControllerWaitingForMeasurement() != null;
            }
        }

        //-----------------------------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="CSpecialControllerManager"/> class.
        /// </summary>
        public CSpecialControllerManager()
        {
            _SpecialControllers = new Dictionary<string, ISpecialController>();
        }

        /// <summary>
        /// Adds the controller.
        /// </summary>
        /// <param name="p_SpecialController">The special controller.</param>
        public void AddController(ISpecialController p_SpecialController)
        {
            // Dictionary.Add throws ArgumentException for a name already registered and
            // ArgumentNullException for a null name.
            _SpecialControllers.Add(p_SpecialController.Name, p_SpecialController);
        }

        /// <summary>
        /// Removes the controller.
        /// </summary>
        /// <param name="p_SpecialController">The special controller.</param>
        public void RemoveController(ISpecialController p_SpecialController)
        {
            // Removes whatever is registered under that name, even a different instance; an
            // unknown name is ignored.
            _SpecialControllers.Remove(p_SpecialController.Name);
        }

        /// <summary>
        /// Gets the controller.
        /// </summary>
        /// <param name="p_Name">The name.</param>
        /// <returns></returns>
        public ISpecialController GetController(string p_Name)
        {
            ISpecialController result = null;
            // TryGetValue sets result to null when the name is absent, so a missing controller
            // returns null rather than throwing.
            _SpecialControllers.TryGetValue(p_Name, out result);

            return result;
        }

        /// <summary>
        /// Gets the controller waiting for meas.
        /// </summary>
        /// <returns></returns>
        public ISpecialController GetControllerWaitingForMeasurement()
        {
            // Returns only one controller even if several are waiting, and null when none is.
            foreach (ISpecialController currentSpecialController in _SpecialControllers.Values)
            {
                if (currentSpecialController.IsWaitingForMeasurement)
                {
                    return currentSpecialController;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the controller waiting for delayed command.
        /// </summary>
        /// <returns>The controller waiting for delayed command.</returns>
        public ISpecialController GetControllerWaitingForDelayedCommand()
        {
            // Same single-match scan as GetControllerWaitingForMeasurement, using the
            // delayed-command flag.
            foreach (ISpecialController currentSpecialController in _SpecialControllers.Values)
            {
                if (currentSpecialController.IsWaitingForDelayedCommand)
                {
                    return currentSpecialController;
                }
            }
            return null;
        }

        /// <summary>
        /// all abortable special controllers are aborted.
        /// </summary>
        public void AbortAll()
        {
            // Controllers whose IsAbortable is false are skipped and keep running.
            foreach (ISpecialController currentSpecialController in _SpecialControllers.Values)
            {
                if (currentSpecialController.IsAbortable)
                {
                    currentSpecialController.Abort();
                }
            }
        }
    }

    //-----------------------------------------------------------------------------------
    public interface IAppChildController
    {
        /// <summary>
        /// Gets the app tools.
        /// </summary>
        /// <returns></returns>
        CAppTool[] GetAppTools();

        /// <summary>
        /// Updates tool state.
        /// </summary>
        void UpdateToolState();
    }
    #endregion
}
