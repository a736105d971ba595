using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using log4net;

using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;
using CyleNor.Targeting.PointFinder;

namespace CyleNor.Application.Toolkit
{
	#region ComfortLevelling controller
	/// <summary>
	/// Implements the ComfortLevelling controller for AlrinorTPS1100.
	/// </summary>
	public partial class CComfortLevellingController : CToolController, ISpecialController
	{
		/// <summary>
		/// The controller's name.
		/// </summary>
		public const string NAME = "COMFORTLEVELLING";

		/// <summary>
		/// Contains the current state of the ComfortLevelling tool.
		/// </summary>
		private EComfortLevellingControllerState _State;

		/// <summary>
		/// The reference-point.
		/// </summary>
		private CSensorPoint _ReferencePoint;

		/// <summary>
		/// The reference-point.
		/// </summary>
		public CSensorPoint ReferencePoint
		{
			get
			{
				return _ReferencePoint;
			}
		}

		/// <summary>
		/// Constructor of the AlrinorTPS1100 ComfortLevelling controller implementation.
		/// </summary>
		/// <param name="p_Parent">the parent controller</param>
		/// <param name="p_Logger">the logger instance of the parent controller</param>
		/// <param name="p_WorkItemQueue">the thread manager for spawned threads</param>
		public CComfortLevellingController (CToolkitController p_Parent, ILog p_Logger,
			IWorkItemQueue p_WorkItemQueue) : base(p_Parent, p_Logger, p_WorkItemQueue)
		{
			_State = EComfortLevellingControllerState.Ready;
			this.NotifyStateChanged();
		}

		#region IController interface implementation

		/// <summary>
		/// The name of the controller, e. g. "MIRROR", "LINETRACKING", "COMFORTLEVELLING" or
		/// "HEIGHTTRACKING".
		/// </summary>
		public string Name
		{
			get
			{
				return NAME;
			}
		}

		/// <summary>
		/// Flag signalling that there is nothing to be done in idle state.
		/// </summary>		
		public bool IsReady
		{
			get
			{
				return (_State == EComfortLevellingControllerState.Ready);
			}
		}

		/// <summary>
		/// Flag signalling that a tool was started and is not completed yet.
		/// </summary>
		public bool IsStarted
		{
			get { return (IsReady == false); }
		}

		/// <summary>
		/// Flag indicating if a measurement is required in the current state.
		/// </summary>	
		public bool IsWaitingForMeasurement
		{
			get
			{
				return (_State == EComfortLevellingControllerState.WaitingForReferencepoint ||
						_State == EComfortLevellingControllerState.Rotating);
			}
		}

		/// <summary>
		/// Flag indicating if a delayed command platform mode is required.
		/// </summary>
		public bool IsWaitingForDelayedCommand
		{
			get { return false; }
		}

		/// <summary>
		/// Flag indicating if a started operation can be aborted.
		/// </summary>
		public bool IsAbortable
		{
			get { return true; }
		}
		
		/// <summary>
		/// Flag that indicates if the editing of measurements is allowed in this state.
		/// </summary>
		public bool IsMeasurementEditingAllowed
		{
			get { return (IsStarted == false); }
		}
		
		/// <summary>
		/// Starts the operation of the current state.
		/// </summary>
		public void Start()
		{
			if (_ReferencePoint == null)
			{
				MeasureNewReferencepoint();
			}
			else
			{
				string pressedItem = ShowList(CPopupId.List_DefineNewReferencePoint);
				if (pressedItem == "popups.4755.list_rotator_loop_new")
				{
					// cleanup
					this.TargetedPoints.Clear();
					this.ActivePoint = null;
					_ReferencePoint = null;

					MeasureNewReferencepoint();
				}
				else if (pressedItem == "popups.4755.list_rotator_loop_continue")
				{
					StartRotation();
				}
			}
			
			this.NotifyStateChanged();
			this.NotifyModelChanged(this);
		}

		/// <summary>
		/// Cancels any running controller action.
		/// </summary>
		public void Abort()
		{
			Reset();
		}

