/*
 * Serves a GSI command interface for the measuring application on top of the Disto controller.
 * Once both an interface and a measurement file are present, it registers power-off and command
 * handlers on the interface. It routes each command by kind and spec to one of five helper objects
 * built in the constructor, then sends the resulting response back and waits for the send. Sensor
 * points from DIST responses and hidden-point builders are stored in an interface model. In
 * External recording mode each such point also pushes an immediate GET response to the interface.
 * Close detaches the handlers and resets the interface, model and recording mode.
 */
using System;
using System.Collections.Generic;
using log4net;

using CyleNor.Core.Tools;
using CyleNor.Core.Configuration;
using CyleNor.Core.Messaging;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Imaging;
using CyleNor.GeoModel.Common;
using CyleNor.Gsi.CommandInterface;
using CyleNor.Application.Disto;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.EventInterface;
using CyleNor.Core.GeoMath;
using CyleNor.Application.Common;
using CyleNor.Targeting.PointFinder;
using CyleNor.Core.ExceptionManagement;

namespace CyleNor.Application.Gsi
{
    /// <summary>
    /// The five helper objects are each handed this controller, and the internal members below let
    /// them read the logger, error state, recording mode and interface model.
    /// </summary>
    public class CGsiController : CDistoController
    {
        #region Constants

        /// <summary>
        /// Relative to the working directory; InitTools loads the toolbar images from here.
        /// </summary>
        private const string _ToolImagePath = @"./images/app/gsi/tool";
        /// <summary>
        /// Relative to the working directory; InitResultList loads one image per result from here.
        /// </summary>
        private const string _ResultImagePath = @"./images/app/gsi/result";

        #endregion

        #region Variables

        /// <summary>
        /// Null until a view assigns it through GsiInterface, and null again after Close.
        /// AttachCallbacks is only reached after a null check on this field.
        /// </summary>
        private CGsiCommandInterface _GsiInterface;
        /// <summary>
        /// External by default and after Close. In External mode DIST measurements trigger a GET
        /// response; in Internal mode ProcessMeasurement also writes points into the measurement
        /// file.
        /// </summary>
        private EDataRecordingMode _RecordingMode;
        private CGsiSet _GsiSet;
        private CGsiConf _GsiConf;
        private CGsiPut _GsiPut;
        private CGsiGet _GsiGet;
        private CGsiPosit _GsiPosit;
        /// <summary>
        /// Written only through the PointFinder override and read back through GetPointFinder.
        /// </summary>
        private CPointFinderInterface _PointFinder;
        /// <summary>
        /// Error code of the last DIST response, stored whether or not the measurement succeeded.
        /// </summary>
        private int _LastSensorError;
        /// <summary>
        /// Built by InitInterfaceModel from the current measurement file and cleared by Close. The
        /// measurement, location and recording-mode members dereference it without a null check.
        /// </summary>
        private CGsiInterfaceModel _InterfaceModel;

        #endregion

        #region Properties

        public override string ApplicationID
        {
            // The same string Activate writes into the measurement file's ApplicationId.
            get { return "GSI"; }
        }

        public override bool IsReferenceHeightRequired
        {
            get { return false; }
        }

        public override List<CObservedResult> Results
        {
            get { return _ObservedResults; }
        }

        public override CMeasurementFile MeasurementFile
        {
            get
            {
                return base.MeasurementFile;
            }
            set
            {
                // Taken before the base setter runs, because the condition below reads
                // _MeasurementFile only after the assignment. Assigning the file that is already
                // set gives false, so the model is not rebuilt.
                bool l_FileChanged = !object.ReferenceEquals(_MeasurementFile, value);
                base.MeasurementFile = value;
                // With a null file or no interface yet, nothing is attached here; Activate
                // attaches later once both exist.
                if (l_FileChanged && _MeasurementFile != null && _GsiInterface != null)
                {
                    AttachCallbacks();
                    InitInterfaceModel();
                }
            }
        }

        internal CPointFinderInterface GetPointFinder() { return this._PointFinder; }
        public override CPointFinderInterface PointFinder { set { this._PointFinder = value; } }

        public CGsiCommandInterface GsiInterface
        {
            // Assignment alone attaches nothing; the handlers are registered later by Activate or
            // by a change of measurement file.
            set { _GsiInterface = value; }
        }

