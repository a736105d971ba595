/*
 * Runs the set-out phase of grid projection: the point finder aims at the alignment's current grid
 * point, and each outcome is recorded in a CProjectionSetOutBuilder kept in the measurement file.
 * Tool buttons and remote keys scroll between grid points. A distance measurement followed by
 * ProcessDistResponse starts each set-out, which runs asynchronously under a cancelable busy
 * popup. The finder's FindCompleting event queues CompleteFind on the work item queue, which
 * records success or failure. The Alignment property re-runs Init whenever the last alignment in
 * the file changes, keeping the cached id and the parent's projection in step.
 */
using System;
using System.Collections.Generic;
using CyleNor.Application.Common;
using CyleNor.Core.AsyncSubsystem;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Imaging;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Sensor.EventInterface;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.Targeting.PointFinder;
using log4net;
using CyleNor.Sensor.SystemInterface;
using System.Threading;
using CyleNor.Core.Platform;
using CyleNor.Core.Localization;

namespace CyleNor.Application.Projector
{
    internal partial class CGridProjectionController : CChildControllerBase
    {
        /// <summary>
        /// Localization key for the caption of the busy popup shown while a point is being
        /// targeted.
        /// </summary>
        private const string _ProgressCaptionTargeting = "progress.measuring";

        #region Common

        /// <summary>
        /// Id of the alignment whose projection was last pushed to the parent; the Alignment
        /// property compares against it to detect a new alignment.
        /// </summary>
        private string _AlignmentId;
        internal CGridProjectionController(CProjectorController p_AppController, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
            : base(p_AppController, p_WorkItemQueue, p_Logger)
        {
        }
        /// <summary>
        /// Refreshes the projection, makes sure a set-out builder exists, shows the assistant once
        /// per builder and subscribes to the point finder. Failures are logged, not thrown, so a
        /// failing step leaves the later steps undone.
        /// </summary>
        internal override void Activate(bool p_MeasurementFileChanged)
        {
            _Logger.Info("GridProjectionController.Activate");
            Init();
            try
            {
                //We need the setoutbuilder now, otherwise the activity sequence does not recognize the setout builder as new item
                EnsureSetOutBuilder();

                base.Activate(p_MeasurementFileChanged);
                _Logger.Info("GridProjectionController.Activate ...SetOutBuilder=" + _SetOutBuilder.Id);
                // The assistant is shown asynchronously, at most once per builder id, and not
                // while the parent reports a special controller waiting for a measurement.
                if (_AssistantShownForBuilderId != _SetOutBuilder.Id &&
                    !_Parent.IsSpecialControllerWaitingForMeasurement())
                {
                    //new setoutbuilder -> assistant
                    _Logger.Debug("Show Projection SetOut Assistant");
                    CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_SelectGridPointAndPressDist);
                    _AssistantShownForBuilderId = _SetOutBuilder.Id;
                }
                RegisterPointFinder();
                _Logger.Info("GridProjectionController.Activate ...ended");
            }
            catch (Exception exc)
            {
                _Logger.Error("Failed to activate projection controller!", exc);
            }
        }
        /// <summary>
        /// Reuses the first set-out builder in the measurement file, or creates an empty one for
        /// the current alignment and adds it. It is called before each use of _SetOutBuilder
        /// because MakeProjectionSetOut sets the field to null.
        /// </summary>
        private void EnsureSetOutBuilder()
        {
            _SetOutBuilder = _Parent.MeasurementFile.GetFirstMeasurement<CProjectionSetOutBuilder>();
            if (_SetOutBuilder == null)
            {
                _SetOutBuilder = new CProjectionSetOutBuilder(Alignment, new List<CProjectionSetOutItem>());
                _Parent.MeasurementFile.AddMeasurement(_SetOutBuilder, false, false);
            }
        }
        /// <summary>
        /// Returns the alignment found by the cached id in the current memento. Init assigns
        /// _AlignmentId before reading this property, so the comparison then matches and Init is
        /// not re-entered.
        /// </summary>
        private CAlignment Alignment
        {
            get
            {
                String alignmentId = _Parent.MeasurementFile.GetLastMeasurement<CAlignment>().Id;
                if (alignmentId != _AlignmentId) //either the aligment has been changed from last-aligment or something else to a new aligment
                    Init();

                return (CAlignment)_Parent.MeasurementFile.FindInCurrentMemento(_AlignmentId);
            }
        }
        internal override void Deactivate()
        {
            UnregisterPointFinder();
        }
        /// <summary>
        /// Prevents OnFindCompleting from being subscribed twice. It stays false when the parent
        /// has no point finder, and UnregisterPointFinder then does nothing.
        /// </summary>
        private bool _IsPointFinderRegistered;
        private void RegisterPointFinder()
        {
            if (!_IsPointFinderRegistered)
            {
                if (_Parent.GetPointFinder() != null)
                {
                    _Parent.GetPointFinder().FindCompleting +=
                        new FindCompletingHandler(OnFindCompleting);
                    _IsPointFinderRegistered = true;
                }
            }
        }
        private void UnregisterPointFinder()
        {
            if (_IsPointFinderRegistered)
            {
                _Parent.GetPointFinder().FindCompleting -= OnFindCompleting;
                _IsPointFinderRegistered = false;
            }
        }
        /// <summary>
        /// Resets the hidden point controller and waits for it, re-inits the projection, and picks
        /// up the last set-out builder, creating one when none exists. A newly created builder also
        /// sets the parent's point cloud from its alignment. Active items are notified even if
        /// these steps fail.
        /// </summary>
        internal void Start()
        {
            _Logger.Info("GridProjectionController.Start");
            try
            {
                CMessageResetHiddenPointController msg = new CMessageResetHiddenPointController(this);
                CDispatcher.Instance.SendMessageAsync(msg).Synchronize();

                Init();
                _SetOutBuilder = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSetOutBuilder>();
                if (_SetOutBuilder == null)
                {
                    _SetOutBuilder = new CProjectionSetOutBuilder(Alignment, new List<CProjectionSetOutItem>());
                    _Parent.PointCloud = _SetOutBuilder.Alignement.PointCloud;
                    _Parent.MeasurementFile.AddMeasurement(_SetOutBuilder, false, false);
                }
            }
            catch (Exception exc)
            {
                _Logger.Error("Failed to start projection controller!", exc);
            }
            NotifyActiveItemsChanged();
            _Logger.Info("GridProjectionController.Start...ended");
        }
        /// <summary>
        /// Caches the last alignment's id, makes its projection surface's projection the parent's
        /// projection, and broadcasts the change, waiting until it has been handled.
        /// </summary>
        private void Init()
        {
            _Logger.Info("GridPojectorController.Init started");
            _AlignmentId = _Parent.MeasurementFile.GetLastMeasurement<CAlignment>().Id;
            _Logger.Debug("GridPojectorController.Init... SetProjection");
            _Parent.Projection = Alignment.ProjectionSurface.Projection;
            CMessageProjectionChanged msgPC = new CMessageProjectionChanged(_Parent, _Parent.Projection);
            CDispatcher.Instance.SendMessageAsync(msgPC).Synchronize();
            _Logger.Info("GridPojectorController.Init... ended");
        }

