/*
 * The view of the DISTO application and the base of the views built on it (GSI, ROOMSCAN,
 * PROJECTOR, AREAVOL): a plot box that fills the view and draws the measurement file, and the
 * status ruler in the application status bar. The constructor creates the controller (derived
 * views create theirs by overriding CreateController) and hands the controller the model-changed
 * handler and the ground view. Dispatcher messages from the view's own controller change the plot
 * box's projection, zoom and active items; a tap on the ruler opens the zoom slider. The status
 * controls are built on Load, and activation and deactivation go to the controller and show or hide
 * the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.MainController;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Common;
using CyleNor.UserInterface.Common;

namespace CyleNor.Application.Disto.UserInterface
{
    /// <summary>
    /// Class CDistoAppViewND implements the user interface of the measurement application DISTO.
    /// </summary>
    public class CDistoAppViewND : UserControl, IApplicationView, IView
    {
        protected CDistoController _Controller;
        protected List<UserControl> _StatusControls;
        protected CPlotBox _PlotBox;
        protected System.ComponentModel.IContainer components;
        private CPnlStatusRuler _PnlStatusRuler;

        #region Constructor
        /// <summary>
        /// The controller must exist before the model-changed handler is handed to it, and the
        /// handler reaches the plot box, which exists only after InitializeComponent. The controller
        /// needs a projection as soon as the main controller hands it a measurement file, before the
        /// view is first shown.
        /// </summary>
        public CDistoAppViewND()
        {
            CreateController();
            InitializeComponent();
            _Controller.SetModelChangedHandler(new CMeasurementFile.ModelChangedHandler(OnModelChanged));
            _Controller.Projection = CTransformationToGroundView.Default;
        }
        #endregion

        #region IApplicationView Members
        /// <summary>
        /// Null until Load has built the status controls.
        /// </summary>
        public virtual List<UserControl> GetAppStatusControls()
        {
            return _StatusControls;
        }
        #endregion

        #region IView Members
        public virtual void CreateController()
        {
            _Controller = new CDistoController();
        }

        public virtual IViewController GetController()
        {
            return _Controller;
        }

        /// <summary>
        /// Only messages sent by this view's own controller change the plot box, since every view
        /// receives every message; a localization change reaches the plot box and the ruler. The
        /// result is always null.
        /// </summary>
        public virtual CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            if (p_Message is CMessageLocalizationChanged)
            {
                _PlotBox.LocalizationChanged();
                if (_PnlStatusRuler != null)
                {
                    _PnlStatusRuler.HandleLocalizationChanged();
                }
            }
            else if (p_Message.Sender == _Controller)
            {
                if (p_Message is CMessageProjectionChanged)
                {
                    _PlotBox.Projection = ((CMessageProjectionChanged)p_Message).Projection;
                }
                else if (p_Message is CMessageChangeZoomMultiplicator)
                {
                    CMessageChangeZoomMultiplicator message = (CMessageChangeZoomMultiplicator)p_Message;
                    _PlotBox.ChangeZoomMultiplicator(message.Multiplicator, message.ZoomAll);
                }
                else if (p_Message is CMessageActiveItemsChanged)
                {
                    _PlotBox.ActiveItemsChanged();
                }
            }
            return null;
        }

        /// <summary>
        /// The plot box takes the controller's projection before the controller is activated.
        /// </summary>
        public virtual void ActivateView(bool p_MeasurementApplicationChanged)
        {
            _PlotBox.Projection = _Controller.Projection;
            _Controller.Activate(p_MeasurementApplicationChanged);
            Visible = true;
        }

        public virtual void DeactivateView()
        {
            _Controller.Deactivate();
            Visible = false;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The ruler follows the plot box's plotter, which the plot box creates on its own Load.
        /// </summary>
        protected void InitStatusControls()
        {
            _PnlStatusRuler = new CPnlStatusRuler(_PlotBox.Plotter);
            _PnlStatusRuler.RulerClick += OnRulerClick;
            _StatusControls = new List<UserControl>(new UserControl[] { _PnlStatusRuler });
        }

        /// <summary>
        /// The cast succeeds only when the parent view's controller is a CMainController; otherwise
        /// it throws InvalidCastException.
        /// </summary>
        protected CMainController GetMainController()
        {
            return (CMainController)((IView)Parent).GetController();
        }

        /// <summary>
        /// Model changes can be raised off the UI thread, so the call is re-dispatched through
        /// Invoke before the plot box is touched.
        /// </summary>
        protected void OnModelChanged(object p_Sender)
        {
            if (InvokeRequired)
            {
                Invoke(new CMeasurementFile.ModelChangedHandler(OnModelChanged), p_Sender);
                return;
            }
            _PlotBox.ModelChanged();
        }
        #endregion

        #region Event handlers
        protected virtual void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            InitStatusControls();
            // With no measurement file open at load, no ModelChanged handler is attached here.
            if (GetMainController().MeasurementFile != null)
            {
                GetMainController().MeasurementFile.ModelChanged += OnModelChanged;
            }
        }

        /// <summary>
        /// The zoom slider starts at the plotter's multiplicator; the controller answers with a
        /// zoom message that reaches OnMessage.
        /// </summary>
        private void OnRulerClick(object p_Sender, EventArgs p_EventArgs)
        {
            if (_PlotBox.Plotter != null)
            {
                _Controller.StartChangeZoomMultiplicator(_PlotBox.Plotter.ZoomMultiplicator, _PlotBox.Plotter.ZoomAll);
            }
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            _PlotBox = new CPlotBox();
            SuspendLayout();
            // 
            // _PlotBox
            // 
            _PlotBox.Dock = DockStyle.Fill;
            _PlotBox.Location = new System.Drawing.Point(0, 0);
            _PlotBox.Name = "_PlotBox";
            _PlotBox.Size = new System.Drawing.Size(502, 284);
            _PlotBox.TabIndex = 0;
            // 
            // CDistoAppViewND
            // 
            AutoScaleMode = AutoScaleMode.None;
            Controls.Add(_PlotBox);
            Margin = new Padding(0);
            Name = "CDistoAppViewND";
            Size = new System.Drawing.Size(502, 284);
            Load += new EventHandler(OnLoad);
            ResumeLayout(false);
        }
        #endregion
    }
}