		/// <summary>
		/// Processes distance measurement.
		/// </summary>
		/// <param name="p_MeasurementFile">to save measurements to</param>
		/// <param name="p_Response">the distance measurement response to process</param>
		/// <param name="p_Sensor">the sensor</param>
		/// <returns>true if the response was processed</returns>
		public bool ProcessDistMeasurement(CMeasurementFile p_MeasurementFile, IResponse p_Response,
			CSensorInterface p_Sensor)
		{
			bool result;

			CSensorPoint targetPoint = (CSensorPoint) p_Response.Result;
			switch (_State)
			{
				case EComfortLevellingControllerState.WaitingForReferencepoint:
					_ReferencePoint = targetPoint.GetInFaceOne();
					this.ActivePoint = _ReferencePoint;
					ClearWaitingForMeasurement();
					StartRotation();
					result = true;
					break;
					
				case EComfortLevellingControllerState.Rotating:					
					CSensorPoint inTargetPoint = targetPoint.GetInFaceOne();
					ClearWaitingForMeasurement();
					StartSearchTarget(inTargetPoint);
					result = true;
					break;
				
				default:
					result = false;
					break;
			}
			
			this.NotifyStateChanged();
			this.NotifyModelChanged(this);
			
			return result;
		}

		/// <summary>
		/// Starts searching the target point.
		/// </summary>
		/// <param name="p_StartPoint">the sensor position when the distance measurement was done</param>
		private void StartSearchTarget(CSensorPoint p_StartPoint)
		{
			double horDirection = 0.0d;
			lock (_Guard)
			{
				try
				{
					// request target point
					_PointFinderSyncObj = _Parent.GetPointFinder().FindVertTargetPoint(this.ActivePoint, horDirection, p_StartPoint);
					
					// show progress popup with hardware interface
					ShowProgress();
					_State = EComfortLevellingControllerState.SearchingTargetPointVert;
				}
				catch (Exception ex)
				{
					_Logger.Error(String.Format("error returned by PointFinder::FindVertTargetPoint({0}, {1}, {2})",
						this.ActivePoint.ToString(), horDirection, p_StartPoint.ToString()), ex);
					UndoPosition();
					ClearProgress();
					_State = EComfortLevellingControllerState.Ready;
				}
			}
		}

		public bool ProcessHiddenPointBuilder(CMeasurementFile p_MeasurementFile, CHiddenPointBuilder p_HiddenPointBuilder, CSensorInterface p_Sensor)
		{
			throw new NotSupportedException();
		}

		public bool ProcessDelayedCommand(object p_Parameter)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Handles the situation when the connection to the sensor is lost.
		/// </summary>
		public void HandleConnectionLost()
		{
		}

		#endregion

		/// <summary>
		/// Resets the controller to its initial state.
		/// </summary>
		public override void Reset()
		{
			_ReferencePoint = null;
			_State = EComfortLevellingControllerState.Ready;
			base.Reset();
		}

		#region subscribe/unsubscribe PointFound event

		/// <summary>
		/// Subscribes the controller to the singleton PointFinder instance event stream. Issued by the parent when this 
		/// controller is active.
		/// </summary>
		public override void AttachCallback()
		{
			_Parent.GetPointFinder().FindCompleting += OnFindCompleting;
		}

		/// <summary>
		/// Unsubscribe the controller from the singleton PointFinder instance event stream. Issued by the parent when this 
		/// controller is not active.
		/// </summary>
		public override void DetachCallback()
		{
			_Parent.GetPointFinder().FindCompleting -= OnFindCompleting;
		}

		#endregion

		protected override void ShowResults()
		{
			if (this.ActiveLine != null)
			{
				List<CResult> results = this.ActiveLine.GetResults();
				
				// The prism height is not shown in the View
				CResult prismHeightResult = results.Find(delegate(CResult p_Result) { return ("DISTVERT" == p_Result.ResultID); } );
				if (prismHeightResult != null)
				{
					results.Remove(prismHeightResult);
				}
				
				// The horizontal distance should be positive
				CResult horDistResult = results.Find(delegate(CResult p_Result) { return ("DISTHOR" == p_Result.ResultID); } );
				horDistResult.Value = Math.Abs(horDistResult.Value);
				
				this._Parent.SetResults(results);
			}
			else
			{
				this._Parent.SetResults(new List<CResult>());
			}
		}

		/// <summary>
		/// Sets the controller into measurement acquisition mode for a new reference-point.
		/// </summary>
		private void MeasureNewReferencepoint()
		{
			ClearResults();
						
			// show assistant
			ShowAssistant(CPopupId.Assistant_TargetReferencepoint);
			
			// show viewfinder
			OpenViewfinder(false);
			
			// show waiting for measurement
			ShowWaitingForMeasurement("rotateref_on.png", "rotateref_off.png");

			_State = EComfortLevellingControllerState.WaitingForReferencepoint;
		}