        /// <summary>
        /// Closes the current set-out into the file and clears the assistant marker, so the
        /// assistant appears again for the next builder.
        /// </summary>
        internal override void Reset()
        {
            base.Reset();
            if (_Parent.MeasurementFile != null)
            {
                MakeProjectionSetOut();
            }

            _AssistantShownForBuilderId = null;
        }

        /// <summary>
        /// The set-out is closed and an alignment builder added before the alignment is deactivated
        /// and the parent switches back to aligning.
        /// </summary>
        internal void ToolBackToAligner()
        {
            MakeProjectionSetOut();
            MakeAlignementBuilder();
            Alignment.IsDeActive = true;
            _Parent.StartAlign();
        }
        /// <summary>
        /// Moves the alignment's current grid point one step in the given direction and refreshes
        /// the displayed items. No measurement is taken here, unlike the remote scroll keys.
        /// </summary>
        internal void ToolUp()
        {
            Alignment.ScrollNextGridPoint(EScrollDirection.Up);
            NotifyActiveItemsChanged();
        }

        internal void ToolDown()
        {
            Alignment.ScrollNextGridPoint(EScrollDirection.Down);
            NotifyActiveItemsChanged();
        }

        internal void ToolLeft()
        {
            Alignment.ScrollNextGridPoint(EScrollDirection.Left);
            NotifyActiveItemsChanged();
        }

