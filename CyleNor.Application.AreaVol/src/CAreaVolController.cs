#region [Imports]

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using CyleNor.Application.Common;
using CyleNor.Application.Disto;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Core.Messaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Imaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.GeoModel.Common;

#endregion

namespace CyleNor.Application.AreaVol
{
    /// <summary>
    /// This is the main class of the <c>AreaVol</c> assembly.
    /// </summary>
    public class CAreaVolController : CDistoController
    {
        #region [Delegates]

        public delegate void ModeChangedHandler();

        #endregion

        #region [Members]

        #region [Tool Image Attributes]

        private const string _ToolImagePath = "./images/app/areavol/tool";
        private const string _ResultImagePath = "./images/app/areavol/result";

        #endregion

        private ModeChangedHandler _ModeChangedHandler;

        private EAreaVolMode _Mode;
        private EAreaVolMode _PreviousMode;
        private COutlineBuilder _AreaBuilder;
        private List<CObservedResult>[] _Results;
        private CVolHeightController _VolHeightController;

        private const string _StateImagePath = "./images/app/areavol/state";
        private bool _StateEditingOutline;
        private readonly Image _StateBuildOutlineOn;
        private readonly Image _StateBuildOutlineOff;

        #endregion

        #region [Construction & Initialization]

        /// <summary>
        /// Initializes a new instance of the <see cref="CAreaVolController"/> class.
        /// </summary>
        public CAreaVolController()
        {
            InitResultList();

            InitTools();

            _StateBuildOutlineOn = CImageLoader.Load(_StateImagePath, "buildoutline_on.png");
            _StateBuildOutlineOff = CImageLoader.Load(_StateImagePath, "buildoutline_off.png");
        }

        #endregion

        #region [Events]

        /// <summary>
        /// Occurs when mode changed.
        /// </summary>
        public event ModeChangedHandler ModeChanged
        {
            add
            {
                ModeChangedHandler prevHandler;
                ModeChangedHandler toBeAddedHandler;

                do
                {
                    prevHandler = this._ModeChangedHandler;
                    toBeAddedHandler = (ModeChangedHandler)Delegate.Combine(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._ModeChangedHandler, toBeAddedHandler, prevHandler) != prevHandler);
            }
            remove
            {
                ModeChangedHandler prevHandler;
                ModeChangedHandler toBeRemovedHandler;

                do
                {
                    prevHandler = this._ModeChangedHandler;
                    toBeRemovedHandler = (ModeChangedHandler)Delegate.Remove(prevHandler, value);
                }
                while (Interlocked.CompareExchange(ref this._ModeChangedHandler, toBeRemovedHandler, prevHandler) != prevHandler);
            }

        }

        #endregion

        #region [Properties]

        #region [CApplicationController]
        /// <summary>
        /// Gets the application ID.
        /// </summary>
        /// <value>
        /// The application id.
        /// </value>
        public override string ApplicationID
        {
            get { return "AREAVOL"; }
        }

        /// <summary>
        /// Gets the ID of the application controller, that defines
        /// the measurement files to be loaded. It can diffear from the
        /// <see cref="CApplicationController.ApplicationID"/>.
        /// This method is used in <see cref="CApplicationController.UpdateMeasurementFile"/>.
        /// </summary>
        /// <value>The ID of the application controller defining the measurement files..</value>
        public override string MeasurementFileApplicationID
        {
            get { return "DISTO"; }
        }

        /// <summary>
        /// Indicates if the application is locked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is locked; otherwise, <c>false</c>.
        /// </value>
        public override EApplicationLock IsLocked
        {
            get
            {
                if (_AreaBuilder == null)
                {
                    if (_VolHeightController == null || !_VolHeightController.IsStarted)
                    {
                        return EApplicationLock.Unlocked;
                    }
                }

                return EApplicationLock.LockedByApplication;
            }
        }

        /// <summary>
        /// Indicates if the area volume result is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if area volume result is visible; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAreaVolVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates if the area slope result is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if area slope result is visible; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAreaSlopeVisible
        {
            get { return _Mode == EAreaVolMode.SlopeArea; }
        }

