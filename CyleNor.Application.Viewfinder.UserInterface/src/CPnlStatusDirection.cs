/*
 * Shows the sensor's horizontal and vertical angles in two angle panels side by side, each with a
 * direction icon loaded at construction. Assigning ObservedLiveImage moves the LiveImageChanged
 * subscription from the old image to the new one and triggers an immediate refresh call. Each
 * event is re-posted to the UI thread before the localized Hz and V strings are written into the
 * panels. Resizing stretches every child of the flow panel to the control's full height.
 */
namespace CyleNor.Application.Viewfinder.UserInterface
{
    using System;

    using System.Windows.Forms;

    using Sensor.HardwareInterface;
    using Core.GeoMath;
    using Core.Imaging;
    using Core.Localization;

    /// <summary>
    ///  Displays the direction.
    /// </summary>
    public class CPnlStatusDirection : UserControl
    {
        #region Properties
        /// <summary>
        /// Folder passed to CImageLoader.Load together with each icon file name in the constructor.
        /// </summary>
        private const string _IconPath = "./images/app/viewfinder/state";

        /// <summary>Gets or sets the liveimage which is observed.</summary>
        public ILiveImage ObservedLiveImage
        {
            get
            {
                return _ObservedLiveImage;
            }

            set
            {
                // Assigning the instance already observed does nothing, so the handler is never
                // subscribed twice.
                if (_ObservedLiveImage != value)
                {
                    // unregister event if neccessary
                    if (_ObservedLiveImage != null)
                    {
                        // Unsubscribing before the field is replaced stops the previous image from
                        // still driving these panels.
                        _ObservedLiveImage.LiveImageChanged -= this.OnDirectionChanged;
                    }

                    // set new image and register for event
                    _ObservedLiveImage = value;
                    if (_ObservedLiveImage != null)
                    {
                        _ObservedLiveImage.LiveImageChanged += this.OnDirectionChanged;
                        // The direction argument is null here, so the handler leaves both texts
                        // unchanged until the image raises its first event.
                        this.OnDirectionChanged(null, null);
                    }
                }
            }
        }
        #endregion

        #region Construction

        /// <summary>Constructor.</summary>
        public CPnlStatusDirection()
        {
            this.InitializeComponent();
            // Icons are set after InitializeComponent because the designer code assigns null to
            // both.
            _PnlHz.Icon = CImageLoader.Load(_IconPath, "arrow_hor.png");
            _PnlV.Icon = CImageLoader.Load(_IconPath, "arrow_vert.png");
        }

        #endregion

        #region Event handling

        /// <summary>Handler for a changed direction.</summary>
        /// <param name="p_Sender">Source of the event.</param>
        /// <param name="p_Direction"><see cref="CSensorDirection"/> New value of the direction.</param>
        private void OnDirectionChanged(ILiveImage p_Sender, CSensorDirection p_Direction)
        {
            // Cross-thread operation not valid
            if (InvokeRequired)
            {
                // Wraps this same method so the identical call can be re-run on the UI thread,
                // where InvokeRequired is false.
                LiveImageChangedHandler le_LiveImageChanged = new LiveImageChangedHandler(OnDirectionChanged);
                // BeginInvoke queues the call and returns without waiting for the panels to
                // update.
                this.BeginInvoke(le_LiveImageChanged, p_Sender, p_Direction);
                return;
            }
        
            // Null directions, such as the one from the setter's initial call, update nothing.
            if (p_Direction != null)
            {
                double le_HzValue = p_Direction.Hz;
                double le_VValue = p_Direction.V;
                _PnlHz.AngleText = CLocalization.Instance.GetLocalizedViewfinderHz(le_HzValue);
                _PnlV.AngleText = CLocalization.Instance.GetLocalizedViewfinderV(le_VValue);
            }
        }

        /// <summary>
        /// Called when resize of the panel has occured
        /// </summary>
        /// <param name="p_Sender">Sender of the event</param>
        /// <param name="p_EventArgs">Eventarguments</param>
        private void OnResize(object p_Sender, EventArgs p_EventArgs)
        {
            foreach (Control le_Control in _FlowLayoutPanel.Controls)
            {
                // Width stays as it is while height follows the control; a control height of 40
                // gives the Hz panel a 134 x 40 minimum.
                le_Control.MinimumSize = new System.Drawing.Size(le_Control.Width, this.Height);
            }
        }
        #endregion

        #region Component Designer generated code


        /// <summary>
        /// Disposes resources used.
        /// </summary>
        /// <param name="disposing">True if managed resources should be deleted; otherwise false</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                ObservedLiveImage = null;
                if(null != components)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this._FlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._PnlHz = new CPnlStatusAngle();
            this._PnlV = new CPnlStatusAngle();
            this._FlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _FlowLayoutPanel
            // 
            this._FlowLayoutPanel.AutoSize = true;
            this._FlowLayoutPanel.BackColor = System.Drawing.Color.Transparent;
            this._FlowLayoutPanel.Controls.Add(this._PnlHz);
            this._FlowLayoutPanel.Controls.Add(this._PnlV);
            this._FlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._FlowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this._FlowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this._FlowLayoutPanel.Name = "_FlowLayoutPanel";
            this._FlowLayoutPanel.Size = new System.Drawing.Size(276, 32);
            this._FlowLayoutPanel.TabIndex = 0;
            // 
            // _PnlHz
            // 
            this._PnlHz.AngleText = "120.000°";
            this._PnlHz.BackColor = System.Drawing.Color.Transparent;
            this._PnlHz.Icon = null;
            this._PnlHz.Location = new System.Drawing.Point(0, 0);
            this._PnlHz.Margin = new System.Windows.Forms.Padding(0);
            this._PnlHz.Name = "_PnlHz";
            this._PnlHz.Size = new System.Drawing.Size(134, 32);
            this._PnlHz.TabIndex = 0;
            // 
            // _PnlV
            // 
            this._PnlV.AngleText = "120.000°";
            this._PnlV.BackColor = System.Drawing.Color.Transparent;
            this._PnlV.Icon = null;
            this._PnlV.Location = new System.Drawing.Point(134, 0);
            this._PnlV.Margin = new System.Windows.Forms.Padding(0);
            this._PnlV.Name = "_PnlV";
            this._PnlV.Size = new System.Drawing.Size(142, 32);
            this._PnlV.TabIndex = 1;
            // 
            // CPnlStatusDirection
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._FlowLayoutPanel);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CPnlStatusDirection";
            this.Size = new System.Drawing.Size(276, 32);
            this.Resize += new System.EventHandler(this.OnResize);
            this._FlowLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel _FlowLayoutPanel;
        private CPnlStatusAngle _PnlHz;
        private CPnlStatusAngle _PnlV;
        #endregion

        #region Membervariables
        /// <summary>
        /// Image whose LiveImageChanged event is currently subscribed; null means none.
        /// </summary>
        private ILiveImage _ObservedLiveImage;
        #endregion

}
    #endregion
}
