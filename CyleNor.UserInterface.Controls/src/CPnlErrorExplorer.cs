/*
 * Lists the errors of a CObservedErrors collection as CPnlError tiles in a scrolling flow panel,
 * with an info label above. Assigning CurrentFolder unsubscribes from the old collection, rebuilds
 * the tiles for the new one and then subscribes to it. Every change event from the collection
 * follows the same OnItemChanged path on the UI thread. If the tiles already show the items of the
 * observed collection, that path only reselects tiles; otherwise it disposes all tiles and builds new ones. Afterwards
 * it updates the info label, scrolls the selected tile into view and raises ItemChanged.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.Configuration;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Panel displaying error items. The items are shown as <see cref="CPnlError"/> controls.
    /// </summary>
    public class CPnlErrorExplorer : System.Windows.Forms.UserControl
    {
        #region private members

        private CObservedErrors _ObservedErrors;
        /// <summary>
        /// New tiles take this colour as their selected frame; a later change reaches existing
        /// tiles only when they are rebuilt.
        /// </summary>
        private Color _ActiveItemBackColor;

        #endregion

        private System.Windows.Forms.FlowLayoutPanel _FlowPanel;
        private System.Windows.Forms.Label _LblFileInfo;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region public events

        /// <summary>
        /// Client event called if the observed errors or the current item have changed.
        /// </summary>
        public event EventHandler ItemChanged;

        #endregion
        #region public properties

        /// <summary>
        /// Access to the observed errors shown by the explorer. If they have changed, the event ItemChanged is called.
        /// </summary>
        public CObservedErrors CurrentFolder
        {
            get { return _ObservedErrors; }
            set
            {
                // Assigning the same collection again does nothing: no rebuild and no event.
                if (_ObservedErrors != value)
                {
                    if (_ObservedErrors != null)
                    {
                        // Removal works with a new delegate, because delegates for the same method
                        // and target compare equal.
                        _ObservedErrors.ErrorItemsChanged -= new ErrorsChangedHandler(OnItemChanged);
                    }
                    _ObservedErrors = value;

                    // Passing this as the sender passes the sender check in OnItemChanged, so the
                    // tiles are built for the new collection before its events are wired.
                    OnItemChanged(this);

                    if (_ObservedErrors != null)
                    {
                        _ObservedErrors.ErrorItemsChanged += new ErrorsChangedHandler(OnItemChanged);
                    }
                }
            }
        }

        /// <summary>
        ///  Access to active item background color.
        /// </summary>
        public Color ActiveItemBackColor
        {
            get { return _ActiveItemBackColor; }
            set { _ActiveItemBackColor = value; } 
        } 
        #endregion

        #region Standard-Ctors

        /// <summary>
        /// Standard-ctor.
        /// </summary>
        public CPnlErrorExplorer()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            if (CConfiguration.Instance != null)
            {
                // Without a configuration the designer font remains.
                _LblFileInfo.Font = CConfiguration.Instance.SystemSettings.ItemExplorerFont;
            }
        }
        #endregion

        #region public methods

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Called by CObservedErrors class in case the error collection or the current item has changed.
        /// </summary>
        /// <param name="p_Sender">CObservedErrors instance.</param>
        private void OnItemChanged(object p_Sender)
        {
            if (InvokeRequired)
            {
                ErrorsChangedHandler d = new ErrorsChangedHandler(OnItemChanged);
                // Invoke blocks the collection's thread until the UI has finished, unlike the
                // BeginInvoke used by the sensor controls.
                Invoke(d, new object[] { p_Sender });
            }
            else
            {
                Control lastControl = null;
                // Events from any other sender, such as a collection that was observed earlier,
                // are ignored.
                if (p_Sender == this || p_Sender == _ObservedErrors)
                {
                    // When the tiles already hold the same items in the same order, only the
                    // selection flags change. A newly assigned collection or any differing item
                    // rebuilds everything.
                    if (p_Sender != this && _ObservedErrors != null && TilesShowItems())
                    {
                        foreach (CPnlError pnlItem in _FlowPanel.Controls)
                        {
                            // Equals is called on each tile's item, so every tile must hold an
                            // item.
                            if (pnlItem.Item.Equals(_ObservedErrors.CurrentItem))
                            {
                                pnlItem.Selected = true;
                                lastControl = pnlItem;
                            }
                            else
                            {
                                pnlItem.Selected = false;
                            }
                        }
                    }
                    else
                    {
                        // Each tile is removed and disposed in turn so its picture and label
                        // controls are released; the Clear that follows then finds nothing left.
                        while (_FlowPanel.Controls.Count > 0)
                        {
                            Control control = _FlowPanel.Controls[0];
                            _FlowPanel.Controls.Remove(control);
                            control.Dispose();
                            control = null;
                        }
                        _FlowPanel.Controls.Clear();

                        if (_ObservedErrors != null)
                        foreach (CItemBase item in _ObservedErrors.Items)
                        {
                            CPnlError pnlItem = new CPnlError();
                            pnlItem.Item = item;
                            // Both frame colours are set before Selected, because the Selected
                            // setter paints with them. The normal frame is this explorer's current
                            // back colour.
                            pnlItem.SelectedFrame = _ActiveItemBackColor;
                            pnlItem.NormalFrame = this.BackColor;
                            pnlItem.ObservedErrors = _ObservedErrors;
                            if (item.Equals(_ObservedErrors.CurrentItem))
                            {
                                pnlItem.Selected = true;
                                lastControl = pnlItem;
                            }
                            else
                            {
                                pnlItem.Selected = false;
                            }
                            _FlowPanel.Controls.Add(pnlItem);
                        }
                    }
                    // With no current item the label keeps its previous text.
                    UpdateItemInfo(_ObservedErrors != null ? _ObservedErrors.CurrentItem : null);
                    _FlowPanel.ScrollControlIntoView(lastControl);
                    NotifyItemChanged();
                }
            }
        }
        /// <summary>
        /// Returns true if the tiles show exactly the items of the observed collection in order.
        /// </summary>
        private bool TilesShowItems()
        {
            if (_ObservedErrors.Items.Count != _FlowPanel.Controls.Count) return false;
            int index = 0;
            foreach (CItemBase item in _ObservedErrors.Items)
            {
                if (!object.ReferenceEquals(((CPnlError)_FlowPanel.Controls[index]).Item, item)) return false;
                index++;
            }
            return true;
        }

        /// <summary>
        /// Updates the item info panel control above the item explorer panel.
        /// </summary>
        private void UpdateItemInfo(CItemBase p_Item)
        {
            if (p_Item != null)
            {
                _LblFileInfo.Text = p_Item.GetInfoText();
            }
        }

        private void NotifyItemChanged()
        {
            // Raised with null event arguments after each rebuild or reselection, always on the UI
            // thread.
            if (ItemChanged != null) ItemChanged(this, null);
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_ObservedErrors != null)
                {
                    _ObservedErrors.ErrorItemsChanged -= new ErrorsChangedHandler(OnItemChanged);
                }
            }
            base.Dispose(disposing);
        }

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
            this._FlowPanel.Location = new System.Drawing.Point(0, 45);
            this._FlowPanel.Name = "_FlowPanel";
            this._FlowPanel.Size = new System.Drawing.Size(252, 175);
            this._FlowPanel.TabIndex = 0;
            // 
            // _LblFileInfo
            // 
            this._LblFileInfo.AutoSize = true;
            this._LblFileInfo.Font = new System.Drawing.Font("Arial Narrow", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblFileInfo.Location = new System.Drawing.Point(3, 0);
            this._LblFileInfo.Name = "_LblFileInfo";
            this._LblFileInfo.Size = new System.Drawing.Size(61, 29);
            this._LblFileInfo.TabIndex = 2;
            this._LblFileInfo.Text = "label1";
            // 
            // CPnlErrorExplorer
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._LblFileInfo);
            this.Controls.Add(this._FlowPanel);
            this.DoubleBuffered = true;
            this.Name = "CPnlErrorExplorer";
            this.Size = new System.Drawing.Size(252, 217);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