        /// <summary>
        /// Indicates if angle result is visible.
        /// </summary>
        /// <value>
        /// <c>true</c> if angle result is visible; otherwise, <c>false</c>.
        /// </value>
        public override bool IsAngleVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Indicates if application refers to reference height.
        /// </summary>
        /// <value>
        /// <c>true</c> if referenceheight is refered; otherwise, <c>false</c>.
        /// </value>
        public override bool IsReferenceHeightRequired
        {
            get { return false; }
        }

        #endregion

        #region [CAreaVolController]
        /// <summary>
        /// Gets or sets the mode of this instance (which is the measurement assistent).
        /// </summary>
        /// <value>The mode.</value>
        public EAreaVolMode Mode
        {
            get { return _Mode; }
            set
            {
                _Mode = value;
                NotifyModeChanged();
                NotifyObservedResultsChanged();
            }
        }

        /// <summary>
        /// Gets the observed results which are visible in result page. The value of unvisible (blocked) observed result shuld
        /// not be changed. This collection depends on the <see cref="CApplicationController.Mode"/>, so if the user changes
        /// mode is changed, the page changed and also the observed result.
        /// </summary>
        /// <value>Collection of observed results for the page.</value>
        public override System.Collections.Generic.List<CObservedResult> Results
        {
            get { return _Results[(int)_Mode]; }
        }

        #endregion

        #region [CDistoController]
        /// <summary>
        /// Gets the open measurement builder.
        /// </summary>
        /// <seealso cref="CDistoController.ActiveMeasurement"/>
        public override CMeasurementBuilder OpenMeasurementBuilder
        {
            get
            {
                if (_AreaBuilder == null)
                {
                    return null;
                }
                _AreaBuilder = (COutlineBuilder)_MeasurementFile.FindInCurrentMemento(_AreaBuilder);
                return _AreaBuilder;
            }
        }
        #endregion

        #endregion

        #region [Methods]

        protected override bool GetProposedLineEnabled()
        {
            return (OpenMeasurementBuilder != null);
        }

        protected override void SetProposedLine()
        {
            CTemporaryLine proposedLine = null;

            if (_MeasurementFile != null && OpenMeasurementBuilder != null)
            {
                CLine line = ActiveMeasurement as CLine;
                if (line != null)
                {
                    proposedLine = _AreaBuilder.GetProposedLine(line);
                }
            }

            _ProposedLine = proposedLine;
        }


        public override bool ProcessBuilderCompleted(CMeasurementBuilder p_MeasurementBuilder)
        {
            return base.ProcessBuilderCompleted(p_MeasurementBuilder);
        }


        /// <summary>
        /// This method is called in <see cref="CApplicationController.LoadApplication"/>.
        /// It activates the application if is loadApplication.
        /// </summary>
        /// <param name="p_MeasurementApplicationChanged">'true' if the new application 
        /// has its own measurementfile containning different measurements.</param>
        public override void Activate(bool p_MeasurementApplicationChanged)
        {
            //The initialisation in base class should be done first!
            base.Activate(p_MeasurementApplicationChanged);

            if (p_MeasurementApplicationChanged)
            {
                WorkItemQueue.QueueWorkItem("Select Mode", new WaitCallback(SelectMode), null);
            }
            else
            {
                Mode = _PreviousMode;
            }
        }

        /// <summary>
        /// This method is called, if the application is hidden.
        /// </summary>
        public override void Deactivate()
        {
            //The initialisation in base class should be done first!
            base.Deactivate();
            _PreviousMode = Mode;
            Mode = EAreaVolMode.None;
        }

        /// <summary>
        /// This should abort a current working sheme, that means to free (and delete) unsaved measurements.
        /// This method must not call <see cref="CApplicationController.CloseMeasurementFile"/>, this is done
        /// outside.
        /// </summary>
        public override void Close()
        {
            if (_AreaBuilder != null)
            {
                AbortAreaBuilding();
            }
        }

