/*
 * Lays out a bottom bar whose flow panel places the clock, control-unit battery, connection and
 * sensor battery panels from right to left. The constructor applies the configured colour and
 * removes the control-unit battery panel when the platform does not leave power management to the
 * application. Sensor events are moved onto the UI thread and passed to the connection and sensor
 * battery panels, while blink calls go to every child that implements IStatusControl. A 10000 ms
 * timer refreshes the clock and the control-unit battery. That timer starts only once the clock
 * panel has loaded.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

using CyleNor.Core.Configuration;
using CyleNor.Sensor.HardwareInterface;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Status bar to be always shown at the bottom of the screen to indicate file state, battery state and connection state
    /// </summary>
    public class CEnvStatusBar : UserControl, IStatusControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
        private CPnlEnvConnection _PnlEnvConnection;
        private CPnlEnvCUBattery _PnlEnvCUBattery;
        private CPnlEnvSensorBattery _PnlEnvSensorBattery;
        private CPnlEnvClock _PnlEnvClock;
        /// <summary>
        /// Owned by components, ticks every 10000 ms into OnEnvTimerTick, and is first started in
        /// OnLoad.
        /// </summary>
        private Timer _EnvTimer;

        /// <summary>
        /// Creates an instance
        /// </summary>
        public CEnvStatusBar()
        {
            InitializeComponent();

            // Without a configuration instance the designer colours stay and the control-unit
            // battery panel is kept.
            if (CConfiguration.Instance != null)
            {
                this.BackColor = CConfiguration.Instance.GetColor(CColorID.EnvStatusBar);

                //Some HW platforms do not support CU battery reading in client application via .Net. 
                //In this case, the CU battery status is not evaluated and the status control shall be disabled. 
                if (CConfiguration.Instance.Platform.PowerManagementByApplication == false)
                {
                    // The panel is taken out of the flow panel before it is disposed, so Blink
                    // never reaches a disposed control. The null reference is what OnEnvTimerTick
                    // checks before reading the battery.
                    _FlowPanel.Controls.Remove(_PnlEnvCUBattery);
                    _PnlEnvCUBattery.Dispose();
                    _PnlEnvCUBattery = null;
                }
            }
        }

        #region IStatusControl implementation

        /// <summary>
        /// Action: the sensor connection state and battery state are updated
        /// Caution: When the application is being closed, the controls may have been disposed, 
        /// because the component is being removed.
        /// </summary>
        /// <param name="p_Sender">The sender of the event</param>
        /// <param name="p_NewState">The new sensor state</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly"),]	
        public void OnSensorDataChanged(Object p_Sender, ESensorState p_NewState)
        {
            // BeginInvoke queues the same method on the UI thread without blocking the caller, and
            // that second call takes the else branch.
            if (InvokeRequired == true)
            {
                SensorDataChangedHandler callback = new SensorDataChangedHandler(OnSensorDataChanged);
                this.BeginInvoke(callback, new object[] { p_Sender, p_NewState });
            }
            else
            {
                if (_PnlEnvConnection != null)
                {
                    _PnlEnvConnection.OnSensorDataChanged(p_Sender, p_NewState);                
                }

                if (_PnlEnvSensorBattery != null)
                {
                    _PnlEnvSensorBattery.OnSensorDataChanged(p_Sender, p_NewState);
                }	
            }
        }

        /// <summary>
        /// Action: the file state is updated
        /// </summary>
        /// <param name="p_StateBlinkOn">Blinking on or off</param>
        public void Blink(bool p_StateBlinkOn)
        {
            // Walks the flow panel's current children, so a removed control-unit battery panel is
            // skipped, and children without IStatusControl are ignored.
            foreach (Control l_Control in _FlowPanel.Controls)
            {
                IStatusControl l_IStatusControl = l_Control as IStatusControl;

                if (l_IStatusControl != null)
                {
                    l_IStatusControl.Blink(p_StateBlinkOn);
                }
            }
        }
        #endregion

        #region Controller Data Manipulation

        /// <summary>
        /// Action: the date and time is updated
        /// </summary>
        public void DateTimeSet()
        {
            // Stopping and starting the timer resets its count, so the next automatic refresh
            // comes a full 10000 ms after this manual one.
            _PnlEnvClock.DateTimeSet();

            // restart the timer to let it happen that the user has a time to read the date/time
            _EnvTimer.Stop();
            _EnvTimer.Start();
        }
        #endregion

        #region Localization

        /// <summary>
        /// The locale setting has been changed -> Update the UI.
        /// </summary>
        public void HandleLocalizationChanged()
        {
            _PnlEnvClock.HandleLocalizationChanged();
        }
        #endregion

        #region Event handler

        /// <summary>
        /// Wired to _PnlEnvClock.Load, not to this control's own Load, so it runs when the clock
        /// panel loads.
        /// </summary>
        private void OnLoad(object p_Sender, EventArgs p_EventArgs)
        {
            // Set the heights of all child controls to the available height in order to get a nice look
            foreach (Control l_Control in _FlowPanel.Controls)
            {
                // Height is this bar's height (34 in the designer), so every status panel fills
                // the bar vertically.
                l_Control.Height = Height;
            }

            // The minimum width scales with the display, for example 55 × 1.5 = 82.5, truncated to
            // 82.
            _PnlEnvClock.MinimumSize = new Size(GetScaledDimension(55), Height);

            _EnvTimer.Start();
        }

        private int GetScaledDimension(int p_Dimension)
        {
            float displayScallingFactor = (CConfiguration.Instance != null) ? CConfiguration.Instance.Platform.GetDisplayScalingFactor() : 1.0f;
            // The cast truncates toward zero.
            return (int)(p_Dimension * displayScallingFactor);
        }

        private void OnEnvTimerTick(Object p_Sender, EventArgs p_EventArgs)
        {
            _PnlEnvClock.DateTimeSet();

            // Null when the constructor removed the panel because the platform does not leave
            // power management to the application.
            if (_PnlEnvCUBattery != null)
            {
                _PnlEnvCUBattery.UpdateBatteryState();
            }
        }
        #endregion

        #region Dispose and desginer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components owns _EnvTimer, so disposing it also disposes the timer.
            if (disposing == true && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._FlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._PnlEnvClock = new CyleNor.UserInterface.Controls.CPnlEnvClock();
            this._PnlEnvCUBattery = new CyleNor.UserInterface.Controls.CPnlEnvCUBattery();
            this._PnlEnvConnection = new CyleNor.UserInterface.Controls.CPnlEnvConnection();
            this._PnlEnvSensorBattery = new CyleNor.UserInterface.Controls.CPnlEnvSensorBattery();
            this._EnvTimer = new System.Windows.Forms.Timer(this.components);
            this._FlowPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _FlowPanel
            // 
            this._FlowPanel.BackColor = System.Drawing.Color.Transparent;
            this._FlowPanel.Controls.Add(this._PnlEnvClock);
            this._FlowPanel.Controls.Add(this._PnlEnvCUBattery);
            this._FlowPanel.Controls.Add(this._PnlEnvConnection);
            this._FlowPanel.Controls.Add(this._PnlEnvSensorBattery);
            this._FlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._FlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this._FlowPanel.Location = new System.Drawing.Point(0, 0);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(392, 34);
            this._FlowPanel.TabIndex = 0;
            // 
            // _PnlEnvClock
            // 
            this._PnlEnvClock.AutoSize = true;
            this._PnlEnvClock.BackColor = System.Drawing.Color.Transparent;
            this._PnlEnvClock.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlEnvClock.Location = new System.Drawing.Point(337, 0);
            this._PnlEnvClock.Margin = new System.Windows.Forms.Padding(0);
            this._PnlEnvClock.MinimumSize = new System.Drawing.Size(55, 0);
            this._PnlEnvClock.Name = "_PnlEnvClock";
            this._PnlEnvClock.Size = new System.Drawing.Size(55, 34);
            this._PnlEnvClock.TabIndex = 4;
            this._PnlEnvClock.Load += new System.EventHandler(this.OnLoad);
            // 
            // _PnlEnvCUBattery
            // 
            this._PnlEnvCUBattery.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlEnvCUBattery.Location = new System.Drawing.Point(304, 1);
            this._PnlEnvCUBattery.Margin = new System.Windows.Forms.Padding(1);
            this._PnlEnvCUBattery.Name = "_PnlEnvCUBattery";
            this._PnlEnvCUBattery.Size = new System.Drawing.Size(32, 32);
            this._PnlEnvCUBattery.TabIndex = 2;
            // 
            // _PnlEnvConnection
            // 
            this._PnlEnvConnection.Location = new System.Drawing.Point(270, 1);
            this._PnlEnvConnection.Margin = new System.Windows.Forms.Padding(1);
            this._PnlEnvConnection.Name = "_PnlEnvConnection";
            this._PnlEnvConnection.Size = new System.Drawing.Size(32, 32);
            this._PnlEnvConnection.TabIndex = 1;
            // 
            // _PnlEnvSensorBattery
            // 
            this._PnlEnvSensorBattery.BatteryState = 100;
            this._PnlEnvSensorBattery.Location = new System.Drawing.Point(236, 1);
            this._PnlEnvSensorBattery.Margin = new System.Windows.Forms.Padding(1);
            this._PnlEnvSensorBattery.Name = "_PnlEnvSensorBattery";
            this._PnlEnvSensorBattery.Size = new System.Drawing.Size(32, 32);
            this._PnlEnvSensorBattery.TabIndex = 3;
            // 
            // _EnvTimer
            // 
            this._EnvTimer.Interval = 10000;
            this._EnvTimer.Tick += new System.EventHandler(this.OnEnvTimerTick);
            // 
            // CEnvStatusBar
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._FlowPanel);
            this.Name = "CEnvStatusBar";
            this.Size = new System.Drawing.Size(392, 34);
            this._FlowPanel.ResumeLayout(false);
            this._FlowPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
