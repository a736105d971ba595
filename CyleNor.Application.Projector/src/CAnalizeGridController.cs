/*
 * Guides the user through measuring existing grid points and turns them into a projected grid.
 * Start resets the grid and sets the first measurement state. Each incoming sensor point is stored
 * in the measurement file, projected to 2D and routed by _State to ProcessPoint1, 2 or 3. After
 * the second point the user either types the second-axis spacing or measures a third point.
 * AnalizeGrid then fits the grid, asks for confirmation and hands it to the parent to start
 * projection. Paths ending in Undefined without analysis send the parent back to grid mode.
 */
using System;
using System.Drawing;
using System.Globalization;

using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;

using CyleNor.Application.Common;

namespace CyleNor.Application.Projector
{
	/// <summary>
	/// Steps of the point-measuring sequence; Undefined is the idle state that IsReady reports and
	/// that returns the parent to grid mode when no analysis was started.
	/// </summary>
	public enum EAnalizeGridState
	{
		WaitingForMeasurement1,
		WaitingForMeasurement2,
		WaitingForMeasurement3,
		AnalizeGrid,
		Undefined
	}

	/// <summary>
	/// How the user chose to fix the second axis after two points; Undefined covers a cancelled or
	/// unmatched choice.
	/// </summary>
	public enum E3rdPointOption
	{
		EnterDx,
		MeasurePoint,
		Undefined
	}

	enum ESpacingType
	{
		Dy,
		Dx
	}

	internal
	partial class CAnalizeGridController: ISpecialController
	{
		private readonly CProjectorController _Parent;
		private EAnalizeGridState _State;

		/// <summary>
		/// _StartPoint keeps the first measured model point; the 2D fields hold the projected
		/// points passed to the grid fit.
		/// </summary>
		private CPoint _StartPoint;
		private CPoint2D _Point1;
		private CPoint2D _Point2;
		private CPoint2D _Point3;

		/// <summary>
		/// Spacing typed by the user; zero (reset in Start) selects the three-point fit in
		/// AnalizeGrid when a third point exists.
		/// </summary>
		private double _EnteredDx;
		/// <summary>
		/// Counts entered by the user plus one, e.g. an input of 3 stores 4.
		/// </summary>
		private int _DxSpaces;
		private int _DySpaces;

		/// <summary>
		/// Created fresh in each Start and given to the parent as its point cloud once confirmed.
		/// </summary>
		private CGrid _Grid;


		internal
		CAnalizeGridController(CProjectorController p_Parent)
		{
			_Parent = p_Parent;
			InitStateIcons();
		}


		public
		string Name
		{
			get { return "ANALYZEGRIDCONTROLLER"; }
		}

		public
		bool IsReady
		{
			// Only Undefined counts as ready, so every other state, including AnalizeGrid during
			// confirmation, reports the controller as started.
			get { return _State == EAnalizeGridState.Undefined; }
		}

		public
		bool IsStarted
		{
			get { return !IsReady; }
		}

		public
		bool IsWaitingForMeasurement
		{
			get { return IsStarted; }
		}

		public
		bool IsWaitingForDelayedCommand
		{
			get { return false; }
		}

		public
		bool IsAbortable
		{
			get { return IsStarted; }
		}

		public
		bool IsMeasurementEditingAllowed
		{
			// Editing of measurements is allowed only while no sequence runs.
			get { return !IsStarted; }
		}

		public
		void Start()
		{
			// Resetting _EnteredDx to zero matters because AnalizeGrid uses it to choose between
			// the three-point fit and the entered-spacing fit.
			_State = EAnalizeGridState.WaitingForMeasurement1;
			_Grid = new CGrid();
			_StartPoint = null;
			_EnteredDx = 0;

            // notify user about expected action
            CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_MeasureExistingGridPoints);

			NotifyStateChanged();
			OpenViewfinder();
		}

		public
		void Abort()
		{
			_State = EAnalizeGridState.Undefined;
			NotifyStateChanged();
		}