        internal void ToolRight()
        {
            Alignment.ScrollNextGridPoint(EScrollDirection.Right);
            NotifyActiveItemsChanged();
        }
        public void MakeAlignementBuilder()
        {
            CAlignment alignment = _Parent.MeasurementFile.GetLastMeasurement<CAlignment>();
            if (alignment != null)
            {
                // add an alignement builder for possible backward operations
                CAlignmentBuilder alignmentBuilder = alignment.ToAlignementBuilder();
                _Parent.MeasurementFile.AddMeasurement(alignmentBuilder, false, false);
            }
        }
        /// <summary>
        /// Turns the builder into a CProjectionSetOut only when it has targeted points. The builder
        /// is destroyed either way, so an empty set-out leaves nothing in the file. The field is
        /// then cleared, and later users call EnsureSetOutBuilder to get a new one.
        /// </summary>
        public void MakeProjectionSetOut()
        {
            if (_SetOutBuilder != null)
            {
                CProjectionSetOut projectionSetOut = null;
                if (_SetOutBuilder.TargetedPoints.Count > 0)
                {
                    projectionSetOut = _SetOutBuilder.ToProjectionSetOut();
                }
                _Parent.MeasurementFile.DestroyBuilder(_SetOutBuilder);
                if (projectionSetOut != null)
                {
                    _Parent.MeasurementFile.AddMeasurement(projectionSetOut, false, false);
                }
                _SetOutBuilder = null;
            }
        }

        #endregion

        #region SetOut

        private CProjectionSetOutBuilder _SetOutBuilder;
        private string _AssistantShownForBuilderId;

        /// <summary>
        /// Opens a busy progress popup without waiting for it; the sync object is kept so
        /// ClearCancelableBusy can close it. Cancelling the popup raises OnTargetingCancelled.
        /// </summary>
        private void ShowCancelableBusy()
        {
            _Progress = new CObservedProgress(EProgressType.Busy);
            _Progress.Cancelled += OnTargetingCancelled;
            CPopupProgress msg = new CPopupProgress(this, _ProgressCaptionTargeting, "", _Progress);
            _ProgressSyncObj = CDispatcher.Instance.SendMessageAsync(msg);
        }
        /// <summary>
        /// Does nothing when no popup is open or it has already finished. Otherwise it completes
        /// the progress and waits for the popup to close before dropping both references.
        /// </summary>
        private void ClearCancelableBusy()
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
        /// Marks the progress cancelled and stops the point finder; CompleteFind records no target
        /// when the find result is a CResultUserCancel.
        /// </summary>
        private void OnTargetingCancelled(object p_Sender, EventArgs p_EventArgs)
        {
            _Progress.NotifyOperationCancelled();
            _Parent.GetPointFinder().StopFind();
        }

        /// <summary>
        /// State handed from StartPointSetout to CompleteFind. Each new set-out overwrites it, so
        /// only one find can be tracked at a time.
        /// </summary>
        private SyncObject _PointFinderSyncObj;
        private CProjectionSurface _PointFinderSurface;
        private CModelPoint _PointFinderGridPoint;
        private bool _PointFinderSuppressErrorPopup;
        private CObservedProgress _Progress;
        private SyncObject<CMessageResult> _ProgressSyncObj;

        /// <summary>
        /// Shows the busy popup, switches the laser to point mode, stores the target data for
        /// CompleteFind, and starts an asynchronous search for the grid point in the given
        /// projection from the current sensor location.
        /// </summary>
        private void StartPointSetout(CModelPoint p_GridPoint, CProjectionSurface p_Surface, CProjection p_Projection, bool p_SuppressErrorPopup)
        {
            ShowCancelableBusy();

            CCommonSensorCommands.SetLaserMode(_Parent.Logger, _Parent.ConnectedSensor, ELaserMode.Point);
            CMeasurementFile measurementFile = _Parent.MeasurementFile;
            _PointFinderSurface = p_Surface;
            _PointFinderGridPoint = p_GridPoint;
            _PointFinderSuppressErrorPopup = p_SuppressErrorPopup;
            _PointFinderSyncObj = _Parent.GetPointFinder().FindProjectionPoint(p_GridPoint, p_Projection, measurementFile.CurrentSensorLocation);
        }
        /// <summary>
        /// Raised by the point finder when a find ends; the completion is queued on the work item
        /// queue instead of running inside the event handler.
        /// </summary>
        private void OnFindCompleting(CPointFinderInterface p_Sender)
        {
            _WorkItemQueue.QueueWorkItem("Complete SetOut", CompleteFind, null);
        }
        /// <summary>
        /// The targeted 2D point uses the surface's own projection, not the possibly shifted one
        /// the finder searched with. A found CSensorPoint is stored as an automatic measurement and
        /// paired with the target. Any other result except user cancel records a failed target, and
        /// user cancel records nothing. Exceptions record a failure and show an error unless popups
        /// are suppressed.
        /// </summary>
        private void CompleteFind(object p_State)
        {
            CPoint2D targetedPoint = _PointFinderGridPoint.ToPoint2D(_PointFinderSurface.Projection);
            try
            {
                _PointFinderSyncObj.Synchronize();
                ClearCancelableBusy();

                CSensorPoint foundPoint = _PointFinderSyncObj.Result as CSensorPoint;
                if (foundPoint != null)
                {
                    // the laser shows the set out point: it becomes a measured point of the set out
                    CPoint measuredPoint = _Parent.MeasurementFile.AddSensorPoint(foundPoint, EMeasurementKind.Automatic, 0.0, false, true);
                    EnsureSetOutBuilder();
                    _SetOutBuilder.AddSuccessfulTarget(targetedPoint, measuredPoint);
                }
                else if (!(_PointFinderSyncObj.Result is CResultUserCancel))
                {
                    EnsureSetOutBuilder();
                    _SetOutBuilder.AddFailedTarget(targetedPoint);
                }
            }
            catch (Exception exc)
            {
                _Logger.Error("Set out of the grid point failed", exc);
                ClearCancelableBusy();
                EnsureSetOutBuilder();
                _SetOutBuilder.AddFailedTarget(targetedPoint);
                if (!_PointFinderSuppressErrorPopup)
                {
                    CDispatcher.Instance.SendErrorMessage(CPopupId.Error_PointNotMeasureable).Synchronize();
                }
            }
            // Runs on every path so the next set-out starts clean and the model and active items
            // redraw.
            _PointFinderSyncObj = null;
            _Parent.MeasurementFile.NotifyModelChanged();
            NotifyActiveItemsChanged();
        }

