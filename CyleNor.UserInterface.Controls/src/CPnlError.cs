/*
 * Shows one error item as a picture with its name underneath, inside a frame whose colour marks
 * selection. Setting Item copies the item's picture and name into the child controls. Selected
 * recolours the frame from SelectedFrame and NormalFrame, so both colours must be set before
 * Selected. A click on the picture, the label or the control itself makes this item the current
 * item of the assigned error collection.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


using CyleNor.Core.Configuration;

using CyleNor.Application.Common;
using CyleNor.GeoModel.Persistence;
using CyleNor.GeoModel.Common;
using CyleNor.ImportExport.Common;
using CyleNor.ImportExport.Interface;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Displays an icon with information about error, item and time stamp of recording.
    /// </summary>
    public class CPnlError : System.Windows.Forms.UserControl
    {
        #region private members

        /// <summary>
        /// Setting Item to null throws in UpdateControl, because the item's picture and name are
        /// read without a check.
        /// </summary>
        private CItemBase _Item;
        /// <summary>
        /// The collection whose current item a click changes; while it is null, clicks do nothing.
        /// </summary>
        private CObservedErrors _ObservedErrors;
        private bool _Selected;
        private Color _SelectedFrame;
        private Color _NormalFrame;
        #endregion

        private System.Windows.Forms.PictureBox _ImgIcon;
        private System.Windows.Forms.Label _LblName;
        private System.Windows.Forms.Panel _Panel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #region public properties

        /// <summary>
        ///  Access to _Item member.
        /// </summary>
        public CItemBase Item
        {
            get { return _Item; }
            set
            {
                _Item = value;
                // The item is stored first so UpdateControl reads the new value.
                UpdateControl();
            }
        }

        /// <summary>
        ///  Access to the observed errors.
        /// </summary>
        public CObservedErrors ObservedErrors
        {
            get { return _ObservedErrors; }
            set { _ObservedErrors = value; }
        }
        /// <summary>
        /// Selection state of the icon. Updates the frame colors.
        /// </summary>
        /// <remarks>
        /// Before this member is evaluated, it is set by <see cref="CPnlItemExplorer"/>.
        /// </remarks>
        public bool Selected
        {
            get { return _Selected; }
            set 
            { 
                _Selected = value;
                // SetColors reads both frame colours, so they only take effect if they were
                // assigned before this setter runs.
                SetColors();
            }
        }
        /// <summary>
        /// Selected item icon frame if the icon is selected.
        /// </summary>
        /// <remarks>
        /// Before this member is evaluated, it is set by <see cref="CPnlItemExplorer"/>.
        /// </remarks>
        public Color SelectedFrame
        {
            get { return _SelectedFrame; }
            set { _SelectedFrame = value; }
        }
        /// <summary>
        /// Selected item icon frame if the icon is not selected.
        /// </summary>
        /// <remarks>
        /// Before this member is evaluated, it is set by <see cref="CPnlItemExplorer"/>.
        /// </remarks>
        public Color NormalFrame
        {
            get { return _NormalFrame; }
            set { _NormalFrame = value; }
        }
        #endregion
        
        /// <summary>
        /// Standard-Ctor.
        /// </summary>
        public CPnlError()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // The configured font family replaces the designer font at the same 12-point size, so
            // a configuration must exist when this control is created.
            Font designerFont = _LblName.Font;
            _LblName.Font = new Font
                (CConfiguration.Instance.SystemSettings.FontFamily,
                12.0f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            designerFont.Dispose();
        }

        #region private methods

        /// <summary>
        /// Update icon when _Item is updated.
        /// </summary>
        private void UpdateControl()
        {
            _ImgIcon.Image = _Item.IconImage;
            _LblName.Text = _Item.Name;
        }
        private void OnClick(object sender, System.EventArgs e)
        {
            // All three click sources share this handler; without a collection the click is
            // ignored.
            if (_ObservedErrors != null)
                _ObservedErrors.CurrentItem = _Item;
        }
        /// <summary>
        /// Update colors of item explorer background frame around icon in respect to _Selected member.
        /// </summary>
        private void SetColors()
        {
            // The inner panel keeps the normal colour, so only the 3-pixel border of the outer
            // control shows the selection. The panel is 90×106 at (3,3) in a 96×112 control, which
            // leaves 3 pixels on each side.
            _Panel.BackColor = _NormalFrame;
            BackColor = _Selected ? _SelectedFrame : _NormalFrame;
        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Font nameFont = disposing ? _LblName.Font : null;
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
            if (nameFont != null)
                nameFont.Dispose();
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
            this._ImgIcon.Location = new System.Drawing.Point(13, 3);
            this._ImgIcon.Name = "_ImgIcon";
            this._ImgIcon.Size = new System.Drawing.Size(64, 64);
            this._ImgIcon.TabIndex = 0;
            this._ImgIcon.TabStop = false;
            this._ImgIcon.Click += new System.EventHandler(this.OnClick);
            // 
            // _LblName
            // 
            this._LblName.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._LblName.Font = new System.Drawing.Font("Arial Narrow", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblName.Location = new System.Drawing.Point(0, 64);
            this._LblName.Name = "_LblName";
            this._LblName.Size = new System.Drawing.Size(90, 42);
            this._LblName.TabIndex = 1;
            this._LblName.Text = "Error Id";
            this._LblName.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this._LblName.Click += new System.EventHandler(this.OnClick);
            // 
            // _Panel
            // 
            this._Panel.Controls.Add(this._ImgIcon);
            this._Panel.Controls.Add(this._LblName);
            this._Panel.Location = new System.Drawing.Point(3, 3);
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(90, 106);
            this._Panel.TabIndex = 2;
            // 
            // CPnlError
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._Panel);
            this.DoubleBuffered = true;
            this.Name = "CPnlError";
            this.Size = new System.Drawing.Size(96, 112);
            this.Click += new System.EventHandler(this.OnClick);
            ((System.ComponentModel.ISupportInitialize)(this._ImgIcon)).EndInit();
            this._Panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion        
    }
}
