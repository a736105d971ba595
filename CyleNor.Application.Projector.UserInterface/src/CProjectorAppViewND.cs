/*
 * Nadir projector view built on the Disto application view, adding a status bar, a plot that
 * follows projection changes, and a subscription to the measurement model. Load builds the status
 * controls and subscribes OnModelChanged to the open file's ModelChanged event. Messages reach
 * this class only after the base view has declined them, and then only projection changes from
 * this view's own controller update _PlotBox. The constructor creates the components container
 * that Dispose later releases.
 */
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.GeoModel.Common;

namespace CyleNor.Application.Projector.UserInterface
{
    /// <summary>
    /// Represents the Nadir projector application View.
    /// </summary>
    public class CProjectorAppViewND : Disto.UserInterface.CDistoAppViewND
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CProjectorAppViewND"/> class.<br></br>
        /// </summary>
        public CProjectorAppViewND()
            : base()
        {
            // Init winforms controls
            InitializeComponent();
        }

        /// <summary>
        /// Gets the list of all status bar controls to be displayed at the bottom of the main form.<br></br>
        /// </summary>
        /// <returns>list of status bar controls</returns>
        public override List<UserControl> GetAppStatusControls()
        {
            // Returns the field's list instance itself, so callers share it with this view.
            return _StatusControls;
        }

        /// <summary>
        /// Creates the projector controller behind this view.
        /// </summary>
        public override void CreateController()
        {
            _Controller = new CProjectorController();
        }

        /// <summary>
        /// Processes the Message.<br></br>
        /// By overriding the base method update the view control according to received message.
        /// </summary>
        /// <param name="p_Message">Message to be processed.</param>
        /// <returns>
        /// Always null.
        /// </returns>
        public override CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            // A non-null base result means the base consumed the message; this method still
            // returns null either way.
            if (base.OnMessage(p_Message) == null)
            {
                CMessageProjectionChanged projMessage = p_Message as CMessageProjectionChanged;
                // Projection messages from other controllers are ignored.
                if (projMessage != null && p_Message.Sender == GetController()) _PlotBox.Projection = projMessage.Projection;
            }
            return null;
        }
        /// <summary>
        /// Initializes the controls.
        /// </summary>
        /// <param name="p_Sender">Sender of the even</param>
        /// <param name="p_EventArgs">Event arguments</param>
        protected override void OnLoad(Object p_Sender, EventArgs p_EventArgs)
         {
            InitStatusControls();

            // With no file open at load, nothing is subscribed, and a file opened later is not
            // followed here.
            if (GetMainController().MeasurementFile != null)
            {
                GetMainController().MeasurementFile.ModelChanged += new CMeasurementFile.ModelChangedHandler(OnModelChanged);
            }
         }
        #region Private methods
        protected override void Dispose(bool disposing)
        {
            // Components are released only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