        /// <summary>
        /// Enables all five set-out tools unconditionally after making sure a builder exists.
        /// </summary>
        internal override void UpdateToolState()
        {
            EnsureSetOutBuilder();
            _Tools[0].Enabled = true;
            _Tools[1].Enabled = true;
            _Tools[2].Enabled = true;
            _Tools[3].Enabled = true;
            _Tools[4].Enabled = true;
        }

        /// <summary>
        /// Writes slots 0 to 9, so CAppTool.MaxTools must be at least 10. Tools 0 to 4 map to back,
        /// up, down, left and right, each given the work item queue; slots 5 to 9 stay empty.
        /// </summary>
        protected override void InitTools()
        {
            _Tools = new CAppTool[CAppTool.MaxTools];

            _Tools[0] = new CAppTool(CImageLoader.Load(@"./images/app/projector/tool", @"setout0.png"), ToolBackToAligner, _WorkItemQueue);
            _Tools[1] = new CAppTool(CImageLoader.Load(@"./images/app/projector/tool", @"setout1.png"), ToolUp, _WorkItemQueue);
            _Tools[2] = new CAppTool(CImageLoader.Load(@"./images/app/projector/tool", @"setout2.png"), ToolDown, _WorkItemQueue);
            _Tools[3] = new CAppTool(CImageLoader.Load(@"./images/app/projector/tool", @"setout3.png"), ToolLeft, _WorkItemQueue);
            _Tools[4] = new CAppTool(CImageLoader.Load(@"./images/app/projector/tool", @"setout4.png"), ToolRight, _WorkItemQueue);
            _Tools[5] = null;
            _Tools[6] = null;
            _Tools[7] = null;
            _Tools[8] = null;
            _Tools[9] = null;
        }