        internal ILog Logger
        {
            get { return _Logger; }
        }

        internal EDataRecordingMode RecordingMode
        {
            get { return _RecordingMode; }
            // GetCurrentSensorLocation is called only for its side of reading _InterfaceModel, so
            // setting the mode before the interface model exists throws NullReferenceException.
            set { GetCurrentSensorLocation(); _RecordingMode = value; }
        }

        internal int LastError
        {
            get { return _LastSensorError; }
            set { _LastSensorError = value; }
        }

        internal bool LastMeasurementOk
        {
            // For example, ErrorCode 0 gives true, and any nonzero code gives false.
            get { return _LastSensorError == 0; }
        }

        #endregion

        #region Constructors / Destructor

        public CGsiController()
        {
            // A new controller starts in External mode, so measurements are answered to the
            // interface rather than stored by ProcessMeasurement.
            _RecordingMode = EDataRecordingMode.External;

            _GsiSet = new CGsiSet(this);
            _GsiConf = new CGsiConf(this);
            _GsiPut = new CGsiPut(this);
            _GsiGet = new CGsiGet(this);
            _GsiPosit = new CGsiPosit(this);

            // Result and tool images are loaded here, at construction, not at activation.
            InitResultList();
            InitTools();
        }

        #endregion

        #region Methods - Implementation of CMeasurementApplication

        public override void Activate(bool p_MeasurementApplicationChanged)
        {
            // The id is written before base activation runs, and only when the application
            // actually changed.
            if (p_MeasurementApplicationChanged && _MeasurementFile != null)
            {
                _MeasurementFile.ApplicationId = "GSI";
            }

            base.Activate(p_MeasurementApplicationChanged);

            // Runs after base activation. CGsiAppView sets GsiInterface before it calls base
            // activation, so the interface is normally present here.
            if (p_MeasurementApplicationChanged && _GsiInterface != null && _MeasurementFile != null)
            {
                AttachCallbacks();
                InitInterfaceModel();
            }
        }

        public override void Close()
        {
            // Without an interface there are no handlers to detach, and the GSI state is left as
            // it is.
            if (_GsiInterface != null)
            {
                DetachCallbacks();
                _GsiInterface = null;
                _InterfaceModel = null;
                _RecordingMode = EDataRecordingMode.External;
            }

            base.Close();
        }

        /// <summary>
        /// Returns true only when the lock is held by the application and either p_Force is set or
        /// the user confirms. Any other lock state returns false without asking the user. The lock
        /// itself is not changed here.
        /// </summary>
        public override bool Unlock(bool p_Force)
        {
            bool l_Unlock = false;
            if (this.IsLocked == EApplicationLock.LockedByApplication)
            {
                if (p_Force)
                {
                    l_Unlock = true;
                }
                else
                {
                    EResultConfirm l_Result = CPopupHelper.AskUserConfirm(this);
                    if (l_Result == EResultConfirm.eYes)
                    {
                        l_Unlock = true;
                    }
                }
            }
            return l_Unlock;
        }

        private void InitResultList()
        {
            // Twelve results, each pairing a key with its image and value type.
            this._ObservedResults = new List<CObservedResult>()
            {
                new CObservedResult("DISTSLOPE", CImageLoader.Load(_ResultImagePath, @"distslope.png"), EResultValueType.eDistance),
                new CObservedResult("DISTHOR", CImageLoader.Load(_ResultImagePath, @"disthor.png"), EResultValueType.eDistance),
                new CObservedResult("DISTVERT", CImageLoader.Load(_ResultImagePath, @"distvert.png"), EResultValueType.eDistance),
                new CObservedResult("SLOPE", CImageLoader.Load(_ResultImagePath, @"tilt.png"), EResultValueType.eSlope),
                new CObservedResult("ANGLELEFT", CImageLoader.Load(_ResultImagePath, @"angleleft.png"), EResultValueType.eAngle),
                new CObservedResult("ANGLERIGHT", CImageLoader.Load(_ResultImagePath, @"angleright.png"), EResultValueType.eAngle),
                new CObservedResult("DIAMETER", CImageLoader.Load(_ResultImagePath, @"diameter.png"), EResultValueType.eDistance),
                new CObservedResult("CIRCUMFERENCE", CImageLoader.Load(_ResultImagePath, @"circumference.png"), EResultValueType.eDistance),
                new CObservedResult("CIRCLEAREA", CImageLoader.Load(_ResultImagePath, @"circlearea.png"), EResultValueType.eArea),
                new CObservedResult("HEIGHT", CImageLoader.Load(_ResultImagePath, @"height.png"), EResultValueType.eDistance),
                new CObservedResult("SCANOUTLINE", CImageLoader.Load(_ResultImagePath, @"scanoutline.png"), EResultValueType.eDistance),
                new CObservedResult("SCANAREA", CImageLoader.Load(_ResultImagePath, @"scanarea.png"), EResultValueType.eArea)
            };
        }

