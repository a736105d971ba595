namespace CyleNor.Application.Projector
{
    using CyleNor.Application.Common;
    using Core.Configuration;
    using Core.GeoMath;
    using CyleNor.Sensor.HardwareInterface;
    using Core.Messaging;
    using GeoModel.Common;
    using System;
    using ImportExport.Interface;
    using CyleNor.Sensor.EventInterface;
    using CyleNor.Core.AsyncSubsystem;
    using CyleNor.Core.Imaging;
    using CyleNor.Core.Localization;

    /// <summary>
    /// Grid Aligner Controller that handles the user interactions for the alignment
    /// </summary>
    internal partial class CGridAlignerController : CChildControllerBase
    {
        /// <summary>
        /// Controller's Alignment
        /// </summary>
        private CAlignmentBuilder _Builder;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="p_Parent">Parent</param>
        /// <param name="p_WorkItemQueue">async subsystem worker queue</param>
        /// <param name="p_Logger">logger</param>
        public CGridAlignerController(CProjectorController p_Parent, IWorkItemQueue p_WorkItemQueue, log4net.ILog p_Logger) :
            base(p_Parent, p_WorkItemQueue, p_Logger)
        {
        }

        /// <summary>
        /// Starts the alignment process with a levelled point cloud at the model's reference point
        /// </summary>
        public void Start()
        {
            Start(0.0, null);
        }

        /// <summary>
        /// Makes a point of the model active: the alignment refers to it (REFPOINT mode)
        /// </summary>
        private void ActivateRefPoint()
        {
            if (_Parent.ActivePoint == null)
            {
                _Parent.MeasurementFile.ActivateLast<CLine>(_Parent.IsNotActivable);
                _Parent.UpdateActiveElements();
            }
        }

        /// <summary>
        /// Starts the alignment process based on the given orientation
        /// </summary>
        /// <param name="p_Orientation">Measured orientation</param>
        /// <param name="p_BasePoint">Point to use, or null if the model origin must be used.</param>
        public void Start(double p_Orientation, CModelPoint p_BasePoint)
        {
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            //If no alignment exists then create it.
            if (_Builder == null)
            {
                _Builder = new CAlignmentBuilder(_Parent.PointCloud)
                {
                    ProjectionSurface = _Parent.MeasurementFile.GetLastMeasurement<CProjectionSurface>(),
                    Orientation = p_Orientation,
                };

                // We are in REFPOINT mode
                ActivateRefPoint();

                // get the base point
                CDimension2D dBasePoints = _Builder.ProjectionSurface.GetDimension2D(_Builder.ProjectionSurface.Projection);
                CModelPoint modelPoint = p_BasePoint;
                if (modelPoint == null)
                {
                    modelPoint = _Parent.PointCloud.GetFirstBasePoint(_Builder.ProjectionSurface.Projection, _Parent.ActivePoint.ModelPoint, dBasePoints);
                }
                _Builder.BasePoint = modelPoint;

                // notify projection changed
                ITransformation3DTo2D proj = _Builder.ProjectionSurface.Projection;
                CMessageProjectionChanged msgProjChanged = new CMessageProjectionChanged(_Parent, proj);
                CDispatcher.Instance.SendMessageAsync(msgProjChanged).Synchronize();

                _Parent.MeasurementFile.AddMeasurement(_Builder);
                CPopupHelper.ShowAssistantIfEnabledAsync(this, CPopupId.Assistant_StartAligner);
            }
            else
            {
                ActivateRefPoint();
            }

            UpdateToolState();
        }

        internal override bool ProcessDistResponse(IResponse p_Response, bool p_SuppressErrorPopup)
        {
            return true;
        }

        /// <summary>
        /// Makes the alignment with the given measures
        /// </summary>
        public void MakeAlignement()
        {
            _Logger.Debug("GridAlignerController.MakeAlignement started");
            //The builder will return a correct alignment if it exists else a null value.
            CAlignmentBuilder builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            if (builder != null)
            {
                CAlignment alignment = builder.ToAlignement();
                alignment.ReferenceDimension = _Parent.MeasurementFile.GetReferenceDimension();

                // remove builder and replace with complete
                _Parent.MeasurementFile.DestroyBuilder(builder);
                _Parent.MeasurementFile.AddMeasurement(alignment);
            }
            _Logger.Debug("GridAlignerController.MakeAlignement... ended");
        }

        /// <summary>
        /// Moves up the alignment based on the possible step
        /// </summary>
        private void ToolUp()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            if (_Builder != null)
            {
                //Move the alignment and notify the file of the move
                _Builder.MoveUp(CLocalization.Instance.Units.GetDelocalizedAlignerStep());
                _Parent.MeasurementFile.NotifyModelChanged();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Moves down the alignment based on the possible step
        /// </summary>
        private void ToolDown()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            if (_Builder != null)
            {
                //Move the alignment and notify the file of the move
                _Builder.MoveDown(CLocalization.Instance.Units.GetDelocalizedAlignerStep());
                _Parent.MeasurementFile.NotifyModelChanged();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Moves left the alignment based on the possible step
        /// </summary>
        private void ToolLeft()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            if (_Builder != null)
            {
                //Move the alignment and notify the file of the move
                _Builder.MoveLeft(CLocalization.Instance.Units.GetDelocalizedAlignerStep());
                _Parent.MeasurementFile.NotifyModelChanged();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Moves right the alignment based on the possible step
        /// </summary>
        private void ToolRight()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            if (_Builder != null)
            {
                //Move the alignment and notify the file of the move
                _Builder.MoveRight(CLocalization.Instance.Units.GetDelocalizedAlignerStep());
                _Parent.MeasurementFile.NotifyModelChanged();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Validates the alignment operation and starts a projection if possible
        /// </summary>
        private void ToolOk()
        {
            //Reset the zoom to avoid confusion within the user.
            _Parent.ResetZoomMultiplicator(null);
            _Parent.StartProjection();
        }

        /// <summary>
        /// Levels the grids features on the base point
        /// </summary>
        private void ToolLevelGrid()
        {
            _Parent.MeasurementFile.BeginEditMeasurements();

            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            _Builder.LevelGrid();
            _Parent.MeasurementFile.EndEditMeasurements();
            _Parent.MeasurementFile.NotifyModelChanged();
            UpdateToolState();
        }

        /// <summary>
        /// Parallel-izes the grids orientation to the endPoint of the last line added
        /// </summary>
        private void ToolParallelGrid()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            // get active model
            CLine line = (CLine)_Parent.ActiveMeasurement;
            // rotate the builder, builder will call grid rotate
            if (_Builder != null && line != null)
            {
                _Parent.MeasurementFile.BeginEditMeasurements();
                _Builder.AdjustToLine(line);
                _Parent.MeasurementFile.EndEditMeasurements();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Rotates the grid by 90°
        /// </summary>
        private void ToolRotateGrid()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();
            // rotate 90°
            if (_Builder != null)
            {
                _Parent.MeasurementFile.BeginEditMeasurements();
                _Builder.Orientation = CAngle.NormalRelative(_Builder.Orientation + Math.PI / 2.0);
                _Parent.MeasurementFile.EndEditMeasurements();
            }

            UpdateToolState();
        }

        /// <summary>
        /// Tool action for aligning to active point
        /// </summary>
        protected virtual void ToolAlignToPoint()
        {
            // first get the alignment builder that was measured at this point
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            // get active model
            CPoint point = _Parent.ActivePoint;
            // rotate the builder, builder will call grid rotate
            if (_Builder != null && point != null)
            {
                _Parent.MeasurementFile.BeginEditMeasurements();
                try
                {
                    _Builder.AdjustToPoint(point);
                }
                finally
                {
                    _Parent.MeasurementFile.EndEditMeasurements();
                }
            }

            UpdateToolState();
        }

        /// <summary>
        /// Reset the controller.
        /// </summary>
        internal override void Reset()
        {
            // nothing to do here
        }

        /// <summary>
        /// Processes remote keys callbacks from remote controller.
        /// </summary>
        /// <param name="p_KeyEvent">sensor event that occured</param>
        /// <returns>true if processed, or false if not</returns>
        internal override bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent)
        {
            bool processed = false;
            // nothing to do here
            return processed;
        }

        /// <summary>
        /// Update the state of all tools, i.e. hidden, visible, enabled ...
        /// </summary>
        internal override void UpdateToolState()
        {
            _Logger.Debug("GridAlignerController.UpdateToolState started");
            _Builder = _Parent.MeasurementFile.GetLastMeasurement<CAlignmentBuilder>();

            _Tools[0].Enabled = true;
            _Tools[1].Enabled = true;
            _Tools[2].Enabled = true;
            _Tools[3].Enabled = true;
            _Tools[4].Enabled = this.GetEnableProjection();
            _Tools[5].Enabled = true;
            _Tools[6].Enabled = this.GetEnableWaterLevel();
            _Tools[7].Enabled = this.GetEnableParallel();
            _Tools[8].Enabled = this.GetEnableRotate();
            _Tools[9].Enabled = this.GetEnableAlignToPoint();
            _Logger.Debug("GridAlignerController.UpdateToolState started");
        }

        /// <summary>
        /// Gets and indicator for the availability of the projection tool at this stage
        /// </summary>
        /// <returns>True, if enabled</returns>
        private bool GetEnableProjection()
        {
            if ((_Parent.ConnectedSensor == null) ||
                (_Parent.ConnectedSensor.SensorData.State == ESensorState.Disconnected))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets and indicator for the availability of the water level tool at this stage
        /// </summary>
        /// <returns>True, if enabled</returns>
        private bool GetEnableWaterLevel()
        {
            return !(_Builder == null);
        }

        /// <summary>
        /// Gets and indicator for the availability of the grid rotation tool at this stage
        /// </summary>
        /// <returns>True, if enabled</returns>
        private bool GetEnableRotate()
        {
            bool enable = false;
            if (_Builder != null)
            {
                // builder exists
                enable = true;

                // check if cloud is a grid
                CGrid grid = _Builder.PointCloud as CGrid;
                if (grid != null && Math.Abs(grid.Dx- grid.Dy) < 0.00001)
                {
                    // same spacing, no sense
                    enable = false;
                }
            }
            return enable;
        }

        /// <summary>
        /// Gets and indicator for the availability of the grid parallel tool at this stage.
        /// </summary>
        /// <returns>True, if enabled</returns>
        private bool GetEnableParallel()
        {
            if (_Builder == null)
            {
                return false;
            }

            return _Parent.ActiveMeasurement != null && _Parent.ActiveMeasurement as CLine != null &&
                (_Builder.LineEndPoint != null || _Builder.PointCloud as CGrid != null);
        }

        /// <summary>
        /// Gets and indicator for the availability of the align to point tool at this stage.
        /// </summary>
        /// <returns>True, if enabled</returns>
        private bool GetEnableAlignToPoint()
        {
            return _Builder != null && _Parent.ActivePoint != null;
        }

        /// <summary>
        /// Initialize the tools.
        /// </summary>
        protected override void InitTools()
        {
            base._Tools = new CAppTool[CAppTool.MaxTools];
            base._Tools[0] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_0.png"), ToolUp, _WorkItemQueue);
            base._Tools[1] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_1.png"), ToolDown, _WorkItemQueue);
            base._Tools[2] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_2.png"), ToolLeft, _WorkItemQueue);
            base._Tools[3] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_3.png"), ToolRight, _WorkItemQueue);
            base._Tools[4] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_4.png"), ToolOk, _WorkItemQueue);
            base._Tools[5] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_5.png"), base._Parent.StartReference, _WorkItemQueue);
            base._Tools[6] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_6.png"), ToolLevelGrid, _WorkItemQueue);
            base._Tools[7] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_7.png"), ToolParallelGrid, _WorkItemQueue);
            base._Tools[8] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_8.png"), ToolRotateGrid, _WorkItemQueue);
            base._Tools[9] = new CAppTool(CImageLoader.Load("./images/app/projector/tool","aligner_9.png"), ToolAlignToPoint, _WorkItemQueue);
        }
    }
}
