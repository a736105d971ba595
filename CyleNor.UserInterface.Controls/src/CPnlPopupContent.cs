/*
 * Shows a popup body made of a two-column table, with a picture on the left and a message label on
 * the right, above a button bar docked at the bottom. The full constructor scales sizes, fills in
 * the text, image and buttons, and gives the whole table width to whichever column is still used.
 * For an image with no text, it also resizes the popup to fit that image. Button clicks from the
 * bar are passed on to the caller's callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

using CyleNor.Core.Configuration; 

namespace CyleNor.UserInterface.Controls
{
    /// <summary>
    /// Class for the display of an user interface element containing a picture, text, a button
    /// </summary>
	public class CPnlPopupContent : UserControl
	{
		/// <summary>
		/// Null means button clicks are ignored.
		/// </summary>
		private System.EventHandler _Callback = null;
        private IContainer components;
        private TableLayoutPanel _Table;
        private Label _LblAdvice;
        private PictureBox _ImgAdvice;
        private CPnlPopupButtonBar _PnlButton;

		#region Constructors & Destructors        
		
        /// <summary>
        /// Creates an instance
        /// </summary>
		public CPnlPopupContent()
		{
			InitializeComponent();

            // This constructor sets no buttons and no callback, and the label keeps its designer
            // text.
            if (CConfiguration.Instance != null)
            {
                _LblAdvice.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
            }
        }


		/// <summary>
        /// Creates an instance. For convenience setup of combined message display.
		/// </summary>
		public CPnlPopupContent(string p_AdviceText, Image p_AdviceImage, string[] p_Buttons, System.EventHandler p_Callback)
		{
			InitializeComponent();

            if (CConfiguration.Instance != null)
            {
                // The size is scaled before the image checks below. The 500 × 380 limit set later
                // is not scaled.
                Size = CConfiguration.Instance.Platform.GetScaledSize(Size);
                _LblAdvice.Font = CConfiguration.Instance.SystemSettings.PopupContentFont;
                BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBackground);
                _PnlButton.Height = CConfiguration.Instance.Platform.GetScaledDimension(_PnlButton.Height);
            }

            _PnlButton.SetButtons(p_Buttons);
            _PnlButton.ButtonClick += OnButtonClick;
            _LblAdvice.Text = p_AdviceText;
			_Callback = p_Callback;

            if (p_AdviceImage != null)
			{
				_ImgAdvice.Image = p_AdviceImage;
                _ImgAdvice.SizeMode = PictureBoxSizeMode.CenterImage;

                if (string.IsNullOrEmpty(_LblAdvice.Text))
                {
                    _Table.Controls.Remove(_LblAdvice);
                    // Both column percentages go to the picture column, for example 50 + 50 = 100,
                    // so the picture takes the full width.
                    float sum = _Table.ColumnStyles[0].Width + _Table.ColumnStyles[1].Width;
                    _Table.ColumnStyles[0].Width = sum;
                    _Table.ColumnStyles[1].Width = 0;
                    // Adds the image height, the space outside the table (225 − 178 = 47 at
                    // designer sizes) and the picture's top and bottom margins.
                    int adviceHeight = p_AdviceImage.Height + (Height - _Table.Height) + _ImgAdvice.Margin.Top + _ImgAdvice.Margin.Bottom;
                    // Images wider than 500 are zoomed into a fixed 500 × 380 popup.
                    if (p_AdviceImage.Width > 500)
                    {
                        _ImgAdvice.SizeMode = PictureBoxSizeMode.Zoom;
                        Width = 500;
                        Height = 380;
                    }
                    else if (p_AdviceImage.Width > Width || adviceHeight > Height)
                    {
                        Width = p_AdviceImage.Width + _ImgAdvice.Margin.Left + _ImgAdvice.Margin.Right;
                        Height = Math.Max(adviceHeight, Height);
                    }
                }
                // _Table is anchored on all four sides, so its size has already followed any
                // change above. A 300-pixel table at 50% gives 150, and at 100% it gives 300.
                _ImgAdvice.Width = (int)(_Table.Width * _Table.ColumnStyles[0].Width / 100f);
                _ImgAdvice.Height = _Table.Height;
			}
			else
            {
                // Without an image, the picture box is removed and the label column takes the
                // whole width.
                _Table.Controls.Remove(_ImgAdvice);
                float sum = _Table.ColumnStyles[0].Width + _Table.ColumnStyles[1].Width;
                _Table.ColumnStyles[0].Width = 0;
                _Table.ColumnStyles[1].Width = sum;
            }
        }
        #endregion

        #region Event handler

        /// <summary>
        /// The button bar's sender and arguments are passed through unchanged.
        /// </summary>
        private void OnButtonClick(Object sender, EventArgs e)
        {
            if (_Callback != null)
            {
                _Callback(sender, e);
            }
        }
        #endregion

        #region Dispose and designer code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is required for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._Table = new TableLayoutPanel();
            this._LblAdvice = new Label();
            this._ImgAdvice = new PictureBox();
            this._PnlButton = new CPnlPopupButtonBar();
            this._Table.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._ImgAdvice)).BeginInit();
            this.SuspendLayout();
            // 
            // _Table
            // 
            this._Table.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._Table.ColumnCount = 2;
            this._Table.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._Table.ColumnStyles.Add(new ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._Table.Controls.Add(this._LblAdvice, 1, 0);
            this._Table.Controls.Add(this._ImgAdvice, 0, 0);
            this._Table.Location = new System.Drawing.Point(0, 0);
            this._Table.Margin = new System.Windows.Forms.Padding(0);
            this._Table.Name = "_Table";
            this._Table.RowCount = 1;
            this._Table.RowStyles.Add(new RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this._Table.Size = new System.Drawing.Size(300, 178);
            this._Table.TabIndex = 1;
            // 
            // _LblAdvice
            // 
            this._LblAdvice.Dock = DockStyle.Fill;
            this._LblAdvice.Font = new System.Drawing.Font("Arial Narrow", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LblAdvice.Location = new System.Drawing.Point(150, 0);
            this._LblAdvice.Margin = new System.Windows.Forms.Padding(0);
            this._LblAdvice.Name = "_LblAdvice";
            this._LblAdvice.Size = new System.Drawing.Size(150, 178);
            this._LblAdvice.TabIndex = 0;
            this._LblAdvice.Text = "label1";
            this._LblAdvice.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // _ImgAdvice
            // 
            this._ImgAdvice.Location = new System.Drawing.Point(3, 3);
            this._ImgAdvice.Name = "_ImgAdvice";
            this._ImgAdvice.Size = new System.Drawing.Size(66, 50);
            this._ImgAdvice.TabIndex = 1;
            this._ImgAdvice.TabStop = false;
            // 
            // _PnlButton
            // 
            this._PnlButton.BackColor = System.Drawing.Color.Transparent;
            this._PnlButton.Dock = DockStyle.Bottom;
            this._PnlButton.Location = new System.Drawing.Point(0, 181);
            this._PnlButton.Name = "_PnlButton";
            this._PnlButton.Size = new System.Drawing.Size(300, 44);
            this._PnlButton.TabIndex = 2;
            // 
            // CPnlPopupContent
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this._PnlButton);
            this.Controls.Add(this._Table);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CPnlPopupContent";
            this.Size = new System.Drawing.Size(300, 225);
            this._Table.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._ImgAdvice)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