        #endregion

        #region Methods - CGsiTools

        /// <summary>
        /// Internal wrappers like this and the next three give other classes in the assembly a path
        /// to inherited controller behaviour.
        /// </summary>
        internal void ToolAutoscan()
        {
            UpdateToolState();
        }

        internal void ToolUnfold()
        {
            UpdateToolState();
        }

        internal void ToolBaseUndoRedo()
        {
            ToolUndoRedo();
        }

        internal ESnapPointAction BaseGetSnappedPoint(CSensorPoint p_SensorPoint, out CPoint p_SnappedPoint)
        {
            return GetSnappedPoint(p_SensorPoint, out p_SnappedPoint);
        }

        #endregion

        #region Methods - Implementation of CDistoController

        /// <summary>
        /// Remote-control keys are accepted and ignored in this application.
        /// </summary>
        public override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            // nothing to do here
            return true;
        }

        protected override void OnWorkItemError(string p_Name, Exception p_Exception)
        {
            _Logger.Error("error in gsi controller work item [" + p_Name + "]!", p_Exception);
        }


        public override bool ProcessDistResponse(IResponse p_Response)
        {
            bool l_Result = base.ProcessDistResponse(p_Response);
            // Stored even when the base rejects the response, so LastMeasurementOk reports failed
            // measurements too.
            this.LastError = p_Response.ErrorCode;
            if (l_Result)
            {
                // Result is cast only after the base accepted the response. The cast assumes an
                // accepted DIST result is a CSensorPoint.
                CSensorPoint l_Point = (CSensorPoint)p_Response.Result;
                this.ProcessDistMeasurement(l_Point, EGsiInputMode.OriginalMeasured);
            }
            return l_Result;
        }

        public override bool ProcessBuilderCompleted(CMeasurementBuilder p_Builder)
        {
            bool l_Result = base.ProcessBuilderCompleted(p_Builder);
            if (l_Result)
            {
                // Only hidden-point builders produce a point here; other completed builders get
                // base processing alone.
                CHiddenPointBuilder l_HiddenPointBuilder = p_Builder as CHiddenPointBuilder;
                if (l_HiddenPointBuilder != null)
                {
                    CSensorPoint l_SensorPoint = l_HiddenPointBuilder.ToSensorPoint();
                    // Marked SpecialFunction, whereas plain DIST points are marked
                    // OriginalMeasured.
                    ProcessDistMeasurement(l_SensorPoint, EGsiInputMode.SpecialFunction);
                }
            }
            return l_Result;
        }

        #endregion

        #region Methods - Implementation of CMeasurementController

        private void InitTools()
        {
            // Indices up to 9 are filled, so MaxTools must be at least 10. Slots 6 and 7 stay
            // empty, and each action runs through WorkItemQueue.
            this.Tools = new CAppTool[CAppTool.MaxTools];
            this.Tools[0] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi0.png"), ToolAdd, WorkItemQueue);
            this.Tools[1] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi1.png"), ToolSubtract, WorkItemQueue);
            this.Tools[2] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi2.png"), ToolGenerateResult, WorkItemQueue);
            this.Tools[3] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi3.png"), ToolMovePrev, WorkItemQueue);
            this.Tools[4] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi4.png"), ToolMoveNext, WorkItemQueue);
            this.Tools[5] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi5.png"), ToolAreaVol, WorkItemQueue);
            this.Tools[6] = null;
            this.Tools[7] = null;
            // The undo/redo tool is the only one given a second, locked image.
            this.Tools[8] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi8.png"), ToolUndoRedo, CImageLoader.Load(_ToolImagePath, @"gsi8lock.png"), WorkItemQueue);
            this.Tools[9] = new CAppTool(CImageLoader.Load(_ToolImagePath, @"gsi9.png"), ToolClear, WorkItemQueue);
        }

