/*
 * An abstract pop-up frame: a left column with a symbol and a gradient line, and a right area with
 * a wrapped caption above a custom panel that subclasses fill. An optional terminator is
 * subscribed in the constructor. Its Terminated event is passed to the UI thread and then to the
 * subclass's Terminate until DetachTerminator unsubscribes it. Disposing also disposes the symbol
 * image.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyleNor.Core;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
	public abstract class CPnlPopUp : UserControl
	{
		private CMessageResult _Result;

		protected Label _LblCaption;
		private string _Caption;
		private Panel _ClientPanel;
		private TableLayoutPanel _Table;
		private PictureBox _ImgPopUpSymbol;
		private Panel _PnlLeft;
		private CPnlGradient _PnlLine;
		private Panel _PnlRight;
		private Panel _PnlCustom;

		/// <summary>
		/// The terminator cancels the dialogs and sets result.cancel = true, if the event is triggered.
		/// </summary>
		protected CObservedTerminator _Terminator;

		#region Abstract Methods

		/// <summary>
		/// Called on the UI thread when the terminator fires.
		/// </summary>
		protected abstract void Terminate(Object p_Sender, EventArgs p_Args);

		#endregion

		#region Properties

		public String Caption
		{
			get { return _Caption; }
			set
			{
				// Rewraps at once at the caption label's current width.
				_Caption = value;
				SetWrappedCaption();
			}
		}

		public Panel ClientPanel
		{
			get { return _ClientPanel; }
		}

		public Panel RightPanel
		{
			get { return _PnlRight; }
		}

		public Panel CustomPanel
		{
			get { return _PnlCustom; }
		}

		public TableLayoutPanel Table
		{
			get { return _Table; }
		}

		public Image ImgPopUpSymbol
		{
			get { return _ImgPopUpSymbol.Image; }
			set { _ImgPopUpSymbol.Image = value; }
		}

		public CMessageResult Result
		{
			get { return _Result; }
			set { _Result = value; }
		}
		
		#endregion

		/// <summary>
		/// Constructor of the Popup class.
		/// </summary>
		protected CPnlPopUp()
			: this(String.Empty, null)
		{
		}

		protected CPnlPopUp(String p_Caption, CObservedTerminator p_Terminator)
		{
			InitializeComponent();

			// Without configuration the designer colors and caption font stay.
			if (CConfiguration.Instance != null)
			{
				_PnlLeft.BackColor  = CConfiguration.Instance.GetColor(CColorID.POPUP_POSITION);
				_PnlLine.Color1     = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_1);
				_PnlLine.Color2     = CConfiguration.Instance.GetColor(CColorID.POPUP_LINE_COLOR_2);
				_PnlLine.Vertical   = true;
				_PnlRight.BackColor = CConfiguration.Instance.GetColor(CColorID.PopupBackground);
				BackColor           = CConfiguration.Instance.GetColor(CColorID.POPUP_COLOR);

				_LblCaption.Font    = CConfiguration.Instance.SystemSettings.PopupCaptionFont;
				// The label is scaled before Caption is assigned below, so the first wrap already
				// uses the scaled width.
				_LblCaption.Size    = CConfiguration.Instance.Platform.GetScaledSize(_LblCaption.Size);
			}

			Caption      = p_Caption;
			_Terminator  = p_Terminator;
			if (_Terminator != null)
			{
				// Stays subscribed until DetachTerminator is called.
				_Terminator.Terminated += OnTerminated;
			}
		}


		#region Caption

		private void SetWrappedCaption()
		{
			_LblCaption.Text = CLocalization.Instance.TextUtility.WordWrap(_Caption, _LblCaption.Width, _LblCaption.Font);
		}

		private void OnResize(Object p_Sender, EventArgs p_EventArgs)
		{
			// The caption is wrapped again whenever the pop-up is resized.
			SetWrappedCaption();
		}

		#endregion

		/// <summary>
		/// Informed before the user Control is shown after setting the top/left position in PopupManager.
		/// </summary>
		public virtual void OnShown()
		{
		}

		/// <summary>
		/// Unregisters from the terminator.
		/// </summary>
		public void DetachTerminator()
		{
			if (_Terminator != null)
			{
				_Terminator.Terminated -= OnTerminated;
			}
		}

		#region Event Handling

		private void OnTerminated(Object p_Sender, EventArgs p_Args)
		{
			// Make sure to pass the control to be invoked:
			if (InvokeRequired)
			{
				EventHandler call = OnTerminated;
				// BeginInvoke returns at once, so the thread that fired the terminator does not
				// wait; Terminate runs later on the UI thread.
				BeginInvoke(call, new Object[] {p_Sender, p_Args});
				return;
			}
			Terminate(p_Sender, p_Args);
		}

		#endregion

		#region Disposing

		protected override void Dispose(Boolean p_Disposing)
		{
			if (p_Disposing)
			{
				// PopUpManager deletes the popup!
				if (_ImgPopUpSymbol.Image != null)
				{
					// The pop-up disposes whatever image was assigned to ImgPopUpSymbol, so that
					// image belongs to the pop-up and should not be shared.
					_ImgPopUpSymbol.Image.Dispose();
					_ImgPopUpSymbol.Image = null;
				}
			}
			base.Dispose(p_Disposing);
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this._LblCaption = new System.Windows.Forms.Label();
            this._ClientPanel = new System.Windows.Forms.Panel();
            this._Table = new System.Windows.Forms.TableLayoutPanel();
            this._PnlLeft = new System.Windows.Forms.Panel();
            this._ImgPopUpSymbol = new System.Windows.Forms.PictureBox();
            this._PnlRight = new System.Windows.Forms.Panel();
            this._PnlCustom = new System.Windows.Forms.Panel();
            this._PnlLine = new CyleNor.UserInterface.Controls.CPnlGradient();
            this._ClientPanel.SuspendLayout();
            this._Table.SuspendLayout();
            this._PnlLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._ImgPopUpSymbol)).BeginInit();
            this._PnlRight.SuspendLayout();
            this.SuspendLayout();
            // 
            // _LblCaption
            // 
            this._LblCaption.Dock = System.Windows.Forms.DockStyle.Top;
            this._LblCaption.Location = new System.Drawing.Point(0, 0);
            this._LblCaption.Name = "_LblCaption";
            this._LblCaption.Size = new System.Drawing.Size(108, 55);
            this._LblCaption.TabIndex = 0;
            this._LblCaption.Text = "Popup";
            // 
            // _ClientPanel
            // 
            this._ClientPanel.Controls.Add(this._Table);
            this._ClientPanel.Location = new System.Drawing.Point(2, 2);
            this._ClientPanel.Margin = new System.Windows.Forms.Padding(2);
            this._ClientPanel.Name = "_ClientPanel";
            this._ClientPanel.Size = new System.Drawing.Size(148, 144);
            this._ClientPanel.TabIndex = 1;
            // 
            // _Table
            // 
            this._Table.ColumnCount = 2;
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this._Table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._Table.Controls.Add(this._PnlLeft, 0, 0);
            this._Table.Controls.Add(this._PnlRight, 1, 0);
            this._Table.Location = new System.Drawing.Point(0, 0);
            this._Table.Name = "_Table";
            this._Table.RowCount = 1;
            this._Table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this._Table.Size = new System.Drawing.Size(148, 144);
            this._Table.TabIndex = 0;
            // 
            // _PnlLeft
            // 
            this._PnlLeft.Controls.Add(this._PnlLine);
            this._PnlLeft.Controls.Add(this._ImgPopUpSymbol);
            this._PnlLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlLeft.Location = new System.Drawing.Point(0, 0);
            this._PnlLeft.Margin = new System.Windows.Forms.Padding(0);
            this._PnlLeft.Name = "_PnlLeft";
            this._PnlLeft.Size = new System.Drawing.Size(40, 144);
            this._PnlLeft.TabIndex = 1;
            // 
            // _ImgPopUpSymbol
            // 
            this._ImgPopUpSymbol.Location = new System.Drawing.Point(1, 1);
            this._ImgPopUpSymbol.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
            this._ImgPopUpSymbol.Name = "_ImgPopUpSymbol";
            this._ImgPopUpSymbol.Size = new System.Drawing.Size(32, 32);
            this._ImgPopUpSymbol.TabIndex = 0;
            this._ImgPopUpSymbol.TabStop = false;
            // 
            // _PnlRight
            // 
            this._PnlRight.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this._PnlRight.Controls.Add(this._PnlCustom);
            this._PnlRight.Controls.Add(this._LblCaption);
            this._PnlRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this._PnlRight.Location = new System.Drawing.Point(40, 0);
            this._PnlRight.Margin = new System.Windows.Forms.Padding(0);
            this._PnlRight.Name = "_PnlRight";
            this._PnlRight.Size = new System.Drawing.Size(108, 144);
            this._PnlRight.TabIndex = 2;
            // 
            // _PnlCustom
            // 
            this._PnlCustom.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._PnlCustom.AutoSize = true;
            this._PnlCustom.Location = new System.Drawing.Point(2, 58);
            this._PnlCustom.Name = "_PnlCustom";
            this._PnlCustom.Size = new System.Drawing.Size(103, 82);
            this._PnlCustom.TabIndex = 1;
            // 
            // _PnlLine
            // 
            this._PnlLine.Color1 = System.Drawing.Color.White;
            this._PnlLine.Color2 = System.Drawing.Color.Black;
            this._PnlLine.Dock = System.Windows.Forms.DockStyle.Right;
            this._PnlLine.Location = new System.Drawing.Point(35, 0);
            this._PnlLine.Name = "_PnlLine";
            this._PnlLine.Size = new System.Drawing.Size(5, 144);
            this._PnlLine.TabIndex = 1;
            this._PnlLine.Vertical = false;
            // 
            // CPnlPopUp
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.Controls.Add(this._ClientPanel);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "CPnlPopUp";
            this.Size = new System.Drawing.Size(153, 150);
            this._ClientPanel.ResumeLayout(false);
            this._Table.ResumeLayout(false);
            this._PnlLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._ImgPopUpSymbol)).EndInit();
            this._PnlRight.ResumeLayout(false);
            this._PnlRight.PerformLayout();
            this.ResumeLayout(false);
            this.Resize += new System.EventHandler(this.OnResize);
        }
		#endregion
	}
}
