/*
 * Shows the items of an observed folder as CPnlItem tiles in a scrolling flow panel, with a
 * wrapped info line for the folder's current item above them. Every refresh goes through
 * OnItemChanged, which is reached from the CurrentFolder setter, UpdateItemView or the folder's
 * FolderItemsChanged event and is moved to the UI thread first. It either updates the existing
 * tiles in place or disposes them all and builds new ones, then raises ItemChanged. A left-button
 * drag on the panel or any tile scrolls it vertically by the distance between press and release.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Application.Common;
using CyleNor.Core;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.UserInterface.Controls
{

	/// <summary>
	/// A panel that shows all contents of one directory.
	/// </summary>
	public class CPnlItemExplorer : UserControl
	{
		#region Events

		/// <summary>
		/// Raised with null event args at the end of every refresh, after selection, info text and
		/// scrolling are done.
		/// </summary>
		public event EventHandler ItemChanged;

		#endregion


		private CObservedFolderItem _ObservedFolder;
		/// <summary>
		/// Folder item the current tiles were built from; comparing it with the folder's item
		/// decides between in-place update and rebuild.
		/// </summary>
		private CItemFolder _ObservedContent;
		private Color _ActiveItemBackColor;
		/// <summary>
		/// Copied from the folder when it is assigned; while false, temporary project items get no
		/// tile.
		/// </summary>
		private bool _IncludeTempFolder;

		private bool _IsLeftMouseDown = false;
		/// <summary>
		/// Kept in screen coordinates, so a press on one tile and a release on another control can
		/// be compared.
		/// </summary>
		private Point _MouseDownStartLocation; 
		private Point _MouseLocation;

		private string _ItemInfoText = string.Empty;

		/// <summary>
		/// Caches the event handler of a mouse up event.
		/// </summary>
		private readonly MouseEventHandler _MouseUp;

		/// <summary>
		/// Caches the event handler of a mouse down event.
		/// </summary>
		private readonly MouseEventHandler _MouseDown;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
		private System.Windows.Forms.Label _LblFileInfo;

		#region Properties

		/// <summary>
		/// Gets / Sets the observed folder.
		/// </summary>
		public CObservedFolderItem CurrentFolder
		{
			get { return _ObservedFolder; }
			set
			{
				// Assigning the same folder does nothing. Otherwise the old folder is unsubscribed
				// before the new one is subscribed, so one folder never triggers refreshes twice.
				if (_ObservedFolder != value)
				{
					if (_ObservedFolder != null)
					{
						_ObservedFolder.FolderItemsChanged -= OnItemChanged;
					}

					_ObservedFolder   = value;
					_IncludeTempFolder = _ObservedFolder != null && _ObservedFolder.IncludeTempFolder;
					_ObservedContent   = null;
					// Refreshes before subscribing, so the tiles match the new folder before its
					// first change event.
					OnItemChanged(this);

					if (_ObservedFolder != null)
					{
						_ObservedFolder.FolderItemsChanged += OnItemChanged;
					}
				}
			}
		}

		/// <summary>
		/// Gets / Sets the background color of an item when it is activated.
		/// </summary>
		public Color ActiveItemBackColor
		{
			get { return _ActiveItemBackColor; }
			set { _ActiveItemBackColor = value; }
		}

		#endregion


		/// <summary>
		/// Instantiates the ItemExplorer.
		/// </summary>
		public CPnlItemExplorer()
		{
			InitializeComponent();
			_ActiveItemBackColor = Color.Gray;

			if (CConfiguration.Instance != null)
			{
				_LblFileInfo.Font   = CConfiguration.Instance.SystemSettings.ItemExplorerFont;
			}

			// Stored once, so every tile gets the same delegate instances.
			_MouseUp   = OnMouseUp;
			_MouseDown = OnMouseDown;
			
		}


		#region Public Methods

		/// <summary>
		/// Updates the Item Panel.
		/// </summary>
		public void UpdateItemView()
		{
			// Passing this as sender makes the refresh take the in-place path whenever any tiles
			// exist.
			OnItemChanged(this);
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// The observed folder indicates, that an item has changed.
		/// Updates the contents of the panel and the file info box.
		/// </summary>
		/// <param name="p_Sender"></param>
		private void OnItemChanged(Object p_Sender)
		{
            // Make sure to pass the control to be invoked:
            if (this.InvokeRequired)
            {
                FolderChangedHandler call = new FolderChangedHandler(OnItemChanged);
                // Invoke blocks the calling thread until the refresh has run on the UI thread.
                Invoke(call, new Object[] {p_Sender});
                return;
            }

			Control selctedCtrl = null;

			// Any other sender is ignored.
			if (_ObservedFolder != null && (p_Sender == this || p_Sender == _ObservedFolder))
			{
				// The in-place path is taken when the folder item still matches the tiles and
				// either the item order still matches or the panel itself asks and tiles
				// exist. For example, a folder event after an item was added makes the counts
				// differ and rebuilds.
				if (_ObservedFolder.FolderItem.Equals(_ObservedContent) && (IsSameContent(_ObservedContent.Items, _FlowPanel.Controls)
					|| p_Sender == this && _FlowPanel.Controls.Count > 0))
				{
					// Each tile re-reads its icon, name and colors; the selected tile is
					// remembered for scrolling.
					foreach (CPnlItem item in _FlowPanel.Controls)
					{
						item.UpdateControl();
						SetupMouseHandling(item);
						
						if (item.Item.Equals(_ObservedFolder.CurrentItem))
						{
							item.Selected = true;
							selctedCtrl   = item;
						}
						else
						{
							item.Selected = false;
						}
					}
				}
				else
				{
					// update content of the directory in ItemObserver
					_ObservedContent = _ObservedFolder.FolderItem;

					// Re-creates the panel containing the different items.
					_FlowPanel.SuspendLayout();

					// Remove disposed _Img of controll to get prevent MONO error
					foreach (Control control in _FlowPanel.Controls)
					{
						CPnlItem pnlItem = control as CPnlItem;
						if (pnlItem != null)
						{
							// removes a disposed icon img in pnlItem(Mono version). this method removes the img - so that no Exception occurs in following operations
							pnlItem.RemoveDisposedImage();
						}
					}

					// removes and disposes all custom controls including their event handling
					while (_FlowPanel.Controls.Count > 0)
					{
						Control tempControl = _FlowPanel.Controls[0];
						_FlowPanel.Controls.Remove(tempControl);
						tempControl.Dispose();
						tempControl = null;
					}

					_FlowPanel.Controls.Clear();
					_FlowPanel.Invalidate(new Rectangle(0, 0, _FlowPanel.Width, _FlowPanel.Height));

					// setup the custom controls with custom class CPnlItem
					foreach (CItemBase item in _ObservedFolder.Items)
					{
						// Temporary project items get a tile only when the folder includes the
						// temp folder.
						if (!(item is CItemTemporaryProject) || _IncludeTempFolder)
						{
							CPnlItem pnlItem = new CPnlItem {Item = item, ObservedFolder = _ObservedFolder};
							// Scales the 96x112 design size for the platform.
							pnlItem.Size     = CConfiguration.Instance.Platform.GetScaledSize(pnlItem.Size);

							SetupMouseHandling(pnlItem);

							if (item.Equals(_ObservedFolder.CurrentItem))
							{
								pnlItem.Selected = true;
								selctedCtrl      = pnlItem;
							}
							else
							{
								pnlItem.Selected = false;
							}
							_FlowPanel.Controls.Add(pnlItem);
						}
					}
					
					_FlowPanel.ResumeLayout(true);
				}

				// Runs on both paths, so the info line and scrolling follow the current item.
				UpdateItemInfo(_ObservedFolder.CurrentItem);
				_FlowPanel.ScrollControlIntoView(selctedCtrl);

				//to update owner... should always be method call as last call after updateing the itemview
				NotifyItemChanged();
			}
		}

		private void OnMouseDown(Object p_Sender,
			MouseEventArgs p_E)
		{
			// Only the first left press starts a drag; further presses are ignored until a
			// release.
			if (p_E.Button == MouseButtons.Left && !_IsLeftMouseDown)
			{
				Control pCtrl = p_Sender as Control;
				if (pCtrl != null)
				{
					_IsLeftMouseDown        = true;
					_MouseDownStartLocation = pCtrl.PointToScreen(p_E.Location);
				}
			}
		}

		private void OnMouseUp(Object p_Sender,
			MouseEventArgs p_E)
		{
			Control pCtrl = p_Sender as Control;
			if (_IsLeftMouseDown && pCtrl != null && !pCtrl.IsDisposed)
			{
				_MouseLocation = pCtrl.PointToScreen(p_E.Location);
				if (_FlowPanel.VerticalScroll.Visible)
				{
					// Pressing at screen Y 500 and releasing at Y 380 gives 120, so the content
					// scrolls 120 pixels down and dragging upward reveals lower tiles.
					Int32 difference = _MouseDownStartLocation.Y - _MouseLocation.Y;
					Int32 newPos     = _FlowPanel.VerticalScroll.Value + difference;

					// Caps at the last position that still shows the bottom. With Maximum 600 and
					// a client height of 151, the value is set to 450.
					if (newPos + _FlowPanel.ClientRectangle.Height-1 >= _FlowPanel.VerticalScroll.Maximum)
					{
                        _FlowPanel.VerticalScroll.Value = _FlowPanel.VerticalScroll.Maximum - _FlowPanel.ClientRectangle.Height + 1;
					}
					else if (newPos < _FlowPanel.VerticalScroll.Minimum)
					{
						_FlowPanel.VerticalScroll.Value = _FlowPanel.VerticalScroll.Minimum;
					}
					else
					{
						_FlowPanel.VerticalScroll.Value = newPos;
					}
					_MouseDownStartLocation = _MouseLocation;
				}
				// On MONO performing _FlowPanel.PerformLayout() ends in loop - so do not execute for MONO
				if (!CConfiguration.Instance.Platform.IsMono)
				{
					_FlowPanel.PerformLayout();
				}
				_FlowPanel.Update();
			}
			// Cleared on every release, including other buttons or a disposed sender, so the next
			// left press starts a new drag.
			_IsLeftMouseDown = false;
		}

		/// <summary>
		/// Method registers to all mousedown and mouseup events of controls in this UserControl.
		/// </summary>
		/// <param name="p_Ctrl"></param>
		private void SetupMouseHandling(Control p_Ctrl)
		{
			p_Ctrl.MouseDown -= _MouseDown;
			p_Ctrl.MouseUp   -= _MouseUp;
			p_Ctrl.MouseDown += _MouseDown;
			p_Ctrl.MouseUp   += _MouseUp;

			foreach (Control ctrl in p_Ctrl.Controls)
			{
				SetupMouseHandling(ctrl);
			}
		}

		/// <summary>
		/// Compares by position with Equals, so the same items in another order count as different
		/// content.
		/// </summary>
		private Boolean IsSameContent(IList<CItemBase> p_Items, ControlCollection p_Controls)
		{
			Int32 count = p_Items.Count;

			if (count != p_Controls.Count)
			{
				return false;
			}

			for (int i = 0; i < count; i++)
			{
				if (!p_Items[i].Equals(((CPnlItem) p_Controls[i]).Item))
				{
					return false;
				}
			}

			return true;
		}

		private void UpdateItemInfo(CItemBase p_Item)
		{
			// With no current item the info line becomes empty.
			_ItemInfoText = p_Item!=null ? p_Item.GetInfoText() : string.Empty;
			UpdateItemInfoText();
		}

		private void UpdateItemInfoText()
		{
			// Without configuration the label keeps its previous text.
			if (CConfiguration.Instance != null)
			{
				_LblFileInfo.Font = CConfiguration.Instance.SystemSettings.ItemExplorerFont;
				_LblFileInfo.Text = CLocalization.Instance.TextUtility.WordWrap(_ItemInfoText, _LblFileInfo.Width, _LblFileInfo.Font);
			}
		}
		#endregion

		private void OnLblFileInfoResize(Object p_Sender, EventArgs p_E)
		{
			// Wrapping depends on the label width, so the text is wrapped again on every resize.
			UpdateItemInfoText();
		}

		private void NotifyItemChanged()
		{
			if (ItemChanged != null)
			{
				ItemChanged(this, null);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			if (disposing && _ObservedFolder != null)
			{
				_ObservedFolder.FolderItemsChanged -= OnItemChanged;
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
            this._FlowPanel = new System.Windows.Forms.FlowLayoutPanel();
            this._LblFileInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _FlowPanel
            // 
            this._FlowPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._FlowPanel.AutoScroll = true;
            this._FlowPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._FlowPanel.Location = new System.Drawing.Point(0, 66);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(252, 151);
            this._FlowPanel.TabIndex = 0;
            this._FlowPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this._FlowPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            // 
            // _LblFileInfo
            // 
            this._LblFileInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._LblFileInfo.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblFileInfo.Location = new System.Drawing.Point(3, 0);
            this._LblFileInfo.Name = "_LblFileInfo";
            this._LblFileInfo.Size = new System.Drawing.Size(249, 63);
            this._LblFileInfo.TabIndex = 2;
            this._LblFileInfo.Text = "label1";
            this._LblFileInfo.Resize += new System.EventHandler(this.OnLblFileInfoResize);
            // 
            // CPnlItemExplorer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._LblFileInfo);
            this.Controls.Add(this._FlowPanel);
            this.DoubleBuffered = true;
            this.Name = "CPnlItemExplorer";
            this.Size = new System.Drawing.Size(252, 217);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
