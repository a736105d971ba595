/*
 * Shows the sensor's battery charge, driven by sensor events. Events are passed to the UI thread,
 * and an offline sensor maps to the unknown state -1. Otherwise the sensor's charging level is
 * written to BatteryState, whose setter redraws only when the value changes. SetIcon maps levels 2
 * to 6 to fixed pictures, leaves levels 0 and 1 to the blinking in Blink, and clears the picture
 * for any other value.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Sensor.HardwareInterface;

using Image = System.Drawing.Image;
using CyleNor.UserInterface.Controls.Properties;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.Controls
{
	/// <summary>
	/// Displays the battery charging status of the sensor.
	/// </summary>
	public class CPnlEnvSensorBattery : System.Windows.Forms.UserControl, IStatusControl
	{
		#region private constants

		/// <summary>
		/// Undefined battery state.
		/// </summary>
		private const int UnknownState=-1;

		/// <summary>
		/// Path to icon image.
		/// </summary>
		private const string _IconPath=@"./images/env/";

		#endregion
		#region private members

		/// <summary>
		/// This member contains the binary icon image data.
		/// </summary>
		private Image[] _Images;

		/// <summary>
		/// This member contains the current battery state.
		/// </summary>
		private int _BatteryState=UnknownState;

		/// <summary>
		/// This member is set to true if the icon shall be visible. Otherwise false.
		/// </summary>
		private bool _EmptyBatteryWarning;

		#endregion
		
		private System.Windows.Forms.PictureBox _Icon;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Standard-Ctor.
		/// </summary>
		public CPnlEnvSensorBattery()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The order matters to SetIcon and Blink: index 0 to 3 for falling levels, 4 as the
			// alternate blink picture and 5 for level 6.
			_Images=new Image[]
			{
				CImageLoader.Load( _IconPath, @"s100.png" ),
				CImageLoader.Load( _IconPath, @"s80.png" ),
				CImageLoader.Load( _IconPath, @"s50.png" ),
				CImageLoader.Load( _IconPath, @"s25.png" ),
				CImageLoader.Load( _IconPath, @"s15.png" ),
				CImageLoader.Load( _IconPath, @"s_dc.png" )
			};

			// The field already holds UnknownState, so this assignment does not call SetIcon. The
			// designer picture therefore stays until the first different level arrives.
			BatteryState=UnknownState;
		}

        /// <summary>
        /// The member _BatteryState is set with the new value if both are not equal. In addition the control icon is updated.
        /// </summary>
        public int BatteryState
        {
            get { return _BatteryState; }
            set 
            {
                // Equal values are skipped, so repeated events with the same level neither redraw
                // the picture nor reset the warning flag.
                if (value != _BatteryState)
                {
                    _BatteryState = value;
                    SetIcon();
                }
            }
        }

        /// <summary>
        /// Updates the member _BatteryState from <see cref="ISensor"/>in respect to the event from <see cref="ISensorData"/>. 
        /// </summary>
        /// <param name="p_Sender">The sender of the event. This is cast to <see cref="ISensorData"/>.</param>
        /// <param name="p_NewState">Contains the new sensor state.</param>
        public void OnSensorDataChanged(object p_Sender, ESensorState p_NewState)
        {
            // If we are not invoked by the UI thread, we need to pass control to it
            if (InvokeRequired)
            {
                SensorDataChangedHandler d = new SensorDataChangedHandler(OnSensorDataChanged);
                // The handler runs again on the UI thread asynchronously; the sender is cast only
                // there.
                this.BeginInvoke(d, new object[] { p_Sender, p_NewState });
            }
            else
            {
                ISensorData data = (ISensorData)p_Sender;
                // Offline is mapped to -1 before the charging level is read, and SetIcon's default
                // branch then clears the picture.
                int newState=(data.State == ESensorState.Disconnected) ? UnknownState : data.BatteryState.ChargingLevel;
                BatteryState=newState;
            }
        }

		/// <summary>
		/// Sets the current icon depending on the battery state.
		/// </summary>
		private void SetIcon()
		{
			// Levels are small steps, not percent. For example, 4 shows index 1 and 6 shows index
			// 5, while 7 or -1 fall to the default branch and show nothing.
			switch( _BatteryState ) 
			{
				case 6:
					_Icon.Image=_Images[5];
					_EmptyBatteryWarning=false;
					break;
				case 5:
					_Icon.Image=_Images[0];
					_EmptyBatteryWarning=false;
					break;
				case 4:
					_Icon.Image=_Images[1];
					_EmptyBatteryWarning=false;
					break;
				case 3:
					_Icon.Image=_Images[2];
					_EmptyBatteryWarning=false;
					break;
				case 2:
					_Icon.Image =_Images[3];
					_EmptyBatteryWarning=false;
					break;
				case 0:
				case 1:
					// The picture is left unchanged here; the next Blink call replaces it.
					_EmptyBatteryWarning=true;
					break;
				default:
					_Icon.Image=null;
					_EmptyBatteryWarning=false;
					break;
			}
		}
		/// <summary>
		/// Sets the blinking mode.
		/// </summary>
		/// <param name="p_StateBlinkOn">Is true if the icon shall be visible. Otherwise false.</param>
		public void Blink( bool p_StateBlinkOn )
		{
			if( _EmptyBatteryWarning ) 
			{
				if( p_StateBlinkOn )
				{
					// The visible phase shows index 3 and the other phase index 4, the reverse of
					// the order used for the control unit battery.
					_Icon.Image=_Images[3];
				}
				else
				{
					_Icon.Image=_Images[4];
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._Icon = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this._Icon)).BeginInit();
			this.SuspendLayout();
			// 
			// _Icon
			// 
			this._Icon.Dock = System.Windows.Forms.DockStyle.Fill;
			this._Icon.Image = global::CyleNor.UserInterface.Controls.Properties.Resources.c100;
			this._Icon.Location = new System.Drawing.Point(0, 0);
			this._Icon.Name = "_Icon";
			this._Icon.Size = new System.Drawing.Size(32, 32);
			this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this._Icon.TabIndex = 0;
			this._Icon.TabStop = false;
			// 
			// CPnlEnvSensorBattery
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this._Icon);
			this.Name = "CPnlEnvSensorBattery";
			this.Size = new System.Drawing.Size(32, 32);
			((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
			this.ResumeLayout(false);
		} 
		#endregion
	}
}
