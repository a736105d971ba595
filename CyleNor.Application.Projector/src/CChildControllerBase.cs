namespace CyleNor.Application.Projector
{
    using CyleNor.Core.Platform;
    using log4net;
    using Core.Configuration;
    using CyleNor.Sensor.HardwareInterface;
    using CyleNor.GeoModel.Persistence;
    using Core.Messaging;
    using GeoModel.Common;
    using CyleNor.Application.Common;
    using CyleNor.Sensor.EventInterface;
    using Core.GeoMath;
    using System;
    using CyleNor.Core.AsyncSubsystem;
    using System.Collections.Generic;
    using Core.Imaging;

    /// <summary>
    /// Base class for projector child controllers
    /// </summary>
    internal abstract class CChildControllerBase
    {
        /// <summary>
        /// Parent controller
        /// </summary>
        protected CProjectorController _Parent;
        /// <summary>
        /// Async subsystem worker queue
        /// </summary>
        protected IWorkItemQueue _WorkItemQueue;
        /// <summary>
        /// Reference to parent logger
        /// </summary>
        protected ILog _Logger;
        /// <summary>
        /// List of tools assigned to this controller
        /// </summary>
        protected CAppTool[] _Tools;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_Parent">Parent controller</param>
        /// <param name="p_WorkItemQueue">Async subsystem worker queue</param>
        /// <param name="p_Logger">logger</param>
        internal CChildControllerBase(CProjectorController p_Parent, IWorkItemQueue p_WorkItemQueue, ILog p_Logger)
        {
            _Parent = p_Parent;
            _WorkItemQueue = p_WorkItemQueue;
            _Logger = p_Logger;
            InitTools();
        }

        /// <summary>
        /// Initialize the tools assigned to this controller
        /// </summary>
        protected abstract void InitTools();

        /// <summary>
        /// Gets the measurement builder to use while measurement editing is opened
        /// </summary>
        internal virtual CMeasurementBuilder OpenMeasurementBuilder
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Activate the controller
        /// </summary>
        /// <param name="p_MeasurementChanged">true, if controller was deactivated while measurement was open</param>
        internal virtual void Activate(bool p_MeasurementChanged)
        {
            NotifySensorAccessibiltyChanged();
            UpdateToolState();
        }

        /// <summary>
        /// Deactivate the controller
        /// </summary>
        internal virtual void Deactivate()
        {
            // do nothing
        }

        /// <summary>
        /// Process a distance response
        /// </summary>
        /// <param name="p_Response">Response</param>
        /// <param name="p_SuppressErrorPopup">True, to suppress error popup</param>
        /// <returns>True, if processed</returns>
        internal virtual bool ProcessDistResponse(IResponse p_Response, bool p_SuppressErrorPopup)
        {
            return false;
        }

        /// <summary>
        /// Add a measured line that was dragged to the model
        /// </summary>
        /// <param name="p_Line">Line</param>
        internal virtual void AddDraggedLine(CLine p_Line)
        {
            // do nothing
        }

        /// <summary>
        /// Replace a line with 2 other lines
        /// </summary>
        /// <param name="p_LineAdded1">First additional Line</param>
        /// <param name="p_LineAdded2">Second additional Line</param>
        /// <param name="p_LineDeleted">Deleted Line</param>
        internal virtual void ReplaceLine(CLine p_LineAdded1, CLine p_LineAdded2, CLine p_LineDeleted)
        {
            //do nothing
        }

        /// <summary>
        /// Post process a distance response
        /// </summary>
        /// <param name="p_Response">Response</param>
        internal virtual void PostProcessDistResponse(IResponse p_Response)
        {
            // do nothing
        }

        /// <summary>
        /// Returns status of proposed line button
        /// </summary>
        /// <returns>True if enabled</returns>
        internal virtual bool GetProposedLineEnabled()
        {
            return false;
        }

        /// <summary>
        /// Gets the list of tools assigned to this controller.
        /// </summary>
        /// <returns>List of tools</returns>
        internal CAppTool[] GetTools()
        {
            return _Tools;
        }

        /// <summary>
        /// Reset the controller.
        /// </summary>
        internal virtual void Reset()
        {
            if (_Parent.ConnectedSensor != null)
            {
                if (_Parent.ConnectedSensor.SensorData.LaserMode != ELaserMode.Off)
                {
                    CCommonSensorCommands.SetLaserMode(_Parent.Logger, _Parent.ConnectedSensor, ELaserMode.Off);
                }
            }
        }

        /// <summary>
        /// Delete this controller, i.e. do all necessary cleanup.
        /// </summary>
        internal virtual void Delete()
        {
            // dispose the tool images
            foreach (CAppTool tool in _Tools)
            {
                if (tool != null)
                {
                    if (tool.Image != null)
                    {
                        tool.Image.Dispose();
                        tool.Image = null;
                    }
                    if (tool.LockedImage != null)
                    {
                        tool.LockedImage.Dispose();
                        tool.LockedImage = null;
                    }
                }
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Notify that the place of active items has changed
        /// </summary>
        protected void NotifyActiveItemsChanged()
        {
            CMessageActiveItemsChanged msg = new CMessageActiveItemsChanged(_Parent);
            CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
        }

        /// <summary>
        /// Notify that the sensor accessibility has changed
        /// </summary>
        protected void NotifySensorAccessibiltyChanged()
        {
            CMessageSensorAccessibiltyChanged msg = new CMessageSensorAccessibiltyChanged(_Parent);
            CDispatcher.Instance.SendMessageAsync(msg).Synchronize();
        }

        /// <summary>
        /// Processes remote keys callbacks from remote controller.
        /// </summary>
        /// <param name="p_KeyEvent">sensor event that occured</param>
        /// <returns>true if processed, or false if not</returns>
        internal abstract bool ProcessRemoteKey(CSensorEventRemoteControlKeyPressed p_KeyEvent);

        /// <summary>
        /// Update the state of all tools, i.e. hidden, visible, enabled ...
        /// </summary>
        internal abstract void UpdateToolState();
    }
}
