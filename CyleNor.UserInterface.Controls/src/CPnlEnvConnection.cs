/*
 * Shows how the sensor is connected: no picture while it is offline, and a cable or a wireless
 * picture while it is online. Both pictures are loaded once from the image folder in the
 * constructor. Sensor events may arrive on any thread and are passed on to the UI thread. There,
 * the sender's state and network mode are compared with the cached values, and the picture is
 * redrawn only when one of them changed.
 */
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Sensor.HardwareInterface;
using CyleNor.UserInterface.Controls.Properties;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.Controls
{
	/// <summary>
	/// Displays the environment communication status between keypad, control unit and sensor.
	/// </summary>
	public class CPnlEnvConnection : System.Windows.Forms.UserControl
	{
		#region private constants

		/// <summary>
		/// Path to icon image.
		/// </summary>
		private const string _IconPath = @"./images/env/";

		#endregion
		#region private members

		/// <summary>
		/// This member contains the current connection state.
		/// </summary>
		private ESensorState _SensorState;

		/// <summary>
		/// This member contains the current network access mode.
		/// </summary>
		private ENetworkAccess _NetAccess;

		/// <summary>
		/// Cable image.
		/// </summary>
		private System.Drawing.Image _ImgCable;

		/// <summary>
		/// WLAN cable image.
		/// </summary>
		private System.Drawing.Image _ImgWlan1;

		#endregion
		
		private System.Windows.Forms.PictureBox _Icon;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Standard-Ctor.
		/// </summary>
		public CPnlEnvConnection()
		{
			InitializeComponent();

			// Starting as offline makes the first SetIcon clear the designer's default cable
			// picture until a sensor event arrives.
			_SensorState=ESensorState.Disconnected;
			_NetAccess=ENetworkAccess.Usb;

			_ImgCable=CImageLoader.Load(_IconPath, @"cable.png");
			_ImgWlan1=CImageLoader.Load(_IconPath, @"wlan.png");

			SetIcon();
		}
		/// <summary>
		/// Sets the control icon in respect to member states.
		/// </summary>
		private void SetIcon()
		{
			// Offline wins over the access mode: an offline sensor shows no picture, whatever its
			// network mode.
			if( _SensorState==ESensorState.Disconnected )
			{
				_Icon.Image=null;
				return;
			}

			//ESensorState.eOnline:
			if( _NetAccess==ENetworkAccess.Usb )
			{
				_Icon.Image=_ImgCable;
			}
			else
			{
				// Every access mode other than the cable connection falls back to the wireless
				// picture.
				_Icon.Image =_ImgWlan1;
			}
		}
		/// <summary>
		/// Updates the member _SensorState and _NetAccess from <see cref="ISensor"/>in respect to the event from <see cref="ISensorData"/>. 
		/// </summary>
		/// <param name="p_Sender">The sender of the event.</param>
		/// <param name="p_NewState">Contains the new sensor state.</param>
		public void OnSensorDataChanged( object p_Sender, ESensorState p_NewState )
		{
			// If we are not invoked by the UI thread, we need to pass control to it
			if( InvokeRequired )
			{
				SensorDataChangedHandler d = new SensorDataChangedHandler( OnSensorDataChanged );
				// The handler runs again on the UI thread without blocking the sender. p_NewState
				// is only passed along; the state is always read from the sender itself.
				this.BeginInvoke( d, new object[] { p_Sender, p_NewState } );
			}
			else
			{
				// The sender must implement ISensorData, otherwise this cast throws on the UI
				// thread.
				ISensorData data=(ISensorData)p_Sender;

				bool bChanged=false;
				if( data.State != _SensorState )
				{
					_SensorState=data.State;
					bChanged=true;
				}

				if( data.NetworkAccess != _NetAccess )
				{
					_NetAccess=data.NetworkAccess;
					bChanged=true;
				}
				
				// Both fields are updated before SetIcon so it sees the combined new state;
				// nothing is redrawn when neither changed.
				if( bChanged ) SetIcon();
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
            this._Icon.Image = global::CyleNor.UserInterface.Controls.Properties.Resources.cable;
            this._Icon.Location = new System.Drawing.Point(0, 0);
            this._Icon.Name = "_Icon";
            this._Icon.Size = new System.Drawing.Size(32, 32);
            this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._Icon.TabIndex = 0;
            this._Icon.TabStop = false;
            // 
            // CPnlEnvConnection
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._Icon);
            this.Name = "CPnlEnvConnection";
            this.Size = new System.Drawing.Size(32, 32);
            ((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion
	}
}