        ///<summary>
        ///This method is called if a hard lock (system lock) will be established
        ///such as a serial dq200 connection is lost and you do not want that no one
        ///else can start a new connection like through wlan.
        ///It is called in <see cref="CApplicationController.Unlock"/>.
        ///</summary>
        public override bool Unlock(bool p_Force)
        {
            bool ul = false;

            //Cancel volume
            if ((_VolHeightController != null) && _VolHeightController.IsAbortable)
            {
                if (p_Force)
                {
                    _VolHeightController.Abort();
                    ul = true;
                }
                else
                {
                    CMessageResultConfirm result = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_CancelVolume);
                    if (result.Result == EResultConfirm.eOk)
                    {
                        _VolHeightController.Abort();
                        ul = true;
                    }
                }
            }

            //Cancel area building
            if (_AreaBuilder != null)
            {
                ul = false;

                if (p_Force)
                {
                    AbortAreaBuilding();
                    ul = true;
                }
                else
                {
                    CMessageResultConfirm result = CPopupHelper.ConfirmSync(this, CPopupId.Confirm_CancelArea);
                    if (result.Result == EResultConfirm.eOk)
                    {
                        AbortAreaBuilding();
                        ul = true;
                    }
                }
            }

            return ul;
        }

        public override bool ProcessDistResponse(IResponse p_Response)
        {
            base.ProcessDistResponse(p_Response);

            CLine line = _MeasurementFile.GetLastMeasurement<CLine>();

            if (line != null && _AreaBuilder != null && _AreaBuilder.BorderLines.Count > 0)
            {
                AddAreaBorderLine(line);
            }

            return true;
        }

        #region [Tools]
        //add border line
        private void ToolAddBorderLine()
        {
            CLine _ActLine = ActiveMeasurement as CLine;
            if (_ActLine != null)
            {
                AddAreaBorderLine(_ActLine);

                UpdateActiveElements();
            }
        }

        //generate area
        private void ToolGenerateArea()
        {
            if (_AreaBuilder != null)
            {
                CLine _ActLine = ActiveMeasurement as CLine;

                ///If ActiveMeasurement is a not yet defined CLine the user want to close it,
                ///but only by clicking on the icon (not by using add border line)
                if (_ActLine != null && !_AreaBuilder.BorderLines.Contains(_ActLine))
                {
                    CLine connectionLine = null;

                    //Try to add Active line, check if we are missing a line or if the area is completed
                    EBorderLineValidationResult validationResult = _AreaBuilder.ValidateLine(_ActLine);
                    bool addMissingBorderLine = validationResult != EBorderLineValidationResult.Invalid;

                    //Anybody forget to measure a line, search for a line between the start and end point of the missing line.
                    if (validationResult == EBorderLineValidationResult.ValidDisconnected)
                    {
                        CTemporaryLine missingLine = _AreaBuilder.CheckForMissingLine(_ActLine);

                        //Get the line in the measurement file if it exist, create a new one otherwise
                        connectionLine = _MeasurementFile.Measurements.GetLine(missingLine.StartPoint, missingLine.EndPoint, true);
                        if (connectionLine == null)
                        {
                            connectionLine = new CLine(missingLine);
                        }
                    }

                    ///Test if the area shape will be changed
                    if (addMissingBorderLine)
                    {
                        _MeasurementFile.AddLineToOutline(_ActLine, connectionLine, ref _AreaBuilder, true, false);
                    }
                }

                List<CMeasurement> newMeasurements = new List<CMeasurement>();

                //Complete area by adding a connection line too
                if (_AreaBuilder.IsValid && !_AreaBuilder.IsClosed)
                {
                    //Try to complete area with a last line
                    CTemporaryLine closingLine = _AreaBuilder.GetClosingLine();

                    //Get the line in the measurement file if it exist, create a new one otherwise
                    CLine connectionLine = _MeasurementFile.Measurements.GetLine(closingLine.StartPoint, closingLine.EndPoint, true);

                    ///Only add the closing line if it is not connected beetween 
                    ///the builder start and end
                    if (connectionLine == null)
                    {
                        connectionLine = new CLine(closingLine);

                        // This connection line will be also measured
                        newMeasurements.Add(connectionLine);
                    }

                    _AreaBuilder.AddBorderLine(connectionLine);
                }

                if (_AreaBuilder.IsValid)
                {
                    CompleteOutline(newMeasurements);
                }

            }
        }

