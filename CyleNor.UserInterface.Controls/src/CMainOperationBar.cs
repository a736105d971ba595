/*
 * Builds a vertical side bar with three round buttons (menu, distance, viewfinder) and, at the
 * bottom, a picture box for the compensator state icon. All three buttons share one click handler,
 * which maps the button's Name to an EMainOperation and raises MainToolClicked. On resize the
 * buttons are centred horizontally and stacked around the vertical middle, and the icon is pinned
 * to the bottom edge. Setting CompensatorIconState chooses a pair of on and off images, and later
 * calls to Blink from outside switch between them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Imaging;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// High level operations are performed on a tool-bar with six different tool buttons.
    /// </summary>
	public sealed class CMainOperationBar : UserControl
    {
        /// <summary>
        /// Folders that Path.Combine joins with the icon file names in the constructor.
        /// </summary>
        private const string _IconPath = @"./images/mainoperations";
        private const string _EnvImagesPath = @"./images/env";
        /// <summary>
        /// Starts at the enum's default value. Because the setter only acts on a change, the
        /// picture box shows no image and Blink does nothing until a different state is assigned.
        /// </summary>
        private ECompensatorIconState _CompensatorState;
        /// <summary>
        /// These three images are loaded once in the constructor, and SetCompensatorState only
        /// copies references to them.
        /// </summary>
        private readonly Image _CompensatorOffOn;
        private readonly Image _CompensatorOffRangeOn;
        private readonly Image _CompensatorOffRangeOff;
        /// <summary>
        /// The image pair that Blink switches between. Either can be null, and then Blink leaves
        /// the picture unchanged.
        /// </summary>
        private Image _CompStateOnIcon;
        private Image _CompStateOffIcon;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Event broadcasting the tool click.
        /// </summary>
		public event EventHandler<CGuiToolClickedEventArgs> MainToolClicked;

        #region Construction & Destruction

        /// <summary>
        /// Creates an instance
        /// </summary>
        public CMainOperationBar()
        {
			InitializeComponent();

            // Without a configuration instance, the designer colours stay in place.
            if (CConfiguration.Instance != null)
            {
                BackColor = CConfiguration.Instance.GetColor(CColorID.MainOperationBar);

                _BtnMenu.BackColor = CConfiguration.Instance.GetColor(CColorID.BtnMenu);
                _BtnDist.BackColor = CConfiguration.Instance.GetColor(CColorID.BtnDistance);
                _BtnViewfinder.BackColor = CConfiguration.Instance.GetColor(CColorID.BtnTarget);
            }

            // Icons are loaded whether or not a configuration instance exists.
            _BtnMenu.Image = CImageLoader.Load(Path.Combine(_IconPath, "menu.png"));
            _BtnDist.Image = CImageLoader.Load(Path.Combine(_IconPath, "dist.png"));
            _BtnViewfinder.Image = CImageLoader.Load(Path.Combine(_IconPath, "target.png"));

            _CompensatorOffOn = CImageLoader.Load(Path.Combine(_EnvImagesPath, "compoff_on.png"));
            _CompensatorOffRangeOn = CImageLoader.Load(Path.Combine(_EnvImagesPath, "complimit_on.png"));
            _CompensatorOffRangeOff = CImageLoader.Load(Path.Combine(_EnvImagesPath, "complimit_off.png"));
        }
        #endregion

        #region Public members

        /// <summary>
        /// Sets if button Menu is enabled
        /// </summary>
        public bool ButtonMenuEnabled
		{
            set { _BtnMenu.Enabled = value; }
            get { return _BtnMenu.Enabled; }
		}


        /// <summary>
        /// Sets if button Distance is enabled
        /// </summary>
        public bool ButtonDistEnabled
		{
            set { _BtnDist.Enabled = value; }
            get { return _BtnDist.Enabled; }
		}


        /// <summary>
        /// Sets if button Viewfinder is enabled
        /// </summary>
        public bool ButtonViewfinderEnabled
		{
            set { _BtnViewfinder.Enabled = value; }
            get { return _BtnViewfinder.Enabled; }
		}


        /// <summary>
        /// Locks/unlocks the button Viewfinder
        /// </summary>
        public bool ButtonViewfinderLocked
        {
            // Forwards to CRoundButton.Locked. The designer gives this button a separate
            // LockedImageFileName.
            set { _BtnViewfinder.Locked = value; }
            get { return _BtnViewfinder.Locked; }
        }


        /// <summary>
        /// Gets/sets icon state
        /// </summary>
        public ECompensatorIconState CompensatorIconState
		{
			get { return _CompensatorState; }
			set
			{
                // Assigning the current state again does nothing, so a repeated state does not
                // reset the icon in the middle of a blink.
                if (_CompensatorState != value)
                {
                    _CompensatorState = value;
                    SetCompensatorState();
                }
			}
		}

        /// <summary>
        /// Makes the compensator icon blink 
        /// </summary>
        /// <param name="p_On">If compensator icon is visible or not.</param>
        public void Blink(bool p_On)
        {
            // Only CompensatorOffRange sets both icons, so only that state blinks. CompensatorOff
            // shows a steady image, and the other states show none.
            if (_CompStateOnIcon != null && _CompStateOffIcon != null)
            {
                _ImgCompensatorState.Image = p_On ? _CompStateOnIcon : _CompStateOffIcon;
            }
        }
        #endregion

        #region Event handler

        /// <summary>
        /// Arranges the buttons and the compensator icon
        /// </summary>
		private void OnResize(object p_Sender, EventArgs p_EventArgs)
		{
			// Without a configuration instance, the designer layout stays in place.
			if (CConfiguration.Instance == null)
			{
				return;
			}

			// Worked example at a scale factor of 1 and Height 480: l_Height = 50, l_OffsetBottom
			// = 215, l_OffsetY = 167, menu Top = 8, target Top = 327.
			int l_Height = CConfiguration.Instance.Platform.GetScaledDimension(50);
            int l_OffsetBottom = (Height - l_Height)/2;
            int l_OffsetY = l_OffsetBottom - CConfiguration.Instance.Platform.GetScaledDimension(48);
            int l_OffsetMenu = l_OffsetY - CConfiguration.Instance.Platform.GetScaledDimension(159);
            int l_OffsetTarget = l_OffsetY + CConfiguration.Instance.Platform.GetScaledDimension(160);

			// The icon fills a strip l_Height tall at the very bottom of the bar.
			_ImgCompensatorState.Top = Height - l_Height;
			_ImgCompensatorState.Height = l_Height;
						
			// Only CRoundButton children are sized, so the picture box is not changed here.
			foreach (Control l_Control in Controls)
			{
				if (l_Control is CRoundButton)
				{
					// The button width is 96/114 of the bar width, capped at 120. Width 114 gives
					// 96, and width 200 gives 168, which is capped to 120. Buttons stay square.
					l_Control.Width = Math.Min(Width * 96 / 114, 120);
					l_Control.Height = l_Control.Width;
					l_Control.Left = (Width - l_Control.Width) / 2;

					if (l_Control == _BtnMenu)
					{
						l_Control.Top = l_OffsetMenu;
					}
					else if(l_Control == _BtnDist)
					{
						l_Control.Top = l_OffsetY;
					}
					else if (l_Control == _BtnViewfinder)
					{
                        l_Control.Top = l_OffsetTarget;
					}
				}
			}
		}

		private void OnToolClicked(Object p_Sender, EventArgs p_EventArgs) 
		{
			// With no subscriber, clicks are dropped and no event arguments are built.
			if (MainToolClicked != null)
            {
                // Stays None if the sender is not a CRoundButton or its Name matches no case.
                EMainOperation l_ClickedButton = EMainOperation.None;

                CRoundButton l_RoundButton = p_Sender as CRoundButton;

                if (l_RoundButton != null)
                {
                    // The case strings must match the Name values set in InitializeComponent, or a
                    // renamed button is reported as None.
                    switch (l_RoundButton.Name)
                    {
                        case "_BtnViewfinder":
                            l_ClickedButton = EMainOperation.Target;
                            break;

                        case "_BtnDist":
                            l_ClickedButton = EMainOperation.Dist;
                            break;

                        case "_BtnMenu":
                            l_ClickedButton = EMainOperation.Menu;
                            break;
                    }
                }

                CGuiToolClickedEventArgs l_Args = new CGuiToolClickedEventArgs(l_ClickedButton);
                MainToolClicked(this, l_Args);
            }
        }
        #endregion

        /// <summary>
        /// Called only from the CompensatorIconState setter.
        /// </summary>
        private void SetCompensatorState()
        {
            switch (_CompensatorState)
            {
                // In-range and disconnected states clear both icons and the picture, so Blink
                // becomes a no-op.
                case ECompensatorIconState.CompensatorInRange:
                case ECompensatorIconState.SensorDisconnected:
                    _CompStateOnIcon = null;
                    _CompStateOffIcon = null;
                    _ImgCompensatorState.Image = null;
                    break;
                // The off state shows a steady image. Because the off icon is null, Blink leaves
                // it unchanged.
                case ECompensatorIconState.CompensatorOff:
                    _CompStateOnIcon = _CompensatorOffOn;
                    _CompStateOffIcon = null;
                    _ImgCompensatorState.Image = _CompStateOnIcon;
                    break;
                // Only the pair is stored here. The displayed image does not change until the next
                // Blink call.
                case ECompensatorIconState.CompensatorOffRange:
                    _CompStateOnIcon = _CompensatorOffRangeOn;
                    _CompStateOffIcon = _CompensatorOffRangeOff;
                    break;
            }
        }

        #region Dispose and designer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}

        /// <summary>
        /// This method is required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1504:ReviewMisleadingFieldNames", MessageId = "_BtnViewfinder")]
		private void InitializeComponent()
		{
        	// create components
            this._ImgCompensatorState = new PictureBox();
            this._BtnViewfinder = new CRoundButton();
            this._BtnDist = new CRoundButton();
            this._BtnMenu = new CRoundButton();
            ((System.ComponentModel.ISupportInitialize)(this._ImgCompensatorState)).BeginInit();
            this.SuspendLayout();
			// 
			// _ImgCompensatorState
			//
            this._ImgCompensatorState.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._ImgCompensatorState.BackColor = Color.Transparent;
            this._ImgCompensatorState.Location = new Point(0, 430);
            this._ImgCompensatorState.Margin = new Padding(0);
            this._ImgCompensatorState.Name = "_ImgCompensatorState";
            this._ImgCompensatorState.Size = new Size(114, 50);
            this._ImgCompensatorState.SizeMode = PictureBoxSizeMode.StretchImage;
            this._ImgCompensatorState.TabIndex = 3;
            this._ImgCompensatorState.TabStop = false;
			// 
			// _BtnViewfinder
			// 
            this._BtnViewfinder.BackColor = Color.LightGray;
            this._BtnViewfinder.BevelHeight = 2;
            this._BtnViewfinder.Location = new Point(9, 337);
            this._BtnViewfinder.LockedImageFileName = "./images/mainoperations/target_lock.png";
            this._BtnViewfinder.Name = "_BtnViewfinder";
            this._BtnViewfinder.RecessDepth = 0;
            this._BtnViewfinder.Size = new Size(96, 96);
            this._BtnViewfinder.TabIndex = 2;
            this._BtnViewfinder.Text = " ";
            this._BtnViewfinder.UseVisualStyleBackColor = false;
            this._BtnViewfinder.Click += OnToolClicked;
			// 
			// _BtnDist
			// 
            this._BtnDist.BackColor = Color.FromArgb(222, 32, 57);
            this._BtnDist.BevelHeight = 2;
            this._BtnDist.Location = new Point(9, 174);
            this._BtnDist.Name = "_BtnDist";
            this._BtnDist.RecessDepth = 0;
            this._BtnDist.Size = new Size(96, 96);
            this._BtnDist.TabIndex = 1;
            this._BtnDist.Text = " ";
            this._BtnDist.UseVisualStyleBackColor = false;
            this._BtnDist.Click += OnToolClicked;
			// 
			// _BtnMenu
			// 
            this._BtnMenu.BackColor = Color.LightGray;
            this._BtnMenu.BevelHeight = 2;
            this._BtnMenu.Location = new Point(9, 9);
            this._BtnMenu.Name = "_BtnMenu";
            this._BtnMenu.RecessDepth = 0;
            this._BtnMenu.Size = new Size(96, 96);
            this._BtnMenu.TabIndex = 0;
            this._BtnMenu.Text = " ";
            this._BtnMenu.UseVisualStyleBackColor = false;
            this._BtnMenu.Click += OnToolClicked;
            //
            // CMainOperationBar
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.DimGray;
            this.Controls.Add(this._ImgCompensatorState);
            this.Controls.Add(this._BtnViewfinder);
            this.Controls.Add(this._BtnDist);
            this.Controls.Add(this._BtnMenu);
            this.Name = "CMainOperationBar";
            this.Size = new Size(114, 480);
            this.Resize += OnResize;
            ((System.ComponentModel.ISupportInitialize)(this._ImgCompensatorState)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion

        /// <summary>
        /// These controls are created in InitializeComponent, so they are non-null once the
        /// constructor has called it.
        /// </summary>
        private PictureBox _ImgCompensatorState;
        private CRoundButton _BtnViewfinder;
        private CRoundButton _BtnDist;
        private CRoundButton _BtnMenu;
	}


    /// <summary>
    /// Event arguments for GUI tool clicked event
    /// </summary>
	public class CGuiToolClickedEventArgs : EventArgs 
	{
        /// <summary>
        /// Fixed at construction, so every subscriber sees the same operation.
        /// </summary>
        private readonly EMainOperation _Operation;

	    /// <summary>
        /// Gets the operation that was selected
	    /// </summary>
        public EMainOperation Operation
	    {
	        get { return _Operation; }
	    }

        /// <summary>
        /// Creates an instance
        /// </summary>
		public CGuiToolClickedEventArgs(EMainOperation p_Operation)
		{
            _Operation = p_Operation;
		}
	}
}