        #endregion

        #region Methods - CGsiController specific

        private void InitInterfaceModel()
        {
            // A file without a sensor location gets the default station first, so the model is
            // built from a file that has one.
            if (_MeasurementFile.CurrentSensorLocation == null)
            {
                _MeasurementFile.SetCurrentSensorLocation(CGsiInterfaceModel.DefaultStation);
            }
            _InterfaceModel = new CGsiInterfaceModel(_MeasurementFile);
        }

        /// <summary>
        /// Handles DIST and hidden-point results. The point is always recorded, and in External
        /// mode an immediate GET response is pushed to the interface.
        /// </summary>
        private void ProcessDistMeasurement(
            CSensorPoint p_SensorPoint, EGsiInputMode p_InputMode)
        {
            _InterfaceModel.SetLastSensorPoint(p_SensorPoint, p_InputMode);
            // In External mode _GsiInterface is read without a null check, so this path relies on
            // the interface set during activation.
            if (_RecordingMode == EDataRecordingMode.External)
            {
                GsiGetResponse(_GsiInterface);
            }
        }

        /// <summary>
        /// The point is always recorded in the model. In Internal mode it is also added to the file
        /// as a manual measurement tied to the active point and sensor serial number, then
        /// activated.
        /// </summary>
        internal void ProcessMeasurement(
            CSensorPoint p_SensorPoint, EGsiInputMode p_InputMode)
        {
            _InterfaceModel.SetLastSensorPoint(p_SensorPoint, p_InputMode);
            if (_RecordingMode == EDataRecordingMode.Internal)
            {
                _MeasurementFile.AddSensorMeasurementWithLine(
                    p_SensorPoint,
                    EMeasurementKind.Manual,
                    0.0,
                    this.ActivePoint,
                    _Sensor.SensorData.SerialNumber);
                _MeasurementFile.ActivateLast(this.IsNotActivable);
                UpdateActiveElements();
            }
        }

        internal void ProcessMeasurement(
            CSensorDirection p_SensorDirection)
        {
            // A direction only updates the model; nothing is written to the file or sent.
            _InterfaceModel.SetActualSensorDirection(p_SensorDirection);
        }

        internal CSensorLocation GetCurrentSensorLocation()
        {
            return _InterfaceModel.SensorLocation;
        }

        internal void SetCurrentSensorLocation(
             CSensorLocation p_NewSensorLocation)
        {
            _InterfaceModel.SetSensorLocation(p_NewSensorLocation);
        }

        internal CGsiInterfaceModel GetInterfaceModel()
        {
            return _InterfaceModel;
        }

        internal void BaseShowProgress()
        {
            this.ShowBusy();
        }

        internal void BaseHideProgress()
        {
            this.HideBusy();
        }

        /// <summary>
        /// Asks the dispatcher to close the viewfinder application and blocks until that message
        /// has been handled.
        /// </summary>
        internal void CloseViewfinder(
            bool p_ForceClose)
        {
            CDispatcherMessage l_Message = new CMessageCloseApplication(this, "VIEWFINDER", p_ForceClose);
            SyncObject l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
            l_SyncObject.Synchronize();
        }

        #endregion

        #region Methods - Gsi Request

        /// <summary>
        /// Registered as the interface's PowerOff handler. Any other command kind arriving through
        /// this handler is answered with an invalid-command warning.
        /// </summary>
        private void OnPowerOff(
            CGsiCommandInterface p_Sender,
            CGsiCommand p_Command)
        {
            if (p_Command.Kind == EGsiCommand.PowerOff)
            {
                GsiPowerOff(p_Sender, p_Command);
            }
            else
            {
                InvalidCommand(p_Sender, p_Command);
            }
        }

