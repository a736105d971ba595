/*
 * Shows one item as a tile: its icon and its localized name wrapped to the label width, framed by
 * the control's own back color. The frame switches between a selected color and a normal color. A
 * click on the tile, the icon or the label goes to the shared observed folder. The first click
 * makes the item the folder's current item, and a click on the item that is already current opens
 * it. Setting Item or Selected redraws the tile at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;
using CyleNor.GeoModel.Persistence;

using CyleNor.Application.Common;

namespace CyleNor.UserInterface.Controls
{
	public class CPnlItem : UserControl
	{
		private System.Windows.Forms.PictureBox _ImgIcon;
		private System.Windows.Forms.Label _LblName;
		private System.Windows.Forms.Panel _Panel;

		/// <summary>
		/// Item shown by the tile; while it is null, UpdateControl leaves the icon and the label
		/// text unchanged.
		/// </summary>
		private CItemBase _Item;
		/// <summary>
		/// Folder whose CurrentItem is read and set on click; while it is null, clicks do nothing.
		/// </summary>
		private CObservedFolderItem _ObservedFolder;
		private bool _Selected;
		private Color _SelectedFrame;
		private Color _NormalFrame;

		private System.ComponentModel.Container components = null;

		#region Properties

		public CItemBase Item
		{
			get { return _Item; }
			set
			{
				_Item = value;
				UpdateControl();
			}
		}

		public CObservedFolderItem ObservedFolder
		{
			get { return _ObservedFolder; }
			set { _ObservedFolder = value; }
		}

		public bool Selected
		{
			get { return _Selected; }
			set
			{
				_Selected = value;
				UpdateControl();
			}
		}

		public Color SelectedFrame
		{
			get { return _SelectedFrame; }
			set { _SelectedFrame = value; }
		}

		public Color NormalFrame
		{
			get { return _NormalFrame; }
			set { _NormalFrame = value; }
		}

		#endregion

		public CPnlItem()
		{
			InitializeComponent();

			// Without configuration the designer font stays and fixed gray colors are used.
			if (CConfiguration.Instance != null)
			{
				_LblName.Font  = CConfiguration.Instance.SystemSettings.ItemLabelFont;
				_SelectedFrame = CConfiguration.Instance.GetColor(CColorID.SELECTED);
				_NormalFrame   = CConfiguration.Instance.GetColor(CColorID.NORMAL);
			}
			else
			{
				_SelectedFrame = Color.LightGray;
				_NormalFrame   = Color.Gray;
			}
			// Runs UpdateControl with no item yet, so only the colors are applied and the tile
			// starts unselected.
			Selected = false;
		}


		#region Public Methods

		public void UpdateControl()
		{
			if (_Item != null)
			{
				_ImgIcon.Image = _Item.IconImage;

				string fileName      = _Item.GetLocalizedName();
				_LblName.Font        = CConfiguration.Instance.SystemSettings.ItemLabelFont;
				// Wraps the name to the label width (90 pixels at design size) in the font just
				// assigned.
				_LblName.Text        = CLocalization.Instance.TextUtility.WordWrap(fileName, _LblName.Width, _LblName.Font);
	
			}
			SetColors();
		}

		private void OnClick(object p_Sender, EventArgs p_EventArgs)
		{
			if (_ObservedFolder != null)
			{
				// Compares with Equals, so an equal item counts as current even if it is another
				// instance.
				if (_ObservedFolder.CurrentItem != null && _ObservedFolder.CurrentItem.Equals(_Item))
				{
					_ObservedFolder.OpenItem();
				}
				else
				{
					_ObservedFolder.CurrentItem = _Item;
				}
			}
		}

		private void SetColors()
		{
			// The inner panel always keeps the normal color. Only the 3-pixel margin around it (a
			// 90x106 panel at 3,3 inside the 96x112 control) shows the selected color.
			_Panel.BackColor = _NormalFrame;
			BackColor        = _Selected ? _SelectedFrame : _NormalFrame;
		}

		/// <summary>
		/// Removes a disposed image. Technical workaround for a MONO bug that creates a disposed icon image in the pictureBox control.
		/// This method should be removed as soon as the MONO bug (as of 10.12.2007) is fixed.
		/// </summary>
		public void RemoveDisposedImage()
		{
			if (_Item.IconImage == null)
			{
				// workaround: MONO (1.9.1) currently (10.12.2007) gets a disposed _Item.IconImage (alrinor icon) if a project is opened twice in one session.
				_ImgIcon.Image = null;
			}
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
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
            this._ImgIcon = new System.Windows.Forms.PictureBox();
            this._LblName = new System.Windows.Forms.Label();
            this._Panel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._ImgIcon)).BeginInit();
            this._Panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _ImgIcon
            // 
            this._ImgIcon.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._ImgIcon.Location = new System.Drawing.Point(0, 0);
            this._ImgIcon.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this._ImgIcon.Name = "_ImgIcon";
            this._ImgIcon.Size = new System.Drawing.Size(90, 70);
            this._ImgIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._ImgIcon.TabIndex = 0;
            this._ImgIcon.TabStop = false;
            this._ImgIcon.Click += new System.EventHandler(this.OnClick);
            // 
            // _LblName
            // 
            this._LblName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._LblName.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblName.Location = new System.Drawing.Point(0, 66);
            this._LblName.Name = "_LblName";
            this._LblName.Size = new System.Drawing.Size(90, 40);
            this._LblName.TabIndex = 1;
            this._LblName.Text = "FileName";
            this._LblName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this._LblName.Click += new System.EventHandler(this.OnClick);
            // 
            // _Panel
            // 
            this._Panel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._Panel.Controls.Add(this._ImgIcon);
            this._Panel.Controls.Add(this._LblName);
            this._Panel.Location = new System.Drawing.Point(3, 3);
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(90, 106);
            this._Panel.TabIndex = 2;
            // 
            // CPnlItem
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._Panel);
            this.DoubleBuffered = true;
            this.Name = "CPnlItem";
            this.Size = new System.Drawing.Size(96, 112);
            this.Click += new System.EventHandler(this.OnClick);
            ((System.ComponentModel.ISupportInitialize)(this._ImgIcon)).EndInit();
            this._Panel.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
