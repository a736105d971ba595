/*
 * Shows the control unit's battery charge as a picture and reacts to low charge.
 * UpdateBatteryState reads the level and the mains flag from the platform, and it redraws only
 * when one of them changed. On such a change it queues thread-pool work: a warning popup below
 * level 11, or a quit message below the power-off level. The power-off level is 7 unless the
 * configuration gives another value. At 20 or below, SetIcon only raises a warning flag, and Blink
 * then alternates the picture. Nothing is read unless a platform exists and it reports power
 * management by the application.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Image = System.Drawing.Image;
using CyleNor.Core.Platform;
using CyleNor.Core.Configuration;
using CyleNor.UserInterface.Controls.Properties;
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.Controls
{
	/// <summary>
	/// Displays the battery charging status of the control unit.
	/// </summary>
	public class CPnlEnvCUBattery : System.Windows.Forms.UserControl, IStatusControl
	{
        private const string _IconPath = @"./images/env/";
        /// <summary>
        /// A level below this value, but above zero, shows the empty-battery warning; it is checked
        /// only when the power-off level is not reached.
        /// </summary>
        private const int _WarnPowerOffLevel = 11;

        private System.Windows.Forms.PictureBox _Icon;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region private members

        private readonly IPlatform _Platform;
		private readonly Image[] _Images;
		private int _BatteryState;
		private bool _PowerLine;
		private bool _EmptyBatteryWarning;
		/// <summary>
		/// Default used when no configuration exists; the constructor replaces it from the system
		/// settings.
		/// </summary>
		private readonly int _PowerOffLevel = 7;

		#endregion
		
		/// <summary>
		/// Standard-Ctor.
		/// </summary>
		public CPnlEnvCUBattery()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Without a configuration _Platform stays null, so UpdateBatteryState never reads the
			// battery and the designer picture remains.
			if (CConfiguration.Instance!=null)
			{
				_Platform=CConfiguration.Instance.Platform;
				_PowerOffLevel=CConfiguration.Instance.SystemSettings.BatteryPowerOffLevel;
			}

			// The order is fixed: SetIcon and Blink use index 0 to 3 for falling charge, 4 as the
			// alternate blink picture and 5 for mains power.
			_Images=new Image[]
			{
				CImageLoader.Load( _IconPath, @"c100.png" ),
				CImageLoader.Load( _IconPath, @"c80.png" ),
				CImageLoader.Load( _IconPath, @"c50.png" ),
				CImageLoader.Load( _IconPath, @"c25.png" ),
				CImageLoader.Load( _IconPath, @"c15.png" ),
				CImageLoader.Load( _IconPath, @"c_dc.png" )
			};

			UpdateBatteryState();
		}
		public void UpdateBatteryState()
		{
			if (_Platform!=null && _Platform.PowerManagementByApplication)
			{
				// Any exception from the platform is swallowed, which keeps the previous level,
				// mains flag and picture.
				try
				{
					int batteryState=_Platform.BatteryLevel;
					bool powerLine=_Platform.PowerLine;
					// The fields start at 0 and false, so a first reading of level 0 on battery
					// causes no redraw.
					if (_BatteryState!=batteryState || _PowerLine!=powerLine)
					{
						_BatteryState=batteryState;
						_PowerLine=powerLine;

						SetIcon();

                        // The checks use only the level, whatever the mains flag says. With the
                        // default of 7, a reading of 5 queues the quit message, 9 queues the
                        // warning, and 0 queues nothing. They run on every change, so a drop from
                        // 9 to 8 warns again.
                        if (_BatteryState < _PowerOffLevel && _BatteryState > 0)
						{
                            // Queued to the thread pool so the caller of UpdateBatteryState,
                            // usually the UI thread, is not held up by the send.
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyPowerOff));
						}
                        else if (_BatteryState < _WarnPowerOffLevel && _BatteryState > 0)
                        {
                            ThreadPool.QueueUserWorkItem(new WaitCallback(WarnPowerPowerOff));
                        }
					}
				}
				catch
				{
				}
			}
		}
        /// <summary>
        /// Show power off advice.
        /// </summary>
        /// <param name="p_State">Thread pool state, not used.</param>
        private void WarnPowerPowerOff(Object p_State)
        {
            // Runs on a thread-pool thread, so waiting for the synchronous popup does not block
            // the control.
            CPopupHelper.ShowAdviceSync(this, CPopupId.Advice_ControlUnitBatteryEmpty);
        }
		/// <summary>
		/// Notifies MainController 
		/// </summary>
		/// <param name="p_Threadstate">Thread pool state, not used.</param>
		private void NotifyPowerOff(Object p_Threadstate)
		{
			// Builds the quit message with this control as sender and sends it through the
			// dispatcher from the pool thread.
			CQuitSkywalkerMessage powerOffMessage=new CQuitSkywalkerMessage(this, true, true);
			CDispatcher.Instance.SendMessageAsync(powerOffMessage).Synchronize();
		}
		/// <summary>
		/// Sets the current icon depending on the battery state.
		/// </summary>
		private void SetIcon()
		{
			// Mains power wins over the level. Otherwise, above 80 shows index 0, 51 to 80 index
			// 1, 31 to 50 index 2 and 21 to 30 index 3; for example, 45 shows index 2.
			if (_PowerLine)
			{
				_Icon.Image=_Images[5];
				_EmptyBatteryWarning=false;
			}
			else if (_BatteryState > 80)
			{
				_Icon.Image=_Images[0];
				_EmptyBatteryWarning=false;
			}
			else if (_BatteryState > 50)
			{
				_Icon.Image=_Images[1];
				_EmptyBatteryWarning=false;
			}
			else if (_BatteryState > 30)
			{
				_Icon.Image=_Images[2];
				_EmptyBatteryWarning=false;
			}
			else if (_BatteryState > 20)
			{
				_Icon.Image=_Images[3];
				_EmptyBatteryWarning=false;
			}
			else
			{
				// The picture is left as it was here; the next Blink call replaces it with index 4
				// or 3.
				_EmptyBatteryWarning=true;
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
				// This acts only while the warning flag is set: the visible phase shows index 4
				// and the other phase index 3.
				_Icon.Image=p_StateBlinkOn ? _Images[4] : _Images[3];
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
			// CPnlEnvCUBattery
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this._Icon);
			this.Name = "CPnlEnvCUBattery";
			this.Size = new System.Drawing.Size(32, 32);
			((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
			this.ResumeLayout(false);
		} 
		#endregion
	}
}