        private void OnCommandReceived(
            CGsiCommandInterface p_Sender,
            CGsiCommand p_Command)
        {
            // Power commands are valid only through OnPowerOff, so on this path they get the
            // invalid-command warning.
            if (p_Command.Kind == EGsiCommand.PowerOn || p_Command.Kind == EGsiCommand.PowerOff)
            {
                InvalidCommand(p_Sender, p_Command);
            }
            else
            {
                CGsiResponse l_Response = null;
                try
                {
                    switch (p_Command.Kind)
                    {
                        case EGsiCommand.Set: l_Response = GsiSet(p_Sender, p_Command); break;
                        case EGsiCommand.Conf: l_Response = GsiConf(p_Sender, p_Command); break;
                        case EGsiCommand.Put: l_Response = GsiPut(p_Sender, p_Command); break;
                        case EGsiCommand.Get: l_Response = GsiGet(p_Sender, p_Command, false); break;
                        case EGsiCommand.Posit: l_Response = GsiPosit(p_Sender, p_Command); break;
                        case EGsiCommand.Cface: l_Response = GsiCface(p_Sender, p_Command); break;
                        // Thrown inside the try, so an unknown kind becomes an invalid-command
                        // warning below rather than an unhandled exception.
                        default: throw new ArgumentException(string.Format("unsupported GSI command: {0}", p_Command));
                    }
                }
                catch (Exception l_Exception)
                {
                    _Logger.Error(string.Format("failed to execute {0}", p_Command), l_Exception);
                    // ArgumentException marks unsupported input from the Set, Conf, Put and Get
                    // paths and maps to a warning. Any other exception maps to GeneralError. For
                    // example, a SET with an unknown spec yields the warning.
                    if (l_Exception is ArgumentException)
                    {
                        l_Response = CGsiResponse.CreateInvalidCommandWarning(p_Command);
                    }
                    else
                    {
                        l_Response = new CGsiResponse(EGsiReturnCode.GeneralError, ECodeType.Error, p_Command);
                    }
                }
                finally
                {
                    // Runs after success and after either catch branch. Only a null response from
                    // a handler is left unsent.
                    if (l_Response != null)
                    {
                        SendResponse(p_Sender, l_Response);
                    }
                }
            }
        }

        /// <summary>
        /// The helper methods return nothing, so success is a plain acknowledgement built from the
        /// command. Failures arrive as exceptions that OnCommandReceived converts.
        /// </summary>
        private CGsiResponse GsiSet(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CGsiCommandSet _SetCommand = (CGsiCommandSet)p_Command;
            switch (_SetCommand.Spec)
            {
                case EGsiWordIndex.LaserpointerAndViewfinder:
                    _GsiSet.LaserpointerAndViewfinder(_SetCommand.Value);
                    break;
                case EGsiWordIndex.AngleUnit:
                    _GsiSet.AngleUnit(_SetCommand.Value);
                    break;
                case EGsiWordIndex.DistanceUnit:
                    _GsiSet.DistanceUnit(_SetCommand.Value);
                    break;
                case EGsiWordIndex.DataRecordingDevice:
                    _GsiSet.DataRecordingDevice(_SetCommand.Value);
                    break;
                case EGsiWordIndex.Compensator:
                    _GsiSet.Compensator(_SetCommand.Value);
                    break;
                default:
                    throw new ArgumentException(
                        string.Format("unsupported <SET SPEC>: {0}", (int)_SetCommand.Spec));
            }
            return new CGsiResponse(p_Command);
        }

