/*
 * Shows the result at a caller-chosen index of a list in one docked panel, formatted in localized
 * units and drawn in the result window font. There is no preferred-result choice: the index
 * changes only through IndexDisplayedResult. Value changes are queued onto the UI thread and
 * redraw the panel. Value and icon clicks are raised as plain EventHandler events with this
 * control as sender, and callers can read IDDisplayedResult to learn which result is meant.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.Core.Localization;
using CyleNor.Core.Messaging;

namespace CyleNor.UserInterface.Controls
{
	public class CResultWindowSelection : UserControl
	{
		public delegate void ResultValueClickedHandler(CObservedResult p_result);

		public delegate void ResultIconClickedHandler(Point p_Location, CObservedResult p_result);

		private List<CObservedResult> _Results;

		private int _IndexDisplayedRes = 0;

		private IContainer components;

		private CPnlSingleResult2ND _PnlResult1;

		public event EventHandler ResultValueClicked;

		public event EventHandler ResultIconClicked;

		public List<CObservedResult> Results
		{
			get
			{
				return this._Results;
			}
			set
			{
				// Assigning the same list again does nothing, so no result gets subscribed twice.
				if (value != this._Results)
				{
					if (this._Results != null)
					{
						// Unsubscribing from the old list first stops its results from refreshing
						// this control.
						DeleteAllResultChangedHandler();
					}
					this._Results = value;
					if (this._Results != null)
					{
						SetAllResultChangedHandler();
					}
					// Only redraws: the stored index is kept even when the new list is shorter.
					DisplayResults();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// A value set here is replaced by the configured font at the next paint.
		/// </summary>
		public Font ResultFont
		{
			get
			{
				return this._PnlResult1.ResultFont;
			}
			set
			{
				this._PnlResult1.ResultFont = value;
			}
		}

		public int IndexDisplayedResult
		{
			get
			{
				return this._IndexDisplayedRes;
			}
			set
			{
				if (value != this._IndexDisplayedRes)
				{
					this._IndexDisplayedRes = value;
					DisplayResults();
				}
			}
		}

		public string IDDisplayedResult
		{
			get
			{
				// Reads the ID of the shown result: an out-of-range stored index means item 0.
				int num = ((this._IndexDisplayedRes < this._Results.Count) ? this._IndexDisplayedRes : 0);
				return this._Results[num].ResultID;
			}
		}

		public int IconBtnWidth
		{
			set
			{
				this._PnlResult1.IconButtonWidth = value;
			}
		}

		public CResultWindowSelection()
		{
			InitializeComponent();
			if (CConfiguration.Instance != null)
			{
				// The null check lets the control be built when no configuration instance exists.
				this._PnlResult1.ResultFont = CConfiguration.Instance.SystemSettings.ResultWindowFont;
			}
			this._PnlResult1.ValueClick += OnResultValueClicked;
			this._PnlResult1.IconClick += OnResultIconClicked;
		}

		private string ResultText(CObservedResult p_Result, EResultValueType p_ResultType)
		{
			// A null result is formatted as NaN.
			double num = ((p_Result != null) ? p_Result.Value : double.NaN);
			return CLocalization.Instance.Units.GetFormattedValue(num, p_ResultType);
		}

		private void SetSingleResultPanelProperties(CPnlSingleResult2ND p_ResultPanel, CObservedResult p_Result)
		{
			p_ResultPanel.Icon = p_Result.Icon;
			p_ResultPanel.ResultType = p_Result.ValueType;
			p_ResultPanel.ResultText = ResultText(p_Result, p_Result.ValueType);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The font is set again on every paint, so a changed configuration font shows at the
			// next repaint.
			if (CConfiguration.Instance != null)
			{
				this._PnlResult1.ResultFont = CConfiguration.Instance.SystemSettings.ResultWindowFont;
			}
			base.OnPaint(e);
		}

		private void DisplayResults()
		{
			if (this._Results != null)
			{
				if (this._Results.Count > 0)
				{
					this._PnlResult1.Visible = true;
					// An out-of-range index shows item 0; the stored index is not changed.
					int num = ((this._IndexDisplayedRes < this._Results.Count) ? this._IndexDisplayedRes : 0);
					// A NaN value hides the panel instead of showing formatted text.
					if (!double.IsNaN(this._Results[num].Value))
					{
						SetSingleResultPanelProperties(this._PnlResult1, this._Results[num]);
					}
					else
					{
						this._PnlResult1.Visible = false;
					}
				}
				else
				{
					this._PnlResult1.Visible = false;
				}
			}
		}

		public void UpdateResults()
		{
			// Only redraws; the index is never chosen again here.
			DisplayResults();
		}

		private void DeleteAllResultChangedHandler()
		{
			foreach (CObservedResult result in this._Results)
			{
				result.ResultValueChanged -= OnResultValueChanged;
			}
		}

		private void SetAllResultChangedHandler()
		{
			foreach (CObservedResult result in this._Results)
			{
				result.ResultValueChanged += OnResultValueChanged;
			}
		}

		private void OnResultValueChanged(object p_Sender)
		{
			if (InvokeRequired)
			{
				// BeginInvoke queues the same handler on the UI thread and returns without
				// waiting.
				BeginInvoke(new CObservedResult.ValueChangedDelegate(OnResultValueChanged), p_Sender);
			}
			else
			{
				UpdateResults();
			}
		}

		private void OnResultValueClicked(object p_Sender, EventArgs p_E)
		{
			if (this.ResultValueClicked != null)
			{
				// The sender is this control, not the inner panel.
				this.ResultValueClicked(this, p_E);
			}
		}

		private void OnResultIconClicked(object p_Sender, EventArgs p_E)
		{
			if (this.ResultIconClicked != null)
			{
				this.ResultIconClicked(this, p_E);
			}
		}

		private Point GetLocation(Control ctrl)
		{
			// The point lies just below the control's bottom-left corner, in its parent's
			// coordinates.
			return new Point(ctrl.Left, ctrl.Top + ctrl.Height);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this._Results != null)
			{
				DeleteAllResultChangedHandler();
			}
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._PnlResult1 = new CyleNor.UserInterface.Controls.CPnlSingleResult2ND();
			base.SuspendLayout();
			this._PnlResult1.BackColor = System.Drawing.Color.White;
			this._PnlResult1.Dock = System.Windows.Forms.DockStyle.Fill;
			this._PnlResult1.Icon = null;
			this._PnlResult1.Location = new System.Drawing.Point(0, 0);
			this._PnlResult1.Margin = new System.Windows.Forms.Padding(0);
			this._PnlResult1.Name = "_PnlResult1";
			this._PnlResult1.ResultFont = new System.Drawing.Font("Arial Narrow", 35f);
			this._PnlResult1.ResultText = "-99999'10\"13/16 ft";
			this._PnlResult1.ResultType = CyleNor.Core.Messaging.EResultValueType.eDistance;
			this._PnlResult1.Size = new System.Drawing.Size(294, 57);
			this._PnlResult1.TabIndex = 0;
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			base.Controls.Add(this._PnlResult1);
			base.Margin = new System.Windows.Forms.Padding(0);
			base.Name = "CResultWindow";
			base.Size = new System.Drawing.Size(294, 57);
			base.ResumeLayout(false);
		}
	}
}