		/// <summary>
		/// Shows a list popup.
		/// </summary>
		/// <param name="p_Id">the ID of the list popup to show
		/// (expected to be from CPopupId.List_DefineNewBackSight|CPopupId.List_DefineNewReferencePoint)</param>
		/// <returns>the text of the selected list item</returns>
		private string ShowList(uint p_Id)
		{            
			CComfortLevellingLoopPopup listPopup = new CComfortLevellingLoopPopup(this, string.Empty);
            SyncObject<CMessageResult> syncObj = CDispatcher.Instance.SendMessageAsync(listPopup);
            syncObj.Synchronize();
            CMessageResultList resultList = (CMessageResultList) syncObj.Result;
			return resultList.Result.Text;
		}

		/// <summary>
		/// Starts to operate sensor.
		/// </summary>
		private void StartRotation()
		{
			// show assistant
			ShowAssistant(CPopupId.Assistant_RotateSensorAndDist);
			
			// show viewfinder
			OpenViewfinder(false);

			// show waiting for measurement
			ShowWaitingForMeasurement("rotate_on.png", "rotate_off.png");

			_State = EComfortLevellingControllerState.Rotating;
		}

		/// <summary>
		/// Adds a new targeted line.
		/// </summary>
		/// <param name="p_NewPoint">the new point to draw a line to</param>
		private void AddTargetedLine(CSensorPoint p_NewPoint)
		{
			CSensorPoint startPoint;
			CSensorPoint endPoint = p_NewPoint;

			if (_TargetedPoints.Count == 0)
			{
				// Add first line
				startPoint = _ReferencePoint;
				CSensorPointLine.CalcSensorLocationGround(startPoint, endPoint, new CPoint2D(0.0d, 0.0d), Math.PI / 2, out _SensorLocation2D, out _SensorOrientation);
			}
			else
			{
				// Add next line
				startPoint = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
			}

			_TargetedPoints.Add(CSensorPointLine.CreateLineGround(startPoint, endPoint, _SensorLocation2D, _SensorOrientation));
		}

		/// <summary>
		/// Handles the FindCompleting event.
		/// </summary>
		/// <param name="p_Sender">the calling point-finder</param>
		private void OnFindCompleting(CPointFinderInterface p_Sender)
		{
			// check if the viewfinder is active again, because the parent might have left this controller but the event still arrived
			if (_Parent.LastController == this)
			{
				lock (_Guard)
				{
					// wait for lasttarget being set properly before handling the event
				}
				_WorkItemQueue.QueueWorkItem("CompleteFindPoint", new WaitCallback(CompleteFindPoint), null);
			}
		}

		/// <summary>
		/// Completes the point-finding operation.
		/// </summary>
		/// <param name="p_State">unused parameter</param>
		private void CompleteFindPoint(object p_State)
		{
			lock (_Guard)
			{
				if (_State == EComfortLevellingControllerState.SearchingTargetPointVert)
				{
					try
					{
						// wait for the result
						_PointFinderSyncObj.Synchronize();
						ClearProgress();
						
						// analyze result
						CSensorPoint resultPoint = _PointFinderSyncObj.Result as CSensorPoint;
						if (resultPoint != null)
						{
							CSensorPoint inResultPoint = resultPoint.GetInFaceOne();
							// Everything OK --> Add to the LineList
							AddTargetedLine(inResultPoint);
							this.ActivePoint = inResultPoint;
	
					        // finish measuring with hardware interface... 
					        _Parent.GetPointFinder().Sensor.SetLaserMode(ELaserMode.Off).Synchronize();
						}
						else
						{
							//unexpectedly missing point. -> undo position
							UndoPosition();
						}
					}
					catch (ExceptionCore ex)
					{
						_Logger.Error("rotator controller caught exception!", ex);
						ClearProgress();
						ShowError(ex, CPopupId.Error_PointNotAdjustable);
						UndoPosition();
					}
					finally
					{
						_PointFinderSyncObj = null;
						_State = EComfortLevellingControllerState.Ready;
					}
				}
				else
				{
					_Logger.Warn("unhandled state in ComfortLevellingController::CompleteFindPoint");
					_State = EComfortLevellingControllerState.Ready;
				}
			}
			NotifyStateChanged();
			NotifyModelChanged(this);
		}

		/// <summary>
		/// Leaves sensor at the point it was before the point-finder call.<br/>
		/// Reference Point: OCC<br/>
		/// But any measured point leads to a new OCC cast because different positions.
		/// </summary>
		private void UndoPosition()
		{
			CSensorPoint toSendToPosition;
			if (_TargetedPoints.Count > 0)
			{
				toSendToPosition = _TargetedPoints[_TargetedPoints.Count - 1].EndPt;
			}
			else
			{
				toSendToPosition = _ReferencePoint;
			}

			_Parent.SensorPositionAbsolute(toSendToPosition.Hz, toSendToPosition.V);
            _Parent.SensorLaserMode(ELaserMode.Off);
		}
	}
	#endregion
}