        // Volume hight...
        private void ToolVolumeHeight()
        {
            AskUserVolumeHeight(null);
        }

        // Close AreaVol
        private void ToolCloseAreaVol()
        {
            CMessageOpenApplication openAppMessage = new CMessageOpenApplication(this, "DISTO");
            CDispatcher.Instance.SendMessageAsync(openAppMessage).Synchronize();
        }

        ///<summary>
        ///Remove the given line from the outline.
        ///</summary>
        ///This function is called in <see cref="CAreaVolController.ToolClear"/>
        private void ToolRemoveLine()
        {
            CLine line = ActiveMeasurement as CLine;
            if (line == null)
            {
                return;
            }

            if (_AreaBuilder != null)
            {
                _AreaBuilder.RemoveBorderLine(line, true);
            }

            CutLine(false);

            UpdateToolState();
        }

        protected override void ToolClear()
        {
            bool builderActive = IsEditingAllowed();

            CAreaVol area = ActiveMeasurement as CAreaVol;
            double areaVol = area == null ? double.NaN : (_Mode == EAreaVolMode.HorizontalArea ? area.Height : area.SlopeHeight);

            CClearPopup clearPopup = new CClearPopup(this, "clear.clear",
                builderActive && ActivePoint != null,
                builderActive && ActiveMeasurement is CLine,
                false,
                builderActive && ActiveMeasurement is CSequence,
                builderActive && area != null && areaVol == 0.0,
                builderActive && area != null && areaVol > 0.0,
                false);

            SyncObject<CMessageResult> syncObject = CDispatcher.Instance.SendMessageAsync(clearPopup);
            syncObject.Synchronize();

            CMessageResultList result = (CMessageResultList)syncObject.Result;

            if (result.Result.Text == "popups.4100.list_clear_line")
            {
                ToolRemoveLine();
            }

            else if (result.Result.Text == "popups.4100.list_clear_point")
            {
                ClearPoint();
            }

            else if (result.Result.Text == "popups.4100.list_clear_sequence" && ActiveMeasurement is CSequence)
            {
                _MeasurementFile.DeleteMeasurement(ActiveMeasurement, false);
                _MeasurementFile.ActivatePrev(IsNotActivable);
                UpdateActiveElements();
            }

            else if (result.Result.Text == "popups.4100.list_clear_area" && ActiveMeasurement is CAreaVol)
            {
                _MeasurementFile.DeleteMeasurement(ActiveMeasurement, false);
                _MeasurementFile.ActivatePrev(IsNotActivable);
                UpdateActiveElements();
            }

            else if (result.Result.Text == "popups.4100.list_clear_volume" && ActiveMeasurement is CAreaVol)
            {
                SetVolumeHeight(0.0, _Mode == EAreaVolMode.HorizontalArea);
            }
        }

        public override void UpdateToolState()
        {
            // get activated builder
            if (_MeasurementFile != null)
                _AreaBuilder = (COutlineBuilder)_MeasurementFile.FindInCurrentMemento(_AreaBuilder);

            // update state icon
            UpdateStateIcon();

            Tools[(int)EToolID.ToolAddBorderLine].Enabled = GetEnableAddBorderLine();
            Tools[(int)EToolID.ToolGenerateArea].Enabled = GetEnableGenerateArea();
            Tools[(int)EToolID.ToolHeight].Enabled = GetEnableHeight();
            Tools[(int)EToolID.ToolPrev].Enabled = GetEnablePrev();
            Tools[(int)EToolID.ToolNext].Enabled = GetEnableNext();
            Tools[(int)EToolID.ToolCloseAreavol].Enabled = true;     //Is always enabled
            Tools[(int)EToolID.ToolUndoRedo].Locked = GetIsLockedUndoRedo();
            Tools[(int)EToolID.ToolUndoRedo].Enabled = GetEnableUndoRedo();

            Tools[(int)EToolID.ToolClear].Enabled = GetEnableClear();
        }

