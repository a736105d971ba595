using System;

using log4net;

using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.GeoMath;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Sensor.SystemInterface;

namespace CyleNor.Application.Toolkit
{
	#region HeightTracking controller
	/// <summary>
	/// Implements the HeightTracking controller for AlrinorTPS1100.
	/// </summary>
	public partial class CHeightTrackingController : CToolController, ISpecialController
	{
		/// <summary>
		/// The controller's name.
		/// </summary>
		public const string NAME = "HEIGHTTRACKING";

		/// <summary>
		/// Contains the current state of the HeightTracking tool.
		/// </summary>
		private EHeightTrackingControllerState _State;
		
		/// <summary>
		/// The reference-point.
		/// </summary>
		private CSensorPoint _ReferencePoint;
		
		/// <summary>
		/// The sensor direction at the time of the viewfinder closing.
		/// </summary>
		private CSensorDirection _SensorDirection;

		/// <summary>
		/// Constructor of the AlrinorTPS1100 HeightTracking controller implementation.
		/// </summary>
		/// <param name="p_Parent">the parent controller</param>
		/// <param name="p_Logger">the logger instance of the parent controller</param>
		/// <param name="p_WorkItemQueue">the thread manager for spawned threads</param>
		public CHeightTrackingController (CToolkitController p_Parent, ILog p_Logger, 
			IWorkItemQueue p_WorkItemQueue) : base(p_Parent, p_Logger, p_WorkItemQueue)
		{
			_State = EHeightTrackingControllerState.Ready;
			this.NotifyStateChanged();
		}

		#region IController interface implementation

		/// <summary>
		/// The name of the controller, e. g. "MIRROR", "LINETRACKING", "COMFORTLEVELLING" or
		/// "HEIGHTTRACKING".
		/// </summary>
		public string Name
		{
			get { return NAME; }
		}

		/// <summary>
		/// Flag signalling that there is nothing to be done in idle state.
		/// </summary>		
		public bool IsReady
		{
			get { return (_State == EHeightTrackingControllerState.Ready); }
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
			get { return (_State == EHeightTrackingControllerState.WaitingForReferencePoint); }
		}

		/// <summary>
		/// Flag indicating if a delayed command platform mode is required in the current state.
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
			MeasureNewReferencePoint();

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
				case EHeightTrackingControllerState.WaitingForReferencePoint:
					_ReferencePoint = targetPoint.GetInFaceOne();
					ClearWaitingForMeasurement();
					ShowAssistant(CPopupId.Assistant_HeightTrackingMeasureTargetPoint);
					OpenViewfinder(false, EViewfinderControlConfiguration.HeightTracking, _ReferencePoint);
					_State = EHeightTrackingControllerState.Targeting;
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
		/// Handles the ViewfinderClose event.
		/// </summary>
		/// <param name="p_SensorDirection">the sensor direction when viewfinder close event occured</param>
		internal override void ViewfinderClosed(CSensorDirection p_SensorDirection)
		{
			Reset();
			NotifyStateChanged();
		}

		/// <summary>
		/// Resets the controller to its initial state.
		/// </summary>
		public override void Reset()
		{
			_ReferencePoint = null;
			_SensorDirection = null;
			_State = EHeightTrackingControllerState.Ready;
			base.Reset();
		}
		
		public override void AttachCallback()
		{
		}
		
		public override void DetachCallback()
		{
		}

		/// <summary>
		/// Starts the measuring of a new reference-point.
		/// </summary>
		private void MeasureNewReferencePoint()
		{
			_SensorLocation2D = new CPoint2D(0.0d, 0.0d);
			ClearResults();
			
			// show assistant
			ShowAssistant(CPopupId.Assistant_HeightTrackingMeasureReference);

			// show viewfinder
			OpenViewfinder(true);
			
			// show waiting for measurement
			ShowWaitingForMeasurement("meterfrom_on.png", "meterfrom_off.png");

			_State = EHeightTrackingControllerState.WaitingForReferencePoint;
		}
		
		private double GetHeight()
		{
			double CORRECTION_LIMIT = CUnitConverter.GradToRad(20.0d);
			
			// prevent calculation error by a limit: 20 Gon < abs(Vz) < 180 Gon
			double verticalAngle = Math.Abs(CAngle.NormalRelative(_SensorDirection.V));
			if (verticalAngle < CORRECTION_LIMIT || 
				verticalAngle > (Math.PI - CORRECTION_LIMIT))
			{
				return double.NaN;
			}
			
			double targetHorDist = _ReferencePoint.GetHorDist() / Math.Tan(verticalAngle);
			double referenceHeight = _ReferencePoint.GetVertDist();
			return (targetHorDist - referenceHeight);
		}
		
		private CSensorPoint GetPlumbedPoint()
		{
			double distance = Math.Abs(_ReferencePoint.GetHorDist() / Math.Sin(_SensorDirection.V));
			return new CSensorPoint(_ReferencePoint.Hz, _SensorDirection.V, distance);
		}

		/// <summary>
		/// Notifies references of state changes in the controller.
		/// </summary>
		protected override void NotifyStateChanged()
		{
			base.NotifyStateChanged();
			
			// otherwise the plumb button of the Viewfinder control is not enabled
			_Parent.NotifySensorAccessibilityChanged();
		}
	}
	#endregion
}
