/*
 * Shows one measurement result out of a list in a single docked result panel, formatted in
 * localized units and drawn in the headline font. Assigning Results moves the value-changed
 * subscriptions from the old list to the new one and then calls UpdateResults. UpdateResults picks
 * the index through GetPreferredIndex and lets DisplayResults fill the panel, or hide it when the
 * value is NaN. Value changes can arrive on other threads and are queued onto the UI thread before
 * refreshing. Clicks on the panel's value and icon are raised again as this control's events.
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
	public class CResultWindow : UserControl
	{
		public delegate void ResultValueClickedHandler(CObservedResult p_Result);

		public delegate void ResultIconClickedHandler(Point p_Location, CObservedResult p_Result);

		private List<CObservedResult> _Results;

		private int _IndexDisplayedRes = 0;

		private string _PreferredResult = string.Empty;

		private IContainer components;

		private CPnlSingleResult2ND _PnlResult1;

		public event ResultValueClickedHandler ResultValueClicked;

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
					// Unsubscribing from the old list first stops its results from refreshing this
					// control after the swap.
					if (this._Results != null)
					{
						DeleteAllResultChangedHandler();
					}
					this._Results = value;
					if (this._Results != null)
					{
						SetAllResultChangedHandler();
					}
					// The index is chosen again for the new list, not only redrawn.
					UpdateResults();
					Invalidate();
				}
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
				// A directly set index skips the preferred-result choice until the next
				// UpdateResults overwrites it.
				if (value != this._IndexDisplayedRes)
				{
					this._IndexDisplayedRes = value;
					DisplayResults();
				}
			}
		}

		/// <summary>
		/// Example with values [NaN, 3.2, 1.0], the preferred ID on item 0 and current index 2: the
		/// preferred item is NaN and skipped, and index 2 is in range and valid, so the result is
		/// 2. With current index 5, the first non-NaN item gives 1.
		/// </summary>
		private int GetPreferredIndex(int p_CurrentIndex)
		{
			int num = -1;
			if (!string.IsNullOrEmpty(this._PreferredResult) && this._Results != null)
			{
				for (int i = 0; i < this._Results.Count; i++)
				{
					if (this._Results[i].ResultID == this._PreferredResult && !double.IsNaN(this._Results[i].Value))
					{
						num = i;
						break;
					}
				}
			}
			if (num < 0)
			{
				// The current index is kept only if it is in range and its value is not NaN.
				if (this._Results != null && p_CurrentIndex < this._Results.Count && !double.IsNaN(this._Results[p_CurrentIndex].Value))
				{
					num = p_CurrentIndex;
				}
				else
				{
					num = GetFirstValableResult();
				}
			}
			return num;
		}

		/// <summary>
		/// Returns 0 for a null list, an empty list or a list with only NaN values; DisplayResults
		/// then hides the panel.
		/// </summary>
		private int GetFirstValableResult()
		{
			if (this._Results != null)
			{
				for (int i = 0; i < this._Results.Count; i++)
				{
					if (!double.IsNaN(this._Results[i].Value))
					{
						return i;
					}
				}
			}
			return 0;
		}

		public string PreferredResult
		{
			get
			{
				return this._PreferredResult;
			}
			set
			{
				// Every assignment runs the selection again, even when the value is unchanged.
				this._PreferredResult = value;
				UpdateResults();
			}
		}

		public int IconBtnWidth
		{
			set
			{
				this._PnlResult1.IconButtonWidth = value;
			}
		}

		public CResultWindow()
		{
			InitializeComponent();
			// The null check lets the control be built when no configuration instance exists.
			if (CConfiguration.Instance != null)
			{
				this._PnlResult1.ResultFont = CConfiguration.Instance.SystemSettings.HeadlineFont;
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

		private void DisplayResults()
		{
			// With a null list the panel keeps whatever it showed before.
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

		protected override void OnPaint(PaintEventArgs p_EventArgs)
		{
			// The font is set again on every paint, so a changed headline font setting shows at
			// the next repaint.
			if (CConfiguration.Instance != null)
			{
				this._PnlResult1.ResultFont = CConfiguration.Instance.SystemSettings.HeadlineFont;
			}
			base.OnPaint(p_EventArgs);
		}

		public void UpdateResults()
		{
			// The stored index is overwritten with the chosen one.
			this._IndexDisplayedRes = GetPreferredIndex(this._IndexDisplayedRes);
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

		private void OnResultValueClicked(object p_Sender, EventArgs p_EventArgs)
		{
			if (this.ResultValueClicked != null)
			{
				// Passes the displayed result; an out-of-range stored index shows item 0.
				this.ResultValueClicked(this._Results[(this._IndexDisplayedRes < this._Results.Count) ? this._IndexDisplayedRes : 0]);
			}
		}

		private void OnResultIconClicked(object p_Sender, EventArgs p_EventArgs)
		{
			if (this.ResultIconClicked != null)
			{
				// The icon click is raised with this control as sender, together with the panel's
				// event args.
				this.ResultIconClicked(this, p_EventArgs);
			}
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