        private bool GetEnableAddBorderLine()
        {
            if (!IsEditingAllowed())
            {
                return false;
            }

            if (_AreaBuilder == null)
            {
                return (ActiveMeasurement is CLine);
            }
            else
            {
                CLine line = ActiveMeasurement as CLine;
                if (line != null)
                {
                    EBorderLineValidationResult result = _AreaBuilder.ValidateLine(line);
                    return (result != EBorderLineValidationResult.Invalid);
                }
                else
                {
                    return false;
                }
            }
        }

        private bool GetEnableHeight()
        {
            return ActiveMeasurement is CAreaVol;
        }

        private bool GetEnableGenerateArea()
        {
            if (!IsEditingAllowed() || _AreaBuilder == null)
            {
                return false;
            }

            CLine line = ActiveMeasurement as CLine;
            bool enableGenerate = _AreaBuilder.IsValid
                               || (line != null
                               && _AreaBuilder.BorderLines.Count > 0
                               && !_AreaBuilder.BorderLines.Contains(line));

            return enableGenerate;
        }

        protected override void OnWorkItemError(string p_Name, Exception p_Exception)
        {
            _Logger.Error("error in area volume controller work item [" + p_Name + "]!", p_Exception);
        }
        #endregion

        #region Tool Initialization
        private void InitTools()
        {
            Tools = new CAppTool[CAppTool.MaxTools];

            // Area Outline
            // IMPORTANT: The order of the icons must correspond to the values of the EToolID enum.
            Tools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol0.png"), new ToolFunction(this.ToolAddBorderLine), WorkItemQueue);

            // Generate Area
            Tools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol1.png"), new ToolFunction(this.ToolGenerateArea), WorkItemQueue);

            // Volume Height
            Tools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol2.png"), new ToolFunction(this.ToolVolumeHeight), WorkItemQueue);

            // Previous
            Tools[3] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol3.png"), new ToolFunction(this.ToolMovePrev), WorkItemQueue);

            // Next
            Tools[4] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol4.png"), new ToolFunction(this.ToolMoveNext), WorkItemQueue);

            // Close Areavol Application
            Tools[5] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol5.png"), new ToolFunction(this.ToolCloseAreaVol), WorkItemQueue);

            // not supported
            Tools[6] = null;
            Tools[7] = null;

            // Undo/Redo
            Tools[8] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol8.png"), new ToolFunction(this.ToolUndoRedo), CImageLoader.Load(_ToolImagePath, "areavol8lock.png"), WorkItemQueue);

            // Remove Point
            Tools[9] = new CAppTool(CImageLoader.Load(_ToolImagePath, "areavol9.png"), new ToolFunction(this.ToolClear), WorkItemQueue);
        }
        #endregion

        public override bool IsNotActivable(CMeasurement p_Measurement)
        {
            bool areaBuilderAvailable = (_AreaBuilder != null);

            if (p_Measurement is CPoint)
            {
                if (areaBuilderAvailable || !_MeasurementFile.ProjectedMeasurements.IsNeverEndpoint((CPoint)p_Measurement))
                {
                    return true;
                }
            }
            else if (p_Measurement is CSnapshot || p_Measurement is CMeasurementBuilder
                || p_Measurement is CReferenceHeight || p_Measurement is CSecurePoint || p_Measurement is CStationing
                || p_Measurement is CMeasurementError || p_Measurement is CCircle || p_Measurement is CSequence
                || p_Measurement is CProjectionSurface)
            {
                return true;
            }

            return p_Measurement is CAreaVol && areaBuilderAvailable && _AreaBuilder.BorderLines.Count > 0;
        }