        /// <summary>
        /// Unlike SET and PUT, each query helper builds its own response.
        /// </summary>
        private CGsiResponse GsiConf(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CGsiCommandConf _ConfCommand = (CGsiCommandConf)p_Command;
            CGsiResponse l_Response;
            switch (_ConfCommand.Spec)
            {
                case EGsiWordIndex.LaserpointerAndViewfinder:
                    l_Response = _GsiConf.LaserpointerAndViewfinder(p_Command);
                    break;
                case EGsiWordIndex.AngleUnit:
                    l_Response = _GsiConf.AngleUnit(p_Command);
                    break;
                case EGsiWordIndex.DistanceUnit:
                    l_Response = _GsiConf.DistanceUnit(p_Command);
                    break;
                case EGsiWordIndex.DataRecordingDevice:
                    l_Response = _GsiConf.DataRecordingDevice(p_Command);
                    break;
                case EGsiWordIndex.SensorBatteryLevel:
                    l_Response = _GsiConf.SensorBatteryLevel(p_Command);
                    break;
                case EGsiWordIndex.ValidityOfMeasuredDistance:
                    l_Response = _GsiConf.ValidityOfMeasuredDistance(p_Command);
                    break;
                case EGsiWordIndex.DetectCurrentFace:
                    l_Response = _GsiConf.DetectCurrentFace(p_Command);
                    break;
                case EGsiWordIndex.Compensator:
                    l_Response = _GsiConf.Compensator(p_Command);
                    break;
                case EGsiWordIndex.CompensatorStatus:
                    l_Response = _GsiConf.CompensatorState(p_Command);
                    break;
                default:
                    throw new ArgumentException(
                      string.Format("unsupported <CONF SPEC>: {0}", (int)_ConfCommand.Spec));
            }
            return l_Response;
        }

        /// <summary>
        /// Four specs are accepted; an unknown spec throws ArgumentException, which becomes an
        /// invalid-command warning.
        /// </summary>
        private CGsiResponse GsiPut(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CGsiCommandPut _PutCommand = (CGsiCommandPut)p_Command;
            switch (_PutCommand.Spec)
            {
                case EGsiWordIndex.HorizontalAngle:
                    _GsiPut.HorizontalAngle(_PutCommand.Value, p_Command);
                    break;
                case EGsiWordIndex.StationEasting:
                    _GsiPut.StationEasting(_PutCommand.Value, p_Command);
                    break;
                case EGsiWordIndex.StationNorthing:
                    _GsiPut.StationNorthing(_PutCommand.Value, p_Command);
                    break;
                case EGsiWordIndex.StationElevation:
                    _GsiPut.StationElevation(_PutCommand.Value, p_Command);
                    break;
                default:
                    throw new ArgumentException(
                      string.Format("unsupported <PUT SPEC>: {0}", (int)_PutCommand.Spec));
            }
            return new CGsiResponse(p_Command);
        }

        /// <summary>
        /// p_InterfaceModelUpToDate reaches only the Immediate branch. It is true when called after
        /// a DIST and false for a GET received from the interface.
        /// </summary>
        private CGsiResponse GsiGet(
            CGsiCommandInterface p_Sender, 
            CGsiCommand p_Command, 
            bool p_InterfaceModelUpToDate)
        {
            CGsiResponse l_Response = null;
            CGsiCommandGet _GetCommand = (CGsiCommandGet)p_Command;
            if (_GetCommand.FunctionKind == EGsiFunctionKind.Measured)
            {
                l_Response = _GsiGet.Measured(_GetCommand);
            }
            else if (_GetCommand.FunctionKind == EGsiFunctionKind.Immediate)
            {
                l_Response = _GsiGet.Immediate(_GetCommand, p_InterfaceModelUpToDate);
            }
            else
            {
                // The function kind is formatted as a character, so the message shows the command
                // letter rather than a number.
                throw new ArgumentException(
                  string.Format("unsupported function kind: GET/{0}", (char)_GetCommand.FunctionKind));
            }
            return l_Response;
        }

        /// <summary>
        /// Pushes an immediate GET answer after a DIST without a request from the interface. The
        /// command is parsed from the fixed string by the interface itself.
        /// </summary>
        private void GsiGetResponse(CGsiCommandInterface p_GsiInterface)
        {
            CGsiCommand l_GetCommand = p_GsiInterface.GetCommand("GET/I/WI11/WI21/WI22/WI31/WI81/WI82/WI83/WI87");
            try
            {
                CGsiResponse l_GetResponse = GsiGet(p_GsiInterface, l_GetCommand, true);
                SendResponse(p_GsiInterface, l_GetResponse);
            }
            catch (Exception l_Exception)
            {
                // Failures are logged as a warning and swallowed. Nothing is sent in that case,
                // and DIST processing carries on.
                _Logger.Warn(string.Format("failed to send GSI {0} upon user DIST", l_GetCommand), l_Exception);
            }
        }

