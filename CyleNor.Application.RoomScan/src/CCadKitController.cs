/*
 * Runs CAD construction tools on the active measurement of a room scan. Start stores the file,
 * measurement, point and unfold mode, shows a state icon and queues a work item that opens the
 * tool menu, with entries enabled according to the current selection. Circle and rectangle finish
 * inside that call and reset. The other tools register this object as the parent's child
 * controller and add a builder to the measurement file. Toolbar OK and Exit then walk through the
 * point-shift values or commit or abort that builder, and UpdateToolState feeds the parent's
 * current selection into it. Reset clears the session state and detaches from the parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.Core.Tools;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Sensor.EventInterface;
using log4net;

namespace CyleNor.Application.RoomScan
{
	internal partial class CCadKitController : IAppChildController, ISpecialController
	{
		/// <summary>
		/// Folder of the state icon, which is loaded once in the constructor.
		/// </summary>
		private const string _StateImagePath = "./images/app/roomscan/state";

		/// <summary>
		/// Owner that supplies selection, navigation, toolbar images and the child-controller slot
		/// this object joins while a builder tool runs.
		/// </summary>
		private readonly CRoomScanController _Parent;
		private readonly IWorkItemQueue _WorkItemQueue;
		private readonly ILog _Logger;
		/// <summary>
		/// Toolbar slots indexed by position; InitTools fills only slots 2 to 5.
		/// </summary>
		private CAppTool[] _Tools;
		/// <summary>
		/// Passed as both images of the distance-measurement state by SetStateIcon.
		/// </summary>
		private readonly Image _StateIcon;

		/// <summary>
		/// Set by Start and cleared by Reset; once it is null, Builder also returns null.
		/// </summary>
		private CMeasurementFile _MeasurementFile;
        private CMeasurement _ActiveMeasurement;
        private CPoint _ActivePoint;
        /// <summary>
        /// Picks which tools are offered: rectangle only in unfold mode, intersection and footing
        /// shift only outside it.
        /// </summary>
        private bool _UnfoldMode;
        /// <summary>
        /// Radian limit for the footing-shift check, recomputed on every Start; Reset leaves it
        /// unchanged.
        /// </summary>
        private double _LimitForShiftFooting;

		/// <summary>
		/// None is idle (IsReady). NotYetDefined covers the time between Start and the menu answer,
		/// and it already counts as started.
		/// </summary>
		internal enum ECadTools
		{
			None,
			NotYetDefined,
			CircleTool,
			RectangleTool,
			LineExtension,
			LineIntersection,
			FootingPoint,
			PointShift
		}

		private ECadTools _ActiveTool;
		/// <summary>
		/// Builder reference as found in the file's memento when AddBuilder ran; UpdateBuilder only
		/// uses it as an "is a builder running" guard.
		/// </summary>
		private CCadBuilder _Builder;
        /// <summary>
        /// Last accepted extension length, offered as the next default; Reset does not clear it, so
        /// it carries over sessions and starts at 0.
        /// </summary>
        private double _LineExtensionLength;

        /// <summary>
        /// Re-resolves the stored builder in the file's current memento on every read, so the copy
        /// valid in the present undo state is used. It returns null when there is no file or when
        /// the match is not a CCadBuilder.
        /// </summary>
        public CMeasurementBuilder Builder
        {
            get
            {
                if (_MeasurementFile == null)
                {
                    return null;
                }
                return _MeasurementFile.FindInCurrentMemento(this._Builder) as CCadBuilder;
            }
        }
        /// <summary>
        /// NaN means not yet entered. ToolOk and ToolExit read which of the three values are still
        /// NaN to tell the point-shift step: length, then angle, then offset.
        /// </summary>
        private double _PointShiftLength = double.NaN;
        private double _PointShiftAngle = double.NaN;
        private double _PointShiftOffset = double.NaN;

		/// <summary>
		/// Only loads the icon and builds the toolbar; no session exists until Start.
		/// </summary>
		public CCadKitController(CRoomScanController p_Parent, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
		{
			_Parent = p_Parent;
			_WorkItemQueue = p_WorkItemQueue;
			_Logger = p_Logger;
			this._StateIcon = CImageLoader.Load(_StateImagePath, "cad_on.png");
			InitTools();
		}

        #region Start & Exit

		/// <summary>
		/// The menu is queued on the work item queue, so Start returns before the user picks a
		/// tool.
		/// </summary>
		public void Start(CMeasurementFile p_MeasurementFile, CMeasurement p_ActiveMeasurement, CPoint p_ActivePoint, bool p_UnfoldMode)
        {
            // Makes IsStarted true while the menu is open.
            _ActiveTool = ECadTools.NotYetDefined;
			_MeasurementFile = p_MeasurementFile;
            _ActiveMeasurement = p_ActiveMeasurement;
            _ActivePoint = p_ActivePoint;
            _UnfoldMode = p_UnfoldMode;
            _LimitForShiftFooting = CUnitConverter.GradToRad(70);
			SetStateIcon();
            _WorkItemQueue.QueueWorkItem("PopupCadTools", PopupCadTools, null);
        }

		/// <summary>
		/// Blocks until the menu is answered, then maps the chosen item key to a tool. Any other
		/// answer, such as a cancel, resets the session. Accessibility is notified afterwards
		/// because the active tool changed.
		/// </summary>
		void PopupCadTools(object p_State)
		{
			CCadKitToolsPopup msg = new CCadKitToolsPopup(this, "cadkit.menu", GetEnableRectangleTool(), GetEnableIntersection(), GetEnableExtension(), GetEnableShiftFooting());
			SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(msg);
			syncObj.Synchronize();
			CMessageResultList res = (CMessageResultList)syncObj.Result;
			switch(res.Result.Text)
			{
				case "popups.4305.list_cad_circle":
                    _ActiveTool = ECadTools.CircleTool;
                    // Circle and rectangle complete and Reset inside these calls; the later tools
                    // stay active until OK or Exit.
                    EditCircle(_ActivePoint);
					break;

				case "popups.4305.list_cad_rectangle":
                    _ActiveTool = ECadTools.RectangleTool;
					// A measurement that is not a line arrives here as null, and the rectangle
					// step is then skipped.
					TransformToRectangle(_ActiveMeasurement as CLine);
					break;

				case "popups.4305.list_cad_lineextension":
                    _ActiveTool = ECadTools.LineExtension;
					StartLineExtension(_ActiveMeasurement as CLine);
					break;

                case "popups.4305.list_cad_lineintersection":
                    _ActiveTool = ECadTools.LineIntersection;
                    StartLineIntersection(_ActiveMeasurement as CLine);
                    break;

                case "popups.4305.list_cad_footingpoint":
                    _ActiveTool = ECadTools.FootingPoint;
                    StartFootingPoint(_ActiveMeasurement as CLine);
                    break;

                case "popups.4305.list_cad_pointshift":
                    _ActiveTool = ECadTools.PointShift;
                    StartPointShift(_ActiveMeasurement as CLine);
                    break;

                default:
                    Reset();
                    break;
			}
			NotifySensorAccessibiltyChanged();
		}

		/// <summary>
		/// Removes the builder from the file before clearing state, so an aborted construction
		/// leaves nothing in the file.
		/// </summary>
		public void Abort()
		{
            if (Builder != null)
			{
				_MeasurementFile.DestroyBuilder(Builder);
			}
			Reset();
		}

		/// <summary>
		/// Sets the tool to None before the accessibility notice, so listeners see IsReady. File,
		/// measurement and point are cleared last, after the parent has dropped this child
		/// controller.
		/// </summary>
		private void Reset()
		{
            ClearPointShift();
			ClearStateIcon();
			_Builder = null;
			_Parent.UpdateActiveElements();
			_ActiveTool = ECadTools.None;
			NotifySensorAccessibiltyChanged();
			_Parent.SetChildController(null);
			_MeasurementFile = null;
			_ActiveMeasurement = null;
			_ActivePoint = null;
		}

        /// <summary>
        /// Puts the point shift back at its first step, so the next run asks for the length first.
        /// </summary>
        private void ClearPointShift() 
        {
            _PointShiftLength = double.NaN;
            _PointShiftAngle = double.NaN;
            _PointShiftOffset = double.NaN;
        }
        #endregion

        #region Tool checks
        /// <summary>
        /// Needs unfold mode and a line whose horizontal distance and absolute vertical distance
        /// both exceed 0.01. A line with vertical distance 0 is not offered.
        /// </summary>
        private bool GetEnableRectangleTool()
		{
            CLine line = _ActiveMeasurement as CLine;
            return (_UnfoldMode && line != null && (line.GetHorDist() > 0.01 && Math.Abs(line.GetVertDist()) > 0.01));
		}

		private bool GetEnableIntersection()
		{
            return !_UnfoldMode && (_ActiveMeasurement is CLine);
		}

        private bool GetEnableExtension()
        {
            return (_ActiveMeasurement is CLine);
        }

        /// <summary>
        /// Compares the slope angle with π/2. A slope of exactly π/2 gives a difference of 0, which
        /// is below the limit, so the tool is enabled.
        /// </summary>
        private bool GetEnableShiftFooting()
        {
            CLine line = _ActiveMeasurement as CLine;
            return (!_UnfoldMode && line != null && (Math.Abs((Math.PI / 2) - line.GetSlopeAngle()) < _LimitForShiftFooting));
        }
        #endregion

        #region Tool ok
        /// <summary>
        /// Goes on to the next value of the point shift (angle, offset); else adds what the builder constructed to the file.
        /// </summary>
        private void ToolOk()
        {
            // With point shift, each OK moves one step forward. After the length, angle is still
            // NaN, so the angle is asked with its default. After the angle, the offset is asked.
            if (_ActiveTool == ECadTools.PointShift && double.IsNaN(_PointShiftAngle))
            {
                SetPointShiftAngle(_PointShiftAngle);
            }
            else if (_ActiveTool == ECadTools.PointShift && double.IsNaN(_PointShiftOffset))
            {
                SetPointShiftOffset(_PointShiftOffset);
            }
            else
            {
                // Commits only when the builder passes its consistency check against the file's
                // measurements. The builder is destroyed before its results are added, so it does
                // not stay in the file. Reset runs whether or not anything was committed.
                CCadBuilder builder = (CCadBuilder)Builder;
                if (builder != null && builder.ConsistencyCheck(_MeasurementFile.Measurements))
                {
                    IList<CMeasurement> measurements = builder.ToMeasurements(_MeasurementFile);
                    _MeasurementFile.DestroyBuilder(builder);
                    _MeasurementFile.AddMeasurements(measurements, true, false);
                    _MeasurementFile.ActivateLast(_Parent.IsNotActivable);
                }
                Reset();
            }
        }
        #endregion

        #region Tool exit
        /// <summary>
        /// Steps back instead of leaving. Line extension asks for its length again. Point shift
        /// re-asks the last value entered: the length while the angle is NaN, the angle while the
        /// offset is NaN, otherwise the offset. Any other tool aborts.
        /// </summary>
        private void ToolExit()
        {
            switch (_ActiveTool)
            {
                case ECadTools.LineExtension:
                    StartLineExtension((CLine)_ActiveMeasurement);
                    break;

                case ECadTools.PointShift:
                    if (double.IsNaN(_PointShiftAngle))
                    {
                        // The builder already exists, so StartPointShift reuses it and offers the
                        // previous length as the default.
                        StartPointShift((CLine)_ActiveMeasurement);
                    }
                    else if (double.IsNaN(_PointShiftOffset))
                    {
                        SetPointShiftAngle(_PointShiftAngle);
                    }
                    else
                    {
                        SetPointShiftOffset(_PointShiftOffset);
                    }
                    break;
                default:
                    Abort();
                    break;
            }
        }
        #endregion

        #region Add Builder
        /// <summary>
        /// Adds the builder to the file as a measurement, then keeps the memento copy so Builder
        /// resolves to the instance the file holds.
        /// </summary>
        private void AddBuilder(CMeasurementBuilder p_Builder)
		{
			_MeasurementFile.AddMeasurement(p_Builder);
			_Builder = _MeasurementFile.FindInCurrentMemento(p_Builder) as CCadBuilder;
			_Parent.UpdateActiveElements();
		}
        #endregion 

        #region Circle & Rectangle
        /// <summary>
        /// Puts a circle of the diameter the user gives around the point (replaces the circle already there).
        /// </summary>
        private void EditCircle(CPoint p_Center)
        {
            // An existing circle's diameter is the default, otherwise 0. Only a positive entry
            // changes the file. The undo point comes before the delete and the add, so one undo
            // restores the old circle. Example: entering 0.5 yields radius 0.25.
            CCircle circle = _MeasurementFile.FindCircle(p_Center);
            CMessageResultData userDiameter = AskUserDiameter(circle != null ? circle.Diameter : 0.0);
            if (userDiameter.IsValid)
            {
                double diameter = CLocalization.Instance.Units.GetDelocalizedValue(userDiameter.UserInput, EResultValueType.eDistance);
                if (diameter > 0.0)
                {
                    _MeasurementFile.SetUndoPoint();
                    if (circle != null)
                    {
                        _MeasurementFile.DeleteMeasurement(circle, false, true);
                    }
                    _MeasurementFile.AddMeasurement(new CCircle(p_Center, diameter / 2.0), false, false);
                    _MeasurementFile.ActivateLast(_Parent.IsNotActivable);
                }
            }
            Reset();
        }

        /// <summary>
        /// The file performs the conversion; the newest measurement is then activated.
        /// </summary>
        private void TransformToRectangle(CLine p_Line)
        {
            if (p_Line != null)
            {
                _MeasurementFile.LineToRectangle(p_Line);
                _MeasurementFile.ActivateLast(_Parent.IsNotActivable);
            }
            Reset();
        }
        #endregion

        #region Point Shift
        /// <summary>
        /// A builder kept from an earlier step is reused, so re-entering through ToolExit keeps its
        /// state. A cancelled length is NaN and aborts the session; so does a null Builder, because
        /// the length is then never asked.
        /// </summary>
        private void StartPointShift(CLine p_Line)
        {
            _Parent.SetChildController(this);

            if (Builder == null)
            {
                AddBuilder(new CPointShiftBuilder(p_Line));
            }

            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_PointShiftLength);
            if (Builder != null)
            {
                _PointShiftLength =  GetPointShiftLength(_PointShiftLength);
                ((CPointShiftBuilder)Builder).Length = _PointShiftLength;
                _Parent.UpdateActiveElements();
            }

            if (double.IsNaN(_PointShiftLength))
            {
                Abort();
            }
        }

        /// <summary>
        /// When no length has been entered yet, the default is the active line's horizontal
        /// distance.
        /// </summary>
        private double GetPointShiftLength(double p_DefaultLength)
        {
            // One allowed range pair, (100, -100), is handed to the validator, which interprets
            // it.
            List<CPair<double,double>> allowedInputRanges = new List<CPair<double,double>>() {new CPair<double,double>(100, -100)};
            CRangedDistanceValidator validator = new CRangedDistanceValidator(allowedInputRanges);
            double defaultLength = double.IsNaN(p_DefaultLength) ? ((CLine)_ActiveMeasurement).GetHorDist() : p_DefaultLength;
            return AskUserDistance(defaultLength, validator, CPopupId.Data_CadPointShiftLength);
        }

        private void SetPointShiftAngle(double p_DefaultAngle)
        {
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_PointShiftAngle);
            // With no earlier angle, the default is 90 in the user's angle unit, delocalized.
            double defaultAngle = double.IsNaN(p_DefaultAngle) ? CLocalization.Instance.Units.GetDelocalizedValue(90.0, EResultValueType.eAngle) : p_DefaultAngle;
            if (Builder != null)
            {
                _PointShiftAngle = AskUserAngle(defaultAngle, CPopupId.Data_CadPointShiftAngle);
                ((CPointShiftBuilder)Builder).Angle = _PointShiftAngle;
                _Parent.UpdateActiveElements();
            }

            if (double.IsNaN(_PointShiftAngle))
            {
                Abort();          
            }
        }

        private void SetPointShiftOffset(double p_DefaultOffset)
        {
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_PointShiftOffset);
            List<CPair<double, double>> allowedInputRanges = new List<CPair<double, double>>() { new CPair<double, double>(100, -100) };
            CRangedDistanceValidator validator = new CRangedDistanceValidator(allowedInputRanges);
            // With no earlier offset, the default is 0.
            double defaultOffset = double.IsNaN(p_DefaultOffset) ? CLocalization.Instance.Units.GetDelocalizedValue(0.0, EResultValueType.eDistance) : p_DefaultOffset;
            if (Builder != null)
            {
                _PointShiftOffset = AskUserDistance(defaultOffset, validator, CPopupId.Data_CadPointShiftOffset);
                ((CPointShiftBuilder)Builder).Offset = _PointShiftOffset;
                _Parent.UpdateActiveElements();
            }

            if (double.IsNaN(_PointShiftOffset))
            {
                Abort();
            }
        }
        #endregion

        #region Footing Point
        /// <summary>
        /// The builder then waits for a point. UpdateToolState copies the parent's active point
        /// into it until OK is pressed.
        /// </summary>
        private void StartFootingPoint(CLine p_Line)
        {
            _Parent.SetChildController(this);
            if (Builder == null)
            {
                AddBuilder(new CFootingPointBuilder(p_Line));
            }
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_FootingPoint);
        }

        private void UpdateFootingPoint()
        {
            ((CFootingPointBuilder)Builder).PointToBeFooted = _Parent.ActivePoint;
        }
        #endregion

        #region Line Intersection
        /// <summary>
        /// Like the footing point: the second line is taken from the parent's active measurement on
        /// each UpdateToolState.
        /// </summary>
        private void StartLineIntersection(CLine p_Line)
        {
            _Parent.SetChildController(this);
            if (Builder == null)
            {
                AddBuilder(new CLineIntersectionBuilder(p_Line));
            }
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_Intersection);
        }
        private void UpdateSecondIntersectionLine()
        {
            ((CLineIntersectionBuilder)Builder).SecondLine = _Parent.ActiveMeasurement as CLine;
        }
        #endregion 

        #region Line extension
		/// <summary>
		/// The length is asked at once. A cancel, or a missing builder, aborts the whole session
		/// instead of returning to the menu.
		/// </summary>
		private void StartLineExtension(CLine p_Line)
		{
			_Parent.SetChildController(this);

			if (Builder == null)
			{
				AddBuilder(new CLineExtensionBuilder(p_Line));
			}
            List<CPair<double,double>> allowedInputRanges = new List<CPair<double,double>>() {new CPair<double,double>(100, -100)};
            CRangedDistanceValidator validator = new CRangedDistanceValidator(allowedInputRanges);

            double length = AskUserDistance(_LineExtensionLength, validator, CPopupId.Data_CadLineLength);
            if (!double.IsNaN(length) && (Builder != null))
			{
                _LineExtensionLength = length;
				((CLineExtensionBuilder)Builder).SetLength(_LineExtensionLength);
				_Parent.UpdateActiveElements();
			}
			else
			{
                Abort();
			}
        }
        #endregion

        #region User Input
        /// <summary>
        /// The default is localized into the configured distance unit and written with invariant
        /// culture. The raw popup result is returned, and the caller checks IsValid.
        /// </summary>
        private CMessageResultData AskUserDiameter(double p_DefaultDiameter)
		{
            CDistanceValidator diameterValidator = new CDistanceValidator(CDistanceValidator.ESignedInput.NoSignedInput);
            string[] units = {CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true)};
            double localizedDefaultDiameter = CLocalization.Instance.Units.GetLocalizedValue(p_DefaultDiameter, CConfiguration.Instance.UserSettings.UnitDistance);
            string initString = localizedDefaultDiameter.ToString(CultureInfo.InvariantCulture);
            CPopupData popupData = new CPopupData(this, CPopupId.Data_CircleDiameter, units, initString, diameterValidator);

            SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(popupData);
            syncObj.Synchronize();
            return (CMessageResultData)syncObj.Result;
        }

        /// <summary>
        /// Returns NaN on a cancelled or invalid popup. Otherwise it delocalizes the entry and
        /// normalizes it with CAngle.NormalRelative.
        /// </summary>
        private double AskUserAngle(double p_DefaultAngle, uint p_PopupId)
        {
            CMessageResultData userAngle = CPopupHelper.AskUserAngle(this, p_PopupId, p_DefaultAngle);
            double angle = double.NaN;
            if (userAngle.IsValid)
            {
                angle = CLocalization.Instance.Units.GetDelocalizedValue(userAngle.UserInput, EResultValueType.eAngle);
                angle = CAngle.NormalRelative(angle);
            }
            return angle;
        }

        /// <summary>
        /// Returns NaN when the popup is not valid. If the user leaves the prefilled text
        /// unchanged, the unformatted default is returned, so its full precision is not lost
        /// through the text round trip.
        /// </summary>
        private double AskUserDistance(double p_DefaultLength, CRangedDistanceValidator p_Validator, uint p_PopupId)
        {
            string[] units = { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) };
            string initString = p_Validator.GetInitString(p_DefaultLength, EResultValueType.eDistance, CDistanceValidator.EValidatorUsage.CadKit);
            CPopupData popupData = new CPopupData(this, p_PopupId, units, initString, p_Validator);
            SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(popupData);
            syncObj.Synchronize();
            CMessageResultData pointShiftLength = (CMessageResultData)syncObj.Result;
            double length = double.NaN;
            if (pointShiftLength.IsValid)
            {
                length = pointShiftLength.UserInput == initString ? p_DefaultLength : CLocalization.Instance.Units.GetDelocalizedValue(pointShiftLength.UserInput, EResultValueType.eDistance);
            }
            return length;
        }
        #endregion

        #region Helper
		/// <summary>
		/// Waits for the dispatcher, so listeners have handled the change before the caller
		/// continues.
		/// </summary>
		protected void NotifySensorAccessibiltyChanged()
		{
			CMessageSensorAccessibiltyChanged msg = new CMessageSensorAccessibiltyChanged(this);
			CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
		}
		#endregion
		
        #region Config
		public CAppTool[] GetAppTools()
        {
			return _Tools;
        }

		/// <summary>
		/// Slots 2 and 3 hand navigation to the parent; 4 is OK and 5 is Exit. Each action runs
		/// through the work item queue.
		/// </summary>
		private void InitTools()
		{
			_Tools = new CAppTool[CAppTool.MaxTools];
			_Tools[2] = new CAppTool(CImageLoader.Load(CRoomScanController.ToolImagePath, "cadkit_2.png"), _Parent.ToolBaseMovePrev, _WorkItemQueue);
			_Tools[3] = new CAppTool(CImageLoader.Load(CRoomScanController.ToolImagePath, "cadkit_3.png"), _Parent.ToolBaseMoveNext, _WorkItemQueue);
			_Tools[4] = new CAppTool(CImageLoader.Load(CRoomScanController.ToolImagePath, "cadkit_4.png"), ToolOk, _WorkItemQueue);
			_Tools[5] = new CAppTool(CImageLoader.Load(CRoomScanController.ToolImagePath, "cadkit_5.png"), ToolExit, _WorkItemQueue);
		}

		/// <summary>
		/// Refreshes the builder first, so the consistency check that enables OK sees the current
		/// selection.
		/// </summary>
		public void UpdateToolState()
		{
			UpdateBuilder();
			_Tools[2].Enabled = GetEnableMovePrev();
			_Tools[3].Enabled = GetEnableMoveNext();
            CCadBuilder builder = (CCadBuilder)this.Builder;
			_Tools[4].Enabled = builder != null && builder.ConsistencyCheck(_MeasurementFile.Measurements);
		}

		/// <summary>
		/// Only intersection and footing point take input from the parent's selection; other tools
		/// are left untouched.
		/// </summary>
		private void UpdateBuilder()
		{
			if (_Builder != null)
			{
				if (_ActiveTool == ECadTools.LineIntersection)
				{
					UpdateSecondIntersectionLine();
				}
				else if (_ActiveTool == ECadTools.FootingPoint)
                {
                    UpdateFootingPoint();
                }
			}
		}

		private void SetStateIcon()
		{
			CMessageSetDistMeasurementState msg = new CMessageSetDistMeasurementState(this, _StateIcon, _StateIcon);
			CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
		}

		private void ClearStateIcon()
		{
			CMessageResetDistMeasurementState msg = new CMessageResetDistMeasurementState(this);
			CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
		}
		#endregion       

        #region Navigation

        /// <summary>
        /// Navigation is blocked while extension or point-shift values are being typed.
        /// </summary>
        public bool IsNavigationAllowed()
        {
            return _ActiveTool != ECadTools.LineExtension && _ActiveTool != ECadTools.PointShift;
        }

		/// <summary>
		/// Footing point uses the parent's move variant; all other tools use the plain previous
		/// check. MoveNext below mirrors this.
		/// </summary>
		private bool GetEnableMovePrev()
        {
            return IsNavigationAllowed() && ((_ActiveTool == ECadTools.FootingPoint)? _Parent.GetBaseEnableMovePrev() : GetEnablePrev());
        }

		private bool GetEnablePrev()
		{
			return _Parent.GetBaseEnablePrev();
		}

		private bool GetEnableNext()
		{
			return _Parent.GetBaseEnableNext();
		}

		private bool GetEnableMoveNext()
        {
            return IsNavigationAllowed() && ((_ActiveTool == ECadTools.FootingPoint) ? _Parent.GetBaseEnableMoveNext() : GetEnableNext());
        }

        #endregion

        #region IAppChildController Members
        /// <summary>
        /// Identifier this child controller reports to its parent.
        /// </summary>
        public string Name
        {
            get
            {
                return "CADKITCONTROLLER";
            }
        }

		/// <summary>
		/// Idle only when the tool is None; NotYetDefined already counts as started.
		/// </summary>
		public bool IsReady
		{
			get
			{
				return _ActiveTool == ECadTools.None;
			}
		}

		public bool IsStarted
		{
			get
			{
				return !IsReady;
			}
		}

        public bool IsWaitingForMeasurement
        {
            get
            {
                return IsStarted;
            }
        }

        public bool IsWaitingForDelayedCommand
        {
            get
            {
                return false;
            }
        }

		public bool IsAbortable
		{
			get
			{
				return IsStarted;
			}
		}

		/// <summary>
		/// Editing is allowed when idle, and during intersection and footing point, because those
		/// tools pick another element from the selection.
		/// </summary>
		public bool IsMeasurementEditingAllowed
		{
			get
			{
                return IsReady || _ActiveTool == ECadTools.LineIntersection || _ActiveTool == ECadTools.FootingPoint;
			}
		}

		public void Start()
		{
		}

		/// <summary>
		/// Declines sensor measurements, hidden-point builders and delayed commands by returning
		/// false, so the caller handles them.
		/// </summary>
		public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
		{
			return false;
		}

		public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
		{
			return false;
		}

		public bool ProcessDelayedCommand(object p_Parameter)
		{
			return false;
		}

		public void HandleConnectionLost()
		{
		}
		#endregion
	}
}