        #region [Results]
        private void InitResultList()
        {
            _ObservedResults = new System.Collections.Generic.List<CObservedResult>();

            // Outline Horizontal Area
            _ObservedResults.Add(new CObservedResult("OUTLINEHOR", CImageLoader.Load(_ResultImagePath, "areaoutline.png"), EResultValueType.eDistance));

            // Outline Slope Area
            _ObservedResults.Add(new CObservedResult("OUTLINESLOPE", CImageLoader.Load(_ResultImagePath, "slopeareaoutline.png"), EResultValueType.eDistance));

            // Horizontal Area
            _ObservedResults.Add(new CObservedResult("HORAREA", CImageLoader.Load(_ResultImagePath, "horarea.png"), EResultValueType.eArea));

            // Slope Area
            _ObservedResults.Add(new CObservedResult("SLOPEAREA", CImageLoader.Load(_ResultImagePath, "slopearea.png"), EResultValueType.eArea));

            // Slope
            _ObservedResults.Add(new CObservedResult("SLOPE", CImageLoader.Load(_ResultImagePath, "tilt.png"), EResultValueType.eAngle));

            // Volume
            _ObservedResults.Add(new CObservedResult("VOLUME", CImageLoader.Load(_ResultImagePath, "volume.png"), EResultValueType.eVolume));

            // Volume Height
            _ObservedResults.Add(new CObservedResult("VOLHEIGHT", CImageLoader.Load(_ResultImagePath, "height.png"), EResultValueType.eDistance));

            // Slope Volume
            _ObservedResults.Add(new CObservedResult("SLOPEVOL", CImageLoader.Load(_ResultImagePath, "slopevolume.png"), EResultValueType.eVolume));

            // Slope Volume Height
            _ObservedResults.Add(new CObservedResult("SLOPEHEIGHT", CImageLoader.Load(_ResultImagePath, "slopeheight.png"), EResultValueType.eDistance));

            // Horizontal distance between ReferenceLines
            _ObservedResults.Add(new CObservedResult("DISTHOR", CImageLoader.Load(_ResultImagePath, "disthor.png"), EResultValueType.eDistance));

            // Slope distance between ReferenceLines
            _ObservedResults.Add(new CObservedResult("DISTSLOPE", CImageLoader.Load(_ResultImagePath, "distslope.png"), EResultValueType.eDistance));

            _Results = new List<CObservedResult>[4];
            _Results[(int)EAreaVolMode.HorizontalArea] = new List<CObservedResult>(new CObservedResult[] { _ObservedResults[(int)EResultIndex.HorVolume],
                                                                                                _ObservedResults[(int)EResultIndex.HorArea],
                                                                                                _ObservedResults[(int)EResultIndex.OutlineHor],
                                                                                                _ObservedResults[(int)EResultIndex.HorHeight],
                                                                                                _ObservedResults[(int)EResultIndex.DistHor]});
            _Results[(int)EAreaVolMode.SlopeArea] = new List<CObservedResult>(new CObservedResult[] { _ObservedResults[(int)EResultIndex.SlopeVolume],
                                                                                                _ObservedResults[(int)EResultIndex.SlopeArea],
                                                                                                _ObservedResults[(int)EResultIndex.OutlineSlope],
                                                                                                _ObservedResults[(int)EResultIndex.SlopeHeight],
                                                                                                _ObservedResults[(int)EResultIndex.DistSlope],
                                                                                                _ObservedResults[(int)EResultIndex.Slope]});
            _Results[(int)EAreaVolMode.None] = new List<CObservedResult>();
        }
        #endregion

        private void SelectMode(object p_Parameter)
        {
            CMessageResultGList result = CPopupHelper.ShowGList(this, CPopupId.GList_ChooseAreVolMode);

            switch (result.Result)
            {
                case 0:
                    GenerateAreasFromSequences();
                    Mode = EAreaVolMode.HorizontalArea;
                    UpdateActiveElements();
                    break;
                case 1:
                    GenerateAreasFromSequences();
                    Mode = EAreaVolMode.SlopeArea;
                    UpdateActiveElements();
                    break;
                default:
                    ToolCloseAreaVol();
                    break;
            }
        }