        private CGsiResponse GsiPosit(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CGsiCommandPosit _PositCommand = (CGsiCommandPosit)p_Command;
            CGsiResponse l_Response = null;
            // All exceptions here, including an unsupported function kind, become GeneralError.
            // The warning path in OnCommandReceived is never reached for POSIT.
            try
            {
                this.ShowBusy();
                switch (_PositCommand.FunctionKind)
                {
                    case EGsiFunctionKind.AbsolutePolar:
                        l_Response = _GsiPosit.PositionAbsolute(_PositCommand);
                        break;
                    case EGsiFunctionKind.RelativePolar:
                        l_Response = _GsiPosit.PositionRelative(_PositCommand);
                        break;
                    case EGsiFunctionKind.RelativeLastMeasurement:
                        // Only positioning relative to the last measurement needs the interface
                        // model.
                        CGsiInterfaceModel l_InterfaceModelRelPrev = GetInterfaceModel();
                        l_Response = _GsiPosit.PositionRelativeToLastMeasurement(_PositCommand, l_InterfaceModelRelPrev);
                        break;
                    case EGsiFunctionKind.RelativeModel:
                        l_Response = _GsiPosit.PositionRelativeModel(_PositCommand);
                        break;
                    default:
                        throw new ArgumentException(
                          string.Format("unsupported function kind: POSIT/{0}", (char)_PositCommand.FunctionKind));
                }
            }
            catch(Exception l_Exception)
            {
                _Logger.Error(string.Format("failed to execute {0}", p_Command), l_Exception);
                l_Response = new CGsiResponse(EGsiReturnCode.GeneralError, ECodeType.Error, p_Command);
            }
            finally
            {
                // The busy indicator shown above is hidden on success and on failure.
                this.HideBusy();
            }

            return l_Response;
        }

        private CGsiResponse GsiCface(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CGsiCommandCface _CfaceCommand = (CGsiCommandCface)p_Command;
            CGsiResponse l_Response = null;
            try
            {
                this.ShowBusy();
                // A result of 0 is acknowledged; any nonzero result is answered with
                // MotorizationError.
                int l_Result = CCommonSensorCommands.ChangeFace(_Logger, _Sensor, false);
                if(l_Result == 0)
                {
                    l_Response = new CGsiResponse(p_Command);
                }
                else
                {
                    l_Response = new CGsiResponse(EGsiReturnCode.MotorizationError, ECodeType.Error, p_Command);
                }
            }
            catch(Exception l_Exception)
            {
                _Logger.Error(string.Format("failed to execute {0}", p_Command), l_Exception);
                l_Response = new CGsiResponse(EGsiReturnCode.GeneralError, ECodeType.Error, p_Command);
            }
            finally
            {
                this.HideBusy();
            }
            return l_Response;
        }

        /// <summary>
        /// The application is closed, and the close is waited for, before the acknowledgement is
        /// sent.
        /// </summary>
        private void GsiPowerOff(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            CDispatcherMessage l_Message = new CMessageCloseGsiApplication(this);
            CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();
            SendResponse(p_Sender, new CGsiResponse(p_Command));
        }

        private void InvalidCommand(CGsiCommandInterface p_Sender, CGsiCommand p_Command)
        {
            SendResponse(p_Sender, CGsiResponse.CreateInvalidCommandWarning(p_Command));
        }

        /// <summary>
        /// Logs the response, then blocks until the interface reports that the send has completed.
        /// </summary>
        private void SendResponse(CGsiCommandInterface p_Sender, CGsiResponse p_Response)
        {
            _Logger.Info(string.Format("send response {0} for command {1}",
                p_Response, p_Response.Command));
            p_Sender.SendResponse(p_Response).Synchronize();
        }
        #endregion

        #region Methods - attach/detach Gsi Callbacks

        private void AttachCallbacks()
        {
            // Plain assignment replaces any earlier handler, so a second attach from Activate or
            // from the MeasurementFile setter does not add a duplicate.
            _GsiInterface.PowerOff = OnPowerOff;
            _GsiInterface.CommandReceived = OnCommandReceived;
        }

        /// <summary>
        /// Clearing both handlers stops the interface from calling into this controller after
        /// Close.
        /// </summary>
        private void DetachCallbacks()
        {
            _GsiInterface.CommandReceived = null;
            _GsiInterface.PowerOff = null;
        }

        #endregion
    }
}
