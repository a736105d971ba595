using System;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Control to represent a panel popup, on include a custom bar on the bottom of the popup, 
    /// the panel popup is used to show up a dialog popup that contains various of 
    /// user controls, including: 
    ///     General popup panels as panel mesurement, vcloud, info text, and system popup (shutdown)
    ///     Popup panels contains input fileds or list view 
    ///     Technical information panel
    ///     Big graph
    ///     Task progress panel
    /// </summary>
    public class CPnlPopupButtonBar : UserControl
    {        
        /// <summary>
        /// handler for user defined action on button click.
        /// </summary>
        public event EventHandler ButtonClick;
        #region Fields
        /// <summary>
        /// default button width, defined by scale factor (depend on resolution) 
        /// </summary>
        private int _DefaultButtonWidth = 120;
        /// <summary>
        /// default button hight, defined by sclae factor (depend on resolution)
        /// </summary>
        private int _DefaultButtonHeight = 100;
        #endregion

        #region Constructor
        /// <summary>
        /// ctor
        /// </summary>        
        public CPnlPopupButtonBar() 
        {
            InitializeComponent();
            if (CConfiguration.Instance != null)
            {
                _Button1.Font = CConfiguration.Instance.SystemSettings.PopupButtonFont;
                BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonBackground);
                _Table.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonBackground);
                Height = CConfiguration.Instance.Platform.GetScaledDimension(Height);
                _DefaultButtonWidth = CConfiguration.Instance.Platform.GetScaledDimension(_DefaultButtonWidth);
            }
        }
        #endregion

        #region External Presentation methods area
        /// <summary>
        /// set the text on all available buttons and disable them.
        /// </summary>
        public void DisableButtons()
        {            
            foreach (Control control in _Table.Controls)
            {
                CRoundedButton button = control as CRoundedButton;
                if (button != null)                
                {
                    button.Enabled = false;
                    button.Text = "...";
                }
            }            
        }

        /// <summary>
        /// set the text on all avaialbl buttons.
        /// </summary>
        /// <param name="p_Text"></param>
        public void SetButtons(string[] p_Text)
        {
            //reset data
            int col = 0;
            int row = 0;
            for (int i = _Table.Controls.Count - 1; i >= 0; i--)
            {
                _Table.Controls[i].Dispose();
            }
            _Table.Controls.Clear();
            _Table.ColumnStyles.Clear();
            _Table.RowCount = 1;            
            _Table.Height = Height;

            if (p_Text != null && p_Text.Length > 0)
            {
                float w = 100 / p_Text.Length;
                for (int i = 0; i < p_Text.Length; ++i)
                {
                    //create new button
                    CRoundedButton button = new CRoundedButton();
                    button.Font = CConfiguration.Instance.SystemSettings.PopupButtonFont;
                    button.BevelDepth = 1;
                    button.CornerRadius = 6;
                    button.Name = p_Text[i];                    
                    button.Text = CLocalization.Instance.GetLocalizedText(p_Text[i]);
                    button.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBarButtonText);                    
                    button.Click += new EventHandler(OnButtonClick);
                    if (button.Name.Equals(string.Empty))
                    {
                        button.Visible = false;
                    }                    
                    if (col > 3)
                    {
                        _Table.RowCount += 1;
                        row++;
                        col = 0;
                    }
                    _Table.Controls.Add(button, col, row);
                    _Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, w));
                    col++;                    
                }
            
                //adjust row hight
                for (int i = 0; i < _Table.RowCount; ++i)
                {
                    _Table.RowStyles[i].Height = _Table.Height / _Table.RowCount;
                }
                //center buttons
                CenterButtons();               
            }
        }

        #endregion
        
        #region privae area
        /// <summary>
        /// center buttons to its cell.
        /// </summary>
        private void CenterButtons()
        {
            //evaluate column and row dimensions
            int[] cw = _Table.GetColumnWidths();
            int bw = _Table.Width / cw.Length;
            int bh = _Table.Height / _Table.RowCount;

            CConfiguration config = CConfiguration.Instance;
            //adjust button size and margin to fit inside its cell
            for (int i = 0; i < _Table.Controls.Count; ++i)
            {
                Control ctl = _Table.Controls[i] as Control;
                ctl.Margin = new Padding(2);
                int w = bw > _DefaultButtonWidth ? _DefaultButtonWidth : bw;               
                ctl.Width = w;
                int cell = _Table.Width / _Table.Controls.Count;
                int margin = (cell - ctl.Width) / 2;
                Padding p = new Padding(margin, 2, margin, 2);
                ctl.Margin = p;
                int h = bh > _DefaultButtonHeight ? _DefaultButtonHeight : bh;
                ctl.Height = config != null ? config.Platform.GetScaledDimension(h) : h;
            }
        }
        #endregion
        #region event handlers
        /// <summary>
        /// handle event as a button was clicked.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_E"></param>
        void OnButtonClick(object p_Sender, EventArgs p_E)
        {
            if (ButtonClick != null)
                ButtonClick(p_Sender, p_E);
        }

        /// <summary>
        /// clamp buttons to center.
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="e"></param>
        void OnResize(object p_Sender, EventArgs e)
        {
            CenterButtons();
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// designer container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// table holding the buttons.
        /// </summary>
        private TableLayoutPanel _Table;
        /// <summary>
        /// default button.
        /// </summary>
        private CRoundedButton _Button1;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._Table = new TableLayoutPanel();
            this._Button1 = new CRoundedButton();
            this._Table.SuspendLayout();
            this.SuspendLayout();
            // 
            // _Table
            // 
            this._Table.BackColor = Color.Transparent;
            this._Table.ColumnCount = 1;
            this._Table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this._Table.Controls.Add(this._Button1, 0, 0);
            this._Table.Dock = DockStyle.Fill;
            this._Table.GrowStyle = TableLayoutPanelGrowStyle.AddColumns;
            this._Table.Location = new Point(0, 0);
            this._Table.Name = "_Table";
            this._Table.RowCount = 1;
            this._Table.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this._Table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this._Table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this._Table.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this._Table.Size = new Size(206, 48);
            this._Table.TabIndex = 0;
            // 
            // _Button1
            // 
            this._Button1.AdditionalSymbol = null;
            this._Button1.BackColor = Color.Transparent;
            this._Button1.ButtonIndex = 0;
            this._Button1.Font = new Font("Arial Narrow", 15.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this._Button1.IconImage = null;
            this._Button1.Location = new Point(4, 6);
            this._Button1.Margin = new Padding(4, 6, 4, 6);
            this._Button1.Name = "_Button1";
            this._Button1.RecessDepth = 0;
            this._Button1.Size = new Size(100, 36);
            this._Button1.TabIndex = 0;
            this._Button1.Text = "Button";
            this._Button1.UseVisualStyleBackColor = false;
            // 
            // CPnlPopupButtonBar
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Transparent;
            this.Controls.Add(this._Table);
            this.Name = "CPnlPopupButtonBar";
            this.Size = new Size(206, 48);
            this.Resize += new EventHandler(this.OnResize);
            this._Table.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }

}