        #region [Functions - AreaVol]

        // add area from sequence
        private void GenerateAreasFromSequences()
        {
            ShowBusy();
            try
            {
                _MeasurementFile.GenerateAreasFromSequences();
                CMeasurement lastMeasurement = _MeasurementFile.GetLastMeasurement() as CAreaVol;
                if (lastMeasurement != null)
                {
                    _MeasurementFile.ActivateMeasurement(lastMeasurement, IsNotActivable);
                }
            }
            catch (ExceptionCore er)
            {
                _Logger.Error("Error in generating areas: " + er.GetInternalInfo(), er);
                CDispatcher.Instance.SendErrorMessage(er.ExceptionID, er.GetInternalInfo());
            }
            catch (Exception ex)
            {
                _Logger.Error("Error in generating areas", ex);
                CDispatcher.Instance.SendMessageAsync(new CPopupError(this, "Unknown Error", 1, ex.Message)).Synchronize();
            }
            finally { HideBusy(); }
        }

        private void AskUserVolumeHeight(object p_State)
        {
            CHeightDefPopup popup = new CHeightDefPopup(this);
            SyncObject<CMessageResult> syncObject = CDispatcher.Instance.SendMessageAsync(popup);
            syncObject.Synchronize();

            CMessageResultList result = (CMessageResultList)syncObject.Result;

            if (result.Result.Text == "popups.4211.list_cancel")
            {
                return;
            }
            else if (result.Result.Text == "popups.4211.list_enter")
            {
                EnterVolumeHeight();
            }
            else if (result.Result.Text == "popups.4211.list_measure")
            {
                CreateVolHeightController();
                _VolHeightController.IsHorizontalMode = _Mode == EAreaVolMode.HorizontalArea;
                _VolHeightController.Start();
            }
        }

        private void CreateVolHeightController()
        {
            if (_VolHeightController == null)
            {
                _VolHeightController = new CVolHeightController(this);
                _SpecialControllerManager.AddController(_VolHeightController);
            }
        }

