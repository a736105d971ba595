/*
 * Adds a survey data interface to the shared 2D/3D measuring view. At activation it passes the
 * main controller's GsiInterface to its own CGsiController before base activation runs. It builds
 * its status controls when the form loads and subscribes to the measurement file's model changes
 * if a file exists. A projection change from its own controller is copied onto the plot box.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Application.Disto.UserInterface;
using CyleNor.Application.Gsi;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;

namespace CyleNor.Application.Gsi.UserInterface
{
    /// <summary>
    /// Class CGsiAppView implements the user interface of the measurement application Gsi.
    /// </summary>
    public class CGsiAppView : CDistoAppViewND
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CGsiAppView()
        {
        }

        /// <summary>
        /// get view's status controls
        /// </summary>
        /// <returns></returns>
        public override List<UserControl> GetAppStatusControls()
        {
            // Returns the list that InitStatusControls fills in the load handler.
            return _StatusControls;
        }

        /// <summary>
        /// Activate the view
        /// pass the main controller's gsi interface to my controller
        /// </summary>
        public override void ActivateView(bool p_MeasurementApplicationChanged)
        {
            // This cast relies on CreateController having stored a CGsiController; any other
            // controller type throws InvalidCastException here.
            CGsiController l_Controller = (CGsiController)_Controller;
            l_Controller.GsiInterface = GetMainController().GsiInterface;
            
            // Base activation runs after the interface is assigned, so the controller already
            // holds it during activation.
            base.ActivateView(p_MeasurementApplicationChanged);
        }

        /// <summary>
        /// create the view's controller
        /// </summary>
        public override void CreateController()
        {
            _Controller = new CGsiController();
        }

        /// <summary>
        /// get the view's controller
        /// </summary>
        /// <returns></returns>
        public override IViewController GetController()
        {
            return _Controller;
        }

        /// <summary>
        /// handle specific message events
        /// </summary>
        /// <param name="p_Message">the message event</param>
        /// <returns>the message result</returns>
        public override CMessageResult OnMessage(CDispatcherMessage p_Message)
        {
            // This if has no braces, so the projection check below runs only when the base class
            // returned null. A projection message is applied only when this view's own controller
            // sent it, so messages from other senders leave the plot box unchanged.
            CMessageResult l_Result = base.OnMessage(p_Message);
            if(l_Result == null)
            if(p_Message is CMessageProjectionChanged && p_Message.Sender == GetController())
            {
                CMessageProjectionChanged l_Message = (CMessageProjectionChanged)p_Message;
                _PlotBox.Projection = l_Message.Projection;
            }

            return l_Result;
        }

        /// <summary>
        /// On load event handler.
        /// </summary>
        /// <param name="p_Sender">The sender.</param>
        /// <param name="p_EventArgs">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(object p_Sender, System.EventArgs p_EventArgs)
        {
            // Status controls are built before the subscription, so GetAppStatusControls can
            // return them once loading is done.
            InitStatusControls();
            // With no measurement file open at load, no ModelChanged handler is attached.
            if (GetMainController().MeasurementFile != null)
            {
                GetMainController().MeasurementFile.ModelChanged += this.OnModelChanged;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // The designer's components container is disposed only on an explicit Dispose call,
            // not during finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CGsiAppView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "RooScanAppView";
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
