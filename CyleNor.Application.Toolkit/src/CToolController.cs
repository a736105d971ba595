using System;
using System.Collections.Generic;
using System.Drawing;

using log4net;

using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.ExceptionManagement;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Toolkit
{
	#region Tool controller base
	/// <summary>
	/// Base class of the toolkit controllers.
	/// </summary>
	public abstract class CToolController
	{
		/// <summary>
		/// The path of the state icons.
		/// </summary>
		private const string _IconPath = "./images/app/toolkit/state";

		/// <summary>
		/// The caption of the progress popup while targeting.
		/// </summary>
		private const string _ProgressCaptionTargeting = "progress.measuring";

		/// <summary>
		/// The parent controller.
		/// </summary>
		protected CToolkitController _Parent;

		/// <summary>
		/// The sync object of a pending point-finder operation.
		/// </summary>
		protected SyncObject _PointFinderSyncObj;

		/// <summary>
		/// The logger instance of the parent controller.
		/// </summary>
		protected readonly ILog _Logger;

		/// <summary>
		/// The thread manager for spawned threads.
		/// </summary>
		protected IWorkItemQueue _WorkItemQueue;

		/// <summary>
		/// The lines between the targeted points.
		/// </summary>
		protected List<CSensorPointLine> _TargetedPoints;

		/// <summary>
		/// The 2D location of the sensor.
		/// </summary>
		protected CPoint2D _SensorLocation2D;

		/// <summary>
		/// The orientation of the sensor.
		/// </summary>
		protected double _SensorOrientation;

		private CSensorPoint _ActivePoint;
		private CSensorPointLine _ActiveLine;
		private CObservedProgress _Progress;
		private SyncObject<CMessageResult> _ProgressSyncObj;
		private Dictionary<string, Image> _ImagesOn;
		private Dictionary<string, Image> _ImagesOff;
		private EViewfinderControlConfiguration _ViewfinderControlConfiguration;

		/// <summary>
		/// Guards the point-finder operations.
		/// </summary>
		protected object _Guard = new object();

		/// <summary>
		/// Constructor of the tool controller.
		/// </summary>
		/// <param name="p_Parent">the parent controller</param>
		/// <param name="p_Logger">the logger instance of the parent controller</param>
		/// <param name="p_WorkItemQueue">the thread manager for spawned threads</param>
		protected CToolController(CToolkitController p_Parent, ILog p_Logger, IWorkItemQueue p_WorkItemQueue)
		{
			_Parent = p_Parent;
			_Logger = p_Logger;
			_WorkItemQueue = p_WorkItemQueue;
			_TargetedPoints = new List<CSensorPointLine>();
			_ImagesOn = new Dictionary<string, Image>();
			_ImagesOff = new Dictionary<string, Image>();
		}

		/// <summary>
		/// Subscribes the controller to the events it needs while active.
		/// </summary>
		public abstract void AttachCallback();

		/// <summary>
		/// Unsubscribes the controller from the events it needs while active.
		/// </summary>
		public abstract void DetachCallback();

		/// <summary>
		/// The configuration of the viewfinder controls.
		/// </summary>
		public EViewfinderControlConfiguration ViewfinderControlConfiguration
		{
			get { return _ViewfinderControlConfiguration; }
		}

		/// <summary>
		/// The lines between the targeted points.
		/// </summary>
		public List<CSensorPointLine> TargetedPoints
		{
			get { return _TargetedPoints; }
		}

		/// <summary>
		/// The 2D location of the sensor.
		/// </summary>
		public CPoint2D SensorLocation
		{
			get { return _SensorLocation2D; }
		}

		/// <summary>
		/// The active point; setting it also selects the line ending in it.
		/// </summary>
		public CSensorPoint ActivePoint
		{
			get { return _ActivePoint; }
			set
			{
				if (value != _ActivePoint)
				{
					_ActivePoint = value;
					if (_ActivePoint != null)
					{
						ActiveLine = _TargetedPoints.Find(delegate(CSensorPointLine p_Line) { return (_ActivePoint == p_Line.EndPt); } );
					}
					else
					{
						ActiveLine = null;
					}
				}
			}
		}

		/// <summary>
		/// Handles the ViewfinderClose event.
		/// </summary>
		/// <param name="p_SensorDirection">the sensor direction when viewfinder close event occured</param>
		internal virtual void ViewfinderClosed(CSensorDirection p_SensorDirection)
		{
		}

		/// <summary>
		/// The active line; setting it also selects its end point and shows its results.
		/// </summary>
		protected CSensorPointLine ActiveLine
		{
			get { return _ActiveLine; }
			set
			{
				if (value != _ActiveLine)
				{
					_ActiveLine = value;
					if (_ActiveLine != null)
					{
						ActivePoint = _ActiveLine.EndPt;
					}
					ShowResults();
					NotifyModelChanged(this);
				}
			}
		}

		/// <summary>
		/// Opens the viewfinder.
		/// </summary>
		/// <param name="p_Locked">flag if the viewfinder is locked</param>
		/// <param name="p_Config">the configuration of the viewfinder controls</param>
		/// <param name="p_ReferencePoint">the reference-point</param>
		protected void OpenViewfinder(bool p_Locked, EViewfinderControlConfiguration p_Config, CSensorPoint p_ReferencePoint)
		{
			_ViewfinderControlConfiguration = p_Config | EViewfinderControlConfiguration.ToolKit;
			CMessageOpenViewfinder message = new CMessageOpenViewfinder(this, p_Locked, _ViewfinderControlConfiguration,
				p_ReferencePoint, "TOOLKIT");
			SyncObject syncObj = CDispatcher.Instance.SendMessageAsync(message);
			syncObj.Synchronize();
		}

		/// <summary>
		/// Opens the viewfinder with the default configuration.
		/// </summary>
		/// <param name="p_Locked">flag if the viewfinder is locked</param>
		protected void OpenViewfinder(bool p_Locked)
		{
			OpenViewfinder(p_Locked, EViewfinderControlConfiguration.Normal, null);
		}

		/// <summary>
		/// Shows that a distance measurement is awaited.
		/// </summary>
		/// <param name="p_ImageOn">the image name for the on state</param>
		/// <param name="p_ImageOff">the image name for the off state</param>
		protected void ShowWaitingForMeasurement(string p_ImageOn, string p_ImageOff)
		{
			Image imageOn;
			if (!_ImagesOn.TryGetValue(p_ImageOn, out imageOn))
			{
				imageOn = CImageLoader.Load(_IconPath, p_ImageOn);
				_ImagesOn.Add(p_ImageOn, imageOn);
			}

			Image imageOff;
			if (!_ImagesOff.TryGetValue(p_ImageOff, out imageOff))
			{
				imageOff = CImageLoader.Load(_IconPath, p_ImageOff);
				_ImagesOff.Add(p_ImageOff, imageOff);
			}

			CMessageSetDistMeasurementState message = new CMessageSetDistMeasurementState(this, imageOn, imageOff);
			SyncObject syncObj = CDispatcher.Instance.SendMessageAsync(message);
			syncObj.Synchronize();
		}

		/// <summary>
		/// Shows an assistant popup if assistants are enabled.
		/// </summary>
		/// <param name="p_Id">the ID of the assistant popup</param>
		protected void ShowAssistant(uint p_Id)
		{
			CPopupHelper.ShowAssistantIfEnabledSync(this, p_Id);
		}

		/// <summary>
		/// Shows a data popup for a distance.
		/// </summary>
		/// <param name="p_Id">the ID of the data popup</param>
		/// <param name="p_Substitutions">the substitutions of the popup text</param>
		/// <param name="p_DefaultValue">the default value</param>
		/// <param name="p_PositiveNumbers">flag if only positive numbers are allowed</param>
		/// <param name="p_ResultValid">true if the user entered a valid value</param>
		/// <returns>the entered value or the default value</returns>
		protected double ShowData(uint p_Id, string[] p_Substitutions, double p_DefaultValue, bool p_PositiveNumbers,
			out bool p_ResultValid)
		{
			CDistanceValidator.ESignedInput signedInput = p_PositiveNumbers
				? CDistanceValidator.ESignedInput.NoSignedInput
				: CDistanceValidator.ESignedInput.SignedInput;
			IValidator validator = new CDistanceValidator(signedInput);
			return ShowData(p_Id, p_Substitutions, p_DefaultValue, validator, out p_ResultValid);
		}

		/// <summary>
		/// Shows a data popup.
		/// </summary>
		/// <param name="p_Id">the ID of the data popup</param>
		/// <param name="p_Substitutions">the substitutions of the popup text</param>
		/// <param name="p_DefaultValue">the default value</param>
		/// <param name="p_Validator">the validator of the user input</param>
		/// <param name="p_ResultValid">true if the user entered a valid value</param>
		/// <returns>the entered value or the default value</returns>
		protected double ShowData(uint p_Id, string[] p_Substitutions, double p_DefaultValue, IValidator p_Validator,
			out bool p_ResultValid)
		{
			double value = p_DefaultValue;
			CPopupData popup = new CPopupData(this, p_Id, p_Substitutions, value, EResultValueType.eDistance, p_Validator);
			CMessageResult result = CDispatcher.Instance.SendMessageAsync(popup).Synchronize();
			CMessageResultData resultData = (CMessageResultData) result;
			p_ResultValid = resultData.IsValid;
			if (p_ResultValid)
			{
				value = CLocalization.Instance.Units.GetDelocalizedValue(resultData.UserInput, EResultValueType.eDistance);
			}
			return value;
		}

		/// <summary>
		/// Shows an error popup.
		/// </summary>
		/// <param name="ex">the exception to show</param>
		/// <param name="p_PopupId">the ID of the error popup</param>
		protected void ShowError(ExceptionCore ex, uint p_PopupId)
		{
			if (ex.ExceptionID >= 10000u)
			{
				CDispatcher.Instance.SendErrorMessage(p_PopupId).Synchronize();
			}
			else
			{
				CCommonSensorCommands.ShowErrorMessage("PointFinder", ex, _Logger);
			}
		}

		/// <summary>
		/// Handles the cancelling of the targeting progress.
		/// </summary>
		private void OnTargetingCancelled(object sender, EventArgs e)
		{
			_Progress.NotifyOperationCancelled();
			_Parent.GetPointFinder().StopFind();
		}

		/// <summary>
		/// Shows the progress popup while targeting.
		/// </summary>
		protected void ShowProgress()
		{
			_Progress = new CObservedProgress(EProgressType.Busy);
			_Progress.Cancelled += new EventHandler(OnTargetingCancelled);
			CPopupProgress popup = new CPopupProgress(this, _ProgressCaptionTargeting, string.Empty, _Progress);
			_ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(popup);
		}

		/// <summary>
		/// Closes the progress popup.
		/// </summary>
		protected void ClearProgress()
		{
			if (_ProgressSyncObj != null && !_ProgressSyncObj.IsSignalled)
			{
				_Progress.NotifyCompleted();
				_Progress = null;
				_ProgressSyncObj.Synchronize();
				_ProgressSyncObj = null;
			}
		}

		/// <summary>
		/// Resets the waiting for a distance measurement.
		/// </summary>
		protected void ClearWaitingForMeasurement()
		{
			CMessageResetDistMeasurementState message = new CMessageResetDistMeasurementState(this);
			SyncObject syncObj = CDispatcher.Instance.SendMessageAsync(message);
			syncObj.Synchronize();
		}

		/// <summary>
		/// Shows the results of the active line.
		/// </summary>
		protected virtual void ShowResults()
		{
			if (ActiveLine != null)
			{
				_Parent.SetResults(ActiveLine.GetResults());
			}
			else
			{
				_Parent.SetResults(new List<CResult>());
			}
		}

		/// <summary>
		/// Clears the shown results.
		/// </summary>
		protected void ClearResults()
		{
			List<CResult> results = new List<CResult>();
			_Parent.SetResults(results);
		}

		/// <summary>
		/// Notifies references of state changes in the controller.
		/// </summary>
		protected virtual void NotifyStateChanged()
		{
			_Parent.UpdateToolState();
		}

		/// <summary>
		/// Notifies references of model changes in the controller.
		/// </summary>
		/// <param name="p_Controller">the changed controller</param>
		protected void NotifyModelChanged(CToolController p_Controller)
		{
			_Parent.NotifyModelChanged(p_Controller);
		}

		/// <summary>
		/// Resets the controller to its initial state.
		/// </summary>
		public virtual void Reset()
		{
			try
			{
				if (_PointFinderSyncObj != null)
				{
					_Logger.Warn("waiting for pending operation started on point-finder");
					_PointFinderSyncObj.Synchronize();
					_PointFinderSyncObj = null;
				}
			}
			catch (Exception ex)
			{
				_Logger.Error("error while waiting for pending point-finder operation in reset!", ex);
			}
			finally
			{
				if (_ProgressSyncObj != null)
				{
					ClearProgress();
				}
			}

			_TargetedPoints.Clear();
			_SensorLocation2D = null;
			_SensorOrientation = double.NaN;
			ActivePoint = null;
			ActiveLine = null;
			_ViewfinderControlConfiguration = EViewfinderControlConfiguration.ToolKit;
			ClearResults();
			ClearWaitingForMeasurement();
			NotifyStateChanged();
			NotifyModelChanged(this);
		}

		/// <summary>
		/// Finds a targeted point near the given position.
		/// </summary>
		/// <param name="p_Point">the position</param>
		/// <param name="p_SnapRadius">the snap radius</param>
		/// <returns>the found point or null</returns>
		public CSensorPoint FindPoint(CPoint2D p_Point, double p_SnapRadius)
		{
			CSensorPoint foundPoint = null;

			// first look for start and end points
			for (int i = 0; i < _TargetedPoints.Count && foundPoint == null; i++)
			{
				CSensorPointLine line = _TargetedPoints[i];
				if (line.StartPt2D.IsInCircle(p_Point, p_SnapRadius))
				{
					foundPoint = line.StartPt;
				}
				if (line.EndPt2D.IsInCircle(p_Point, p_SnapRadius))
				{
					foundPoint = line.EndPt;
				}
			}

			// then look for the lines
			for (int i = 0; i < _TargetedPoints.Count && foundPoint == null; i++)
			{
				CSensorPointLine line = _TargetedPoints[i];
				if (line.IsInSnapPolygon(p_Point, p_SnapRadius))
				{
					foundPoint = line.EndPt;
				}
			}

			return foundPoint;
		}
	}
	#endregion
}