        private void EnterVolumeHeight()
        {
            CAreaVol area = ActiveMeasurement as CAreaVol;
            if (area != null)
            {
                double defHeight = _Mode == EAreaVolMode.HorizontalArea ? area.Height : area.SlopeHeight;

                string[] comps = { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) };
                IValidator validator = new CDistanceValidator(CDistanceValidator.ESignedInput.NoSignedInput);
                CPopupData popup = new CPopupData(this, CPopupId.Data_VolumeHeight, comps, defHeight, EResultValueType.eDistance, validator);

                CMessageResultData result = (CMessageResultData)CDispatcher.Instance.SendMessageAsync(popup).Synchronize();
                if (result.IsValid)
                {
                    result.UserInput = result.UserInput.Replace(" ", string.Empty);
                    double height = 0;
                    height = CLocalization.Instance.Units.GetDelocalizedValue(result.UserInput, EResultValueType.eDistance);
                    SetVolumeHeight(height, _Mode == EAreaVolMode.HorizontalArea);
                }
            }
        }
        #endregion

        #region [Functions - AreaOutline]

        internal void SetVolumeHeight(double p_Height, bool p_IsHorizontal)
        {
            _MeasurementFile.BeginEditMeasurements();
            CAreaVol area = (CAreaVol)_MeasurementFile.FindInCurrentMemento(ActiveMeasurement);

            if (p_IsHorizontal)
            {
                area.Height = p_Height;
            }
            else
            {
                area.SlopeHeight = p_Height;
            }

            _MeasurementFile.EndEditMeasurements();
            UpdateActiveElements();
        }

        private void AddAreaBorderLine(object p_Line)
        {
            //Initialize if we are a the first line
            if (_AreaBuilder == null)
            {
                _AreaBuilder = new COutlineBuilder();
            }

            //Check if adding the line to the outline would result in an invalid outline
            CLine line = (CLine)p_Line;
            CLine connectionLine = null;

            //Try to add Active line, check if we are missing a line or if the area is completed
            EBorderLineValidationResult validationResult = _AreaBuilder.ValidateLine(line);
            bool addMissingBorderLine = validationResult != EBorderLineValidationResult.Invalid;


            //Anybody forget to measure a line, search for a line between the start and end point of the missing line.
            if (validationResult == EBorderLineValidationResult.ValidDisconnected)
            {
                CTemporaryLine missingLine = _AreaBuilder.CheckForMissingLine(line);

                //Get the line in the measurement file if it exist, create a new one otherwise
                connectionLine = _MeasurementFile.Measurements.GetLine(missingLine.StartPoint, missingLine.EndPoint, true);
                if (connectionLine == null)
                {
                    connectionLine = new CLine(missingLine);
                }
            }
            else if (validationResult == EBorderLineValidationResult.ValidClosingLine)
            {
                CPopupConfirm popup = new CPopupConfirm(this, CPopupId.Confirm_CloseArea);
                SyncObject<CMessageResult> toSynchronize = CDispatcher.Instance.SendMessageAsync(popup);
                toSynchronize.Synchronize();
                CMessageResultConfirm result = (CMessageResultConfirm)toSynchronize.Result;
                addMissingBorderLine = (result.Result == EResultConfirm.eYes);
            }

            //Test if the area shape will be changed
            if (addMissingBorderLine && _MeasurementFile.AddLineToOutline(line, connectionLine, ref _AreaBuilder, true, false))
            {
                if (validationResult == EBorderLineValidationResult.ValidClosingLine)
                {
                    _AreaBuilder.RemoveUnusedLines(line);
                    CompleteOutline(new List<CMeasurement>());
                }

                _MeasurementFile.NotifyModelChanged();
            }

            UpdateToolState();
        }

        public void CompleteOutline(List<CMeasurement> p_NewMeasurements)
        {
            MeasurementFile.PermanentlyDeleteMeasurementFromAllMementos(_AreaBuilder);

            //Calculate the area from the builder, and measure it
            p_NewMeasurements.Add(_AreaBuilder.ToAreaVol());
            MeasurementFile.AddMeasurements(p_NewMeasurements, true, false);

            _AreaBuilder = null;
            _MeasurementFile.ActivateLast(IsNotActivable);

            UpdateActiveElements();
            WorkItemQueue.QueueWorkItem("Ask for volume", new WaitCallback(AskUserVolumeHeight), null);
        }

        public void AbortAreaBuilding()
        {
            _MeasurementFile.DestroyBuilder(_AreaBuilder);

            _AreaBuilder = null;

            UpdateActiveElements();
        }
        #endregion

        #region Notifications
        private void NotifyObservedResultsChanged()
        {
            CMessageObservedResultsChanged message = new CMessageObservedResultsChanged(this);

            CDispatcher.Instance.SendMessageAsync(message).Synchronize();
        }

        private void NotifyModeChanged() 
        {
            if (_ModeChangedHandler != null)
            {
                _ModeChangedHandler();
            }
            UpdateToolState();
        }

        private void UpdateStateIcon()
        {
            if ((_AreaBuilder == null) == _StateEditingOutline)
            {
                _StateEditingOutline = (_AreaBuilder != null);
                NotifyStateChanged();
            }
        }

        private void NotifyStateChanged()
        {
            if (_StateEditingOutline)
            {
                CMessageSetDistMeasurementState message = new CMessageSetDistMeasurementState(this, _StateBuildOutlineOn, _StateBuildOutlineOff);
                CDispatcher.Instance.SendMessageAsync(message).Synchronize();
            }
            else
            {
                CMessageResetDistMeasurementState message = new CMessageResetDistMeasurementState(this);
                CDispatcher.Instance.SendMessageAsync(message).Synchronize();
            }
        }
        #endregion

        #endregion
    }
}