        /// <summary>
        /// Starts a set-out of the alignment's base point and always returns true. By default the
        /// point is aimed at on the projection surface. When a valid measurement falls inside the
        /// cloud's 2D dimensions after the two Extend calls, a plane through the measured point
        /// with the surface's normal is used instead, and the base point is projected onto that
        /// plane. Missing or failed measurements keep the surface.
        /// </summary>
        internal override bool ProcessDistResponse(IResponse p_Response, bool p_SuppressErrorPopup)
        {
            CProjectionSurface surface = Alignment.ProjectionSurface;
            CProjection projection = surface.Projection;
            CModelPoint basePoint = Alignment.BasePoint;
            UpdateAngles();
            if (p_Response != null && !p_Response.IsError)
            {
                // Point is too far away from model ?
                CSensorPoint pr = (CSensorPoint)p_Response.Result;
                CModelPoint pm = new CModelPoint(pr, _Parent.MeasurementFile.CurrentSensorLocation);
                CPoint2D p2d = surface.Projection.Transform(pm);
                CDimension2D dim = Alignment.GetCloudDimension2D(surface.Projection);
                // Expand rectangle to enlarge dimensions
                // The model size may exceed the measured area
                // We also have taken care of the measured point may be outside the model
                dim = dim.Extend(1.5, 1.5);    // 1.5 meters
                dim = dim.Extend(-1.5, -1.5);  // 1.5 meters in the opposite direction
                if (dim.Contains(p2d))
                {
                    // It's fine
                    CPlane plane = new CPlane(pm, surface.Projection.Plane.Normal); 
                    projection = new CProjection(plane, surface.SensorLocation);
                    basePoint = plane.GetPointProjection(basePoint);
                }
            }
            StartPointSetout(basePoint, surface, projection, p_SuppressErrorPopup);
            
            return true;
        }
        /// <summary>
        /// Triggers an angle measurement and waits for it; failures are only logged, and the
        /// set-out continues.
        /// </summary>
        private void UpdateAngles()
        {
            try
            {
                _Parent.Sensor.MeasureAngle().Synchronize();
            }
            catch (Exception exc)
            {
                _Logger.Error("UpdateAngles failed", exc);
            }
        }
        /// <summary>
        /// Only key-down events are queued; every event is reported as handled.
        /// </summary>
        internal override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_Event)
        {
            if (p_Event.Action == ERemoteControlKeyAction.Down)
            {
                _WorkItemQueue.QueueWorkItem("Remote Key", TryExecuteRemoteKey, p_Event);
            }
            return true;
        }
        /// <summary>
        /// Runs on the work item queue. A key arriving while another is still executing is dropped,
        /// not delayed, and the flag is released in finally even if the key fails.
        /// </summary>
        private void TryExecuteRemoteKey(object p_State)
        {
            CSensorEventRemoteControlKeyPressed pressed = (CSensorEventRemoteControlKeyPressed)p_State;
            if (!CheckExecutingRemote())
            {
                try
                {
                    ExecuteRemoteKey(pressed);
                }
                catch (Exception exc)
                {
                    _Logger.Error("Remote key execution failed", exc);
                }
                finally
                {
                    ReleaseExecutingRemote();
                }
            }
        }
        private bool _ExecutingRemoteKey;
        /// <summary>
        /// Test-and-set under lock(this): returns true when a key is already executing, otherwise
        /// claims the flag and returns false.
        /// </summary>
        private bool CheckExecutingRemote()
        {
            bool retval;
            lock (this)
            {
                retval = _ExecutingRemoteKey;
                if (!retval)
                    _ExecutingRemoteKey = true;
            }
            return retval;
        }
        private void ReleaseExecutingRemote()
        {
            lock (this)
            {
                _ExecutingRemoteKey = false;
            }
        }
        /// <summary>
        /// The dist key measures and sets out with error popups suppressed; any other key goes to
        /// ProcessScrollKey.
        /// </summary>
        private void ExecuteRemoteKey(CSensorEventRemoteControlKeyPressed p_Evt)
        {
            if (p_Evt.Key.IsDist())
            {
                // dist presseds
                if (p_Evt.Action == ERemoteControlKeyAction.Down)
                {
                    // doing dist
                    IResponse response = PerformDist();
                    ProcessDistResponse(response, true);
                }
            }
            else if (p_Evt.Action == ERemoteControlKeyAction.Down)
            {
                // Scroll-key pressed -> timeless move
                ProcessScrollKey(p_Evt);
            }
        }
        /// <summary>
        /// Measures a polar point synchronously and returns null on failure, which makes
        /// ProcessDistResponse fall back to the projection surface.
        /// </summary>
        private IResponse PerformDist()
        {
            IResponse retval = null;
            try
            {
                SyncObject<IResponse> so = _Parent.Sensor.MeasurePolar();
                retval = so.Synchronize();
            }
            catch (Exception exc)
            {
                _Logger.Error("Measure polar failed", exc);
            }
            return retval;
        }
        /// <summary>
        /// Steps the grid point for the four direction keys, then always measures and sets out, so
        /// even a key that is none of them triggers a set-out at the current point.
        /// </summary>
        private void ProcessScrollKey(CSensorEventRemoteControlKeyPressed p_Evt)
        {
            if (p_Evt.Key.IsUp())
            {
                ToolUp();
            }
            else if (p_Evt.Key.IsDown())
            {
                ToolDown();
            }
            else if (p_Evt.Key.IsLeft())
            {
                ToolLeft();
            }
            else if (p_Evt.Key.IsRight())
            {
                ToolRight();
            }
            IResponse response = PerformDist();
            ProcessDistResponse(response, true);
        }
        #endregion
    }
}
