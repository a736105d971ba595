/*
 * Shows a single blinking status icon. Set stores an on picture and an off picture and switches
 * blinking on. A caller then calls Blink repeatedly with alternating states to swap the shown
 * picture. Reset switches blinking off and clears the picture. Until Set is called, and again
 * after Reset, Blink is ignored and the icon stays empty.
 */
using System.Drawing;
using System.Windows.Forms;

using Image = System.Drawing.Image;

namespace CyleNor.UserInterface.Controls
{
	/// <summary>
	/// Displays the status of the target distance measurement subsystem.
	/// </summary>
	public class CPnlAppStatusDist : System.Windows.Forms.UserControl, IStatusControl
	{
		private System.Windows.Forms.PictureBox _Icon;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// This member is set to true if the icon is visible. Otherwise false.
		/// </summary>
		private bool _IsOnIcon;

		/// <summary>
		/// This member is set to true if the icon shall blink.
		/// </summary>
		private bool _IsActive;

		/// <summary>
		/// This member contains the binary on-image data.
		/// </summary>
		private Image _OnIconImage;

		/// <summary>
		/// This member contains the binary off-image data.
		/// </summary>
		private Image _OffIconImage;

		/// <summary>
		/// Standard-Constructor.
		/// </summary>
		public CPnlAppStatusDist()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
        /// <summary>
        /// Sets the binary on and off image data. In addition the member _IsActive is updated with true.
        /// </summary>
        /// <param name="p_OnImage">The image data used while the icon is visible.</param>
        /// <param name="p_OffImage">The image data used while the icon is invisible.</param>
        public void Set(Image p_OnImage, Image p_OffImage)
        {
            _OnIconImage = p_OnImage;
            _OffIconImage = p_OffImage;
            // Set does not change the shown picture; the new pictures appear only on the next
            // Blink call.
            _IsActive = true;
        }
        /// <summary>
        /// Resets the icon. The member _IsActive is updated with false.
        /// </summary>
        public void Reset()
        {
            // Clearing the flag makes every later Blink call a no-op until Set is called again.
            _IsActive = false;
            _Icon.Image = null;
            _IsOnIcon = false;
        }
        /// <summary>
        /// The blinking state of the icon is updated.
        /// </summary>
        /// <param name="p_StateBlinkOn">Is true if the icon shall be visible. Otherwise false.</param>
        public void Blink(bool p_StateBlinkOn)
        {
            if (_IsActive)
            {
                _IsOnIcon = p_StateBlinkOn;
                Image image = null;
                // For example, Blink(true) shows the on picture and Blink(false) the off picture.
                // A null off picture leaves the box empty in the off phase, which gives a plain
                // on/off blink.
                image = _IsOnIcon ? _OnIconImage : _OffIconImage;
                _Icon.Image = image;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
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
			this._Icon.Location = new System.Drawing.Point(0, 0);
			this._Icon.MinimumSize = new System.Drawing.Size(40, 32);
			this._Icon.Name = "_Icon";
			this._Icon.Size = new System.Drawing.Size(40, 32);
			this._Icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this._Icon.TabIndex = 0;
			this._Icon.TabStop = false;
			// 
			// CPnlAppStatusDist
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.AutoSize = true;
			this.Controls.Add(this._Icon);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.MinimumSize = new System.Drawing.Size(40, 30);
			this.Name = "CPnlAppStatusDist";
			this.Size = new System.Drawing.Size(40, 32);
			((System.ComponentModel.ISupportInitialize)(this._Icon)).EndInit();
			this.ResumeLayout(false);
		} 
		#endregion
	}
}