		public
		bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response, CSensorInterface p_Sensor)
		{
			 // The response result is cast with as, so a result that is not a CSensorPoint arrives
			 // as null and is refused by ProcessSensorPoint.
			 return ProcessSensorPoint(p_MeasurementFile, p_Response.Result as CSensorPoint, EMeasurementKind.Manual, 0);
		}

		public
		bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
		{
             // Hidden point measurements keep their own kind and ruler offset instead of the
             // manual defaults.
             return ProcessSensorPoint(p_MeasurementFile, p_HiddenPointBuilder.ToSensorPoint(), p_HiddenPointBuilder.MeasurementKind, p_HiddenPointBuilder.RulerOffset);
		}

		public
		bool ProcessDelayedCommand(object p_Parameter)
		{
			return false;
		}

        public
        void HandleConnectionLost()
        {
              // nothing to do
        }
		


		private
		bool ProcessSensorPoint(CMeasurementFile p_MeasurementFile, CSensorPoint p_SensorPoint, EMeasurementKind p_MeasurementKind, double p_RulerOffset)
		{
			// Points arriving while idle or without sensor data are refused with false and not
			// stored.
			if (p_SensorPoint == null || IsReady)
				return false;

			// the measured grid point stays in the model, the analysis takes its place on the projection surface
			CPoint l_Point = p_MeasurementFile.AddSensorPoint(p_SensorPoint, p_MeasurementKind, p_RulerOffset, true, false);
			// The 2D coordinates come from the projection of the latest projection surface in the
			// file; the grid is fitted in that plane.
			CProjectionSurface l_ProjectionSurface = p_MeasurementFile.GetLastMeasurement<CProjectionSurface>();
			CPoint2D l_Point2D = l_ProjectionSurface.Projection.Transform(l_Point.ModelPoint);

			if (_State == EAnalizeGridState.WaitingForMeasurement1)
			{
				_StartPoint = l_Point;
				ProcessPoint1(l_Point2D);
			}
			else if (_State == EAnalizeGridState.WaitingForMeasurement2)
				ProcessPoint2(l_Point2D);
			else if (_State == EAnalizeGridState.WaitingForMeasurement3)
				ProcessPoint3(l_Point2D);
			else
				return false;

			return true;
		}

		private
		void ProcessPoint1(CPoint2D p_SensorPoint)
		{
			// Moves on to the second point and reopens the viewfinder for it.
			_Point1 = p_SensorPoint;
			_State = EAnalizeGridState.WaitingForMeasurement2;
			NotifyStateChanged();
			OpenViewfinder();
		}

		private
		void OpenViewfinder()
		{
			CMessageOpenViewfinder l_MessageOpenViewfinder = new CMessageOpenViewfinder(this);

			// Synchron starten, damit nach dem Klick auf das Icon sichergestellt ist, dass der Viewfinder erscheint.
			CDispatcher.Instance.SendMessageAsync(l_MessageOpenViewfinder).Synchronize();
		}

		private
		void ProcessPoint2(CPoint2D p_SensorPoint)
		{
			// Set only by a confirmed analysis; together with the final state it decides whether
			// the parent falls back to grid mode.
			bool l_AnalizeStarted = false;
			_Point2 = p_SensorPoint;
			
			// The first-axis point count is asked before the third-point option; cancelling it
			// ends the sequence.
			if (EnterDxPointCount())
			{
				// The state moves to the third measurement before the option popup, so the status
				// icon already shows the third axis while the user decides.
				_State = EAnalizeGridState.WaitingForMeasurement3;
				NotifyStateChanged();

				E3rdPointOption l_Option = UserAskFor3rdPointOption();
                
                // hide popup 
                CMessageResetDistMeasurementState l_PopupMessage = new CMessageResetDistMeasurementState(this);
                // Waits for the reset message to complete before acting on the chosen option.
                CDispatcher.Instance.SendMessageAsync(l_PopupMessage).Synchronize();


                if (l_Option == E3rdPointOption.EnterDx)
				{
					// AnalizeGrid sets the state back to Undefined itself, whatever the user
					// confirms.
					_State = EAnalizeGridState.AnalizeGrid;
					l_AnalizeStarted = AnalizeGrid(true);
				}
				else if (l_Option == E3rdPointOption.MeasurePoint)
				{
                    // notify user about expected action
                    CPopupHelper.ShowAssistantIfEnabledSync(this, CPopupId.Assistant_Measure3rdExistingGridPoint);
                    // The state stays WaitingForMeasurement3, so the next sensor point reaches
                    // ProcessPoint3.
                    OpenViewfinder();
				}
				else
				{
					_State = EAnalizeGridState.Undefined;
				}
			}
			else
			{
				_State = EAnalizeGridState.Undefined;
			}
			
			// Notified again because the option branches may have changed the state after the
			// first notification.
			NotifyStateChanged();
			
			// For example, a declined confirmation leaves Undefined with no analysis and returns
			// the parent to grid mode, while choosing to measure keeps WaitingForMeasurement3 and
			// skips this.
			if (!l_AnalizeStarted && _State == EAnalizeGridState.Undefined)
				_Parent.ProcessGridMode();
		}

		private
		void ProcessPoint3(CPoint2D p_SensorPoint)
		{
			_Point3 = p_SensorPoint;
			_State = EAnalizeGridState.AnalizeGrid;

			// The second-axis count is asked only now; an invalid entry makes AnalizeGrid do
			// nothing and return false, which leads to grid mode below.
			bool l_ValidSpacings = EnterDyPointCount();
			if (!l_ValidSpacings)
				_State = EAnalizeGridState.Undefined;
			bool l_AnalizeStarted = AnalizeGrid(l_ValidSpacings);
			NotifyStateChanged();

			if (!l_AnalizeStarted && _State == EAnalizeGridState.Undefined)
				_Parent.ProcessGridMode();
		}

		private
		E3rdPointOption UserAskFor3rdPointOption()
		{
			CGrid3rdPointOptions l_Message = new CGrid3rdPointOptions(this, string.Empty);
			SyncObject<CMessageResult> l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
			l_SyncObject.Synchronize();

			CMessageResultList l_Result = (CMessageResultList)l_SyncObject.Result;
			// The result text is matched against the keys of the two list entries; any other text
			// gives Undefined.
			switch (l_Result.Result.Text)
			{
				case "popups.4351.list_define_spacing_input":
					// Clearing the third point makes AnalizeGrid take the entered-spacing fit even
					// if an earlier run left a point here.
					_Point3 = null;
					bool l_ValidEntry = EnterDx(_Parent.GetMaxGridSpacing());
					// EnterDx returns false for a valid entry, so a valid spacing maps to EnterDx
					// and a cancelled one to Undefined.
					return l_ValidEntry ? E3rdPointOption.Undefined : E3rdPointOption.EnterDx;

				case "popups.4351.list_define_spacing_measure":
					return E3rdPointOption.MeasurePoint;

				default:
					return E3rdPointOption.Undefined;
			}
		}

		private
		bool EnterDx(double p_MaxGridSpacing)
		{
			// The validator bounds the input between the configured minimum and the parent's
			// maximum spacing; the popup starts from the user's stored Dx.
			double l_MinGridSpacing = CConfiguration.Instance.SystemSettings.ProjectorMinGridSpacing;
			CGridParamValidator l_Validator = new CGridParamValidator(l_MinGridSpacing, p_MaxGridSpacing);

			var l_Message = new CPopupData(this, CPopupId.Data_Spaceing_2ndAxis, new string[] { CLocalization.Instance.Units.GetLocalizedUnit(EResultValueType.eDistance, true) }, CConfiguration.Instance.UserSettings.ProjectorGridDx, EResultValueType.eDistance, l_Validator);
			SyncObject<CMessageResult> l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
			l_SyncObject.Synchronize();

			CMessageResultData l_Result = (CMessageResultData)l_SyncObject.Result;
			if (l_Result.IsValid)
			{
				// The input is formatted with the invariant culture and converted back from the
				// display unit into the internal distance value.
				_EnteredDx = CLocalization.Instance.Units.GetDelocalizedValue(l_Result.UserInput.ToString(CultureInfo.InvariantCulture), EResultValueType.eDistance);
				return false;
			}
			else
				return true;
		}

		private
		void SetupGridAligner(double p_Orientation, CModelPoint p_BasePoint)
		{
			// Builds an alignment from the parent's point cloud, which AnalizeGrid has just set to
			// the grid, on the last projection surface.
			CAlignmentBuilder l_Builder = new CAlignmentBuilder(_Parent.PointCloud);
			l_Builder.ProjectionSurface = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();
			l_Builder.Orientation = p_Orientation;

			CDimension2D l_Dim = l_Builder.ProjectionSurface.GetDimension2D(l_Builder.ProjectionSurface.Projection);
			// Without a given base point, the point cloud's first base point is derived from the
			// projection, the parent's active point and the surface's 2D dimensions.
			CModelPoint l_BasePoint = p_BasePoint ?? _Parent.PointCloud.GetFirstBasePoint(l_Builder.ProjectionSurface.Projection, _Parent.ActivePoint.ModelPoint, l_Dim);
			l_Builder.BasePoint = l_BasePoint;

			ITransformation3DTo2D l_Projection = l_Builder.ProjectionSurface.Projection;
			CMessageProjectionChanged l_Message = new CMessageProjectionChanged(_Parent, l_Projection);
			// Listeners receive the projection synchronously before the alignment is stored in the
			// measurement file.
			CDispatcher.Instance.SendMessageAsync(l_Message).Synchronize();

			_Parent.MeasurementFile.AddMeasurement(l_Builder, false, false);
		}

		private
		bool AnalizeGrid(bool p_ValidSpaces)
		{
			bool l_Return = false;
			if (p_ValidSpaces)
			{
				double l_Orientation;
				// Three-point fit when no spacing was typed and a third point exists; otherwise
				// two points plus the typed spacing and Dx count. Both return the orientation
				// later used for alignment.
				if (_EnteredDx == 0 && _Point3 != null)
					l_Orientation = _Grid.SetMeasuredGrid(_Point1, _Point2, _Point3, _DxSpaces, _DySpaces);
				else
					l_Orientation = _Grid.SetMeasuredGrid(_Point1, _Point2, _EnteredDx, _DxSpaces);

				// Set before the confirmation popup, so declining leaves the controller idle.
				_State = EAnalizeGridState.Undefined;
				
				if (CheckGridParams())
				{
					// The preview image shows Dx, Dy and both shifts in display units; the last
					// value is a formatted zero.
					Image l_Image = GridImageCreator.Create(_Grid,
						CLocalization.Instance.Units.GetFormattedValue(_Grid.Dx, EResultValueType.eDistance),
						CLocalization.Instance.Units.GetFormattedValue(_Grid.Dy, EResultValueType.eDistance),
						CLocalization.Instance.Units.GetFormattedValue(_Grid.Shiftx, EResultValueType.eDistance),
						CLocalization.Instance.Units.GetFormattedValue(_Grid.Shifty, EResultValueType.eDistance),
						CLocalization.Instance.Units.GetFormattedValue(0, EResultValueType.eDistance));
					CPopupConfirm l_Message = new CPopupConfirm(this, string.Empty, CPopupId.Confirm_Enter_Value, null, l_Image);
					SyncObject<CMessageResult> l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
					l_SyncObject.Synchronize();

					CMessageResultConfirm l_Result = (CMessageResultConfirm)l_SyncObject.Result;
					if (l_Result.Result == EResultConfirm.eOk)
					{
						// Only on OK is the grid handed over, aligned at the 3D point of the first
						// measured point, and projection started.
						_Parent.PointCloud = _Grid;
						CProjectionSurface l_ProjectionSurface = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>();
						SetupGridAligner(l_Orientation, l_ProjectionSurface.Projection.GetPoint3D(_Point1));
						_Parent.StartProjection();
						l_Return = true;
					}
				}
				else
				{
					// The advice quotes the configured minimum spacing in display units.
					double l_MinSpacing = CConfiguration.Instance.SystemSettings.ProjectorMinGridSpacing;
					string[] l_Params = new string[] { CLocalization.Instance.Units.GetFormattedValue(l_MinSpacing, EResultValueType.eDistance), string.Empty };
					CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_MinimumGridDistance, l_Params);
				}
			}

			return l_Return;
		}

		private
		bool CheckGridParams()
		{
			double l_MinGridSpacing = CConfiguration.Instance.SystemSettings.ProjectorMinGridSpacing;

			// A zero Dx passes, but Dy must reach the minimum; with a minimum of 0.1, Dx 0 and Dy
			// 0.25 pass, while Dy 0.05 fails.
			return ((_Grid.Dx == 0 || _Grid.Dx >= l_MinGridSpacing) && (_Grid.Dy >= l_MinGridSpacing));
		}

		private
		bool EnterDxPointCount()
		{
			// The validator uses the user's decimal separator; the popup defaults to 0.
			CGridPointCountValidator l_Validator = new CGridPointCountValidator(CConfiguration.Instance.UserSettings.DecimalSeparator);
			CPopupData l_Message = new CPopupData(this, CPopupId.Data_Grid_DxSpaces, "0", l_Validator);
			SyncObject<CMessageResult> l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
			l_SyncObject.Synchronize();

			CMessageResultData l_Result = (CMessageResultData)l_SyncObject.Result;
			if (l_Result.IsValid)
			{
				// Stores the entered count plus one; an input of 0 gives 1.
				_DxSpaces = Int32.Parse(l_Result.UserInput) + 1;
				return true;
			}
			else
				return false;
		}

		private
		bool EnterDyPointCount()
		{
			CGridPointCountValidator l_Validator = new CGridPointCountValidator(CConfiguration.Instance.UserSettings.DecimalSeparator);
			CPopupData l_Message = new CPopupData(this, CPopupId.Data_Grid_DySpaces, "0", l_Validator);
			SyncObject<CMessageResult> l_SyncObject = CDispatcher.Instance.SendMessageAsync(l_Message);
			l_SyncObject.Synchronize();

			CMessageResultData l_Result = (CMessageResultData)l_SyncObject.Result;
			if (l_Result.IsValid)
			{
				// Same rule as the first axis: an input of 2 stores 3.
				_DySpaces = Int32.Parse(l_Result.UserInput) + 1;
				return true;
			}
			else
				return false;
		}

		private
		void NotifyStateChanged()
		{
			// AnalizeGrid has no branch here, so the parent keeps the last icon until the state
			// becomes Undefined.
			if (_State == EAnalizeGridState.Undefined)
                _Parent.ClearWaitingForMeasurement();
			else if (_State == EAnalizeGridState.WaitingForMeasurement1)
                _Parent.SetWaitingForMeasurement(_StatusWaitingForMeasurement1, _StatusWaitingForMeasurementOff);
			else if (_State == EAnalizeGridState.WaitingForMeasurement2)
                _Parent.SetWaitingForMeasurement(_StatusWaitingForMeasurement2, _StatusWaitingForMeasurementOff);
			else if (_State == EAnalizeGridState.WaitingForMeasurement3)
                _Parent.SetWaitingForMeasurement(_StatusWaitingForMeasurement3, _StatusWaitingForMeasurementOff);
		}


		#region State Icons

		private const string _IconPath = "./images/app/projector/state";

        // Textures used while waiting for the grid points
        private Image _StatusWaitingForMeasurement1;
        private Image _StatusWaitingForMeasurement2;
        private Image _StatusWaitingForMeasurement3;
        private Image _StatusWaitingForMeasurementOff;
		
		protected void InitStateIcons()
		{
            // Loaded once in the constructor and reused on each state change; the off image is
            // passed alongside each active one.
            _StatusWaitingForMeasurement1 = CImageLoader.Load(_IconPath, "axis_1.png");
            _StatusWaitingForMeasurement2 = CImageLoader.Load(_IconPath, "axis_2.png");
            _StatusWaitingForMeasurement3 = CImageLoader.Load(_IconPath, "axis_3.png");
			_StatusWaitingForMeasurementOff = CImageLoader.Load(_IconPath, "axis_off.png");
        }

		#endregion
	}
}
