/*
 * Shows the usage of one storage area as an icon plus a percentage label. Setting UsageValue picks
 * one of four images from StatusIcons by range and writes the text at once, so StatusIcons must
 * hold at least four images before any value is set. The label font comes from the configuration,
 * both on Load and whenever the localization changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using CyleNor.Core.Configuration;

namespace CyleNor.Application.ProjectManager.UserInterface
{
	public class CPnlStatusStorageUsage : UserControl
	{
		#region Fields
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.PictureBox _Icon;
		private System.Windows.Forms.Label _LblUsage;

		private Image[] _StatusIcons;
		#endregion

		#region Constructor

		/// <summary>
		/// Creates the panel
		/// </summary>
		public CPnlStatusStorageUsage()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the array of status icons. If the value is lesser than 0, the first icon is the error icon.
		/// From 0 - 44, the lowest icon is shown, from 45-89 the second icon is shown and from 90 - 100, the highest
		/// icon is shown.
		/// </summary>
		public Image[] StatusIcons
		{
			get { return _StatusIcons; }
			set { _StatusIcons = value; }
		}

		/// <summary>
		/// Sets the usage value shown in the percent text. The value is also used to set the appereance of this control.
		/// </summary>
		public int UsageValue
		{
			// The property is write-only, and each assignment redraws the icon and text at once.
			set { SetAppereance(value); }
		}

		#endregion

		#region Methods
		/// <summary>
		/// Index 0 is for negative values, index 1 for 0 to 44, index 2 for 45 to 89 and index 3
		/// for 90 and up, with no upper cap. For example, 44 gives index 1 and "44%", 90 and 120
		/// both give index 3, and -1 gives index 0 with the text "Error".
		/// </summary>
		private void SetAppereance(int p_Usage)
		{
			Image l_Icon = null;
			string l_Text = p_Usage.ToString() + "%";

			// controll the input
			if (p_Usage < 0)
			{
				l_Icon = _StatusIcons[0];
				l_Text = "Error";
			}
			else if (p_Usage < 45)
			{
				l_Icon = _StatusIcons[1];
			}
			else if (p_Usage < 90)
			{
				l_Icon = _StatusIcons[2];
			}
			else
			{
				l_Icon = _StatusIcons[3];
			}


			// update the UI
			_LblUsage.Text = l_Text;
			_Icon.Image = l_Icon;
		}


		public void HandleLocalizationChanged()
		{
			// CONTRACT: The storages are not named: From 30.05.2008 the storage type only differs in the icon shown so there
			// is no need to change the text.

			SetFont();
		}
	
		#region UI events

		private void OnLoad(object sender, EventArgs e)
		{
			SetFont();
		}

		/// <summary>
		/// When no configuration instance exists, the label keeps the Arial Narrow font set in
		/// InitializeComponent.
		/// </summary>
		private void SetFont()
		{
			if (CConfiguration.Instance != null)
			{
				_LblUsage.Font = CConfiguration.Instance.SystemSettings.StatusAngleFont;
			}
		}

		#endregion
		#endregion

		#region Windows Forms Designer generated code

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
			this._Icon = new System.Windows.Forms.PictureBox();
			this._LblUsage = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this._Icon)).BeginInit();
			this.SuspendLayout();
			// 
			// _Icon
			// 
			this._Icon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
			this._Icon.BackColor = System.Drawing.Color.Transparent;
			this._Icon.Location = new System.Drawing.Point(3, 0);
			this._Icon.Name = "_Icon";
			this._Icon.Size = new System.Drawing.Size(32, 32);
			this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this._Icon.TabIndex = 0;
			this._Icon.TabStop = false;
			// 
			// _LblUsage
			// 
			this._LblUsage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
			this._LblUsage.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LblUsage.Location = new System.Drawing.Point(37, 0);
			this._LblUsage.Name = "_LblUsage";
			this._LblUsage.Size = new System.Drawing.Size(73, 32);
			this._LblUsage.TabIndex = 1;
			this._LblUsage.Text = "100%";
			this._LblUsage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// CPnlStatusStorageUsage
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this._Icon);
			this.Controls.Add(this._LblUsage);
			this.Name = "CPnlStatusStorageUsage";
			this.Size = new System.Drawing.Size(110, 32);
			this.Load += new System.EventHandler(this.OnLoad);
			((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
