/*
 * Shows a progress bar for a CObservedProgress, with an optional caption above it and a Cancel
 * button below when the operation can be cancelled. InitPanel stacks these controls top to bottom,
 * subscribes to percentage changes and sizes the popup from their total height. Progress events
 * and the cancel acknowledgement can arrive on another thread, so both handlers re-enter
 * themselves through Invoke before touching controls. Cancel only asks the observed progress to
 * stop, and the button is disabled once it answers. Terminate stops the bar and closes the parent
 * form with no result.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;

namespace CyleNor.UserInterface.View
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Unavoidable.")]
    [ComVisible(false)]
    public class CPnlPopupProgress : CPnlPopUp
    {
        #region Private Fields

        /// <summary>
        /// Holds the observed progress; the cancel handler reads it back from here.
        /// </summary>
        private CPnlProgress _PnlProgress;

        /// <summary>
        /// Exists only when the progress can be cancelled; otherwise it stays null.
        /// </summary>
        private CPnlPopupButtonBar _ButtonBar;
        #endregion

        #region Constructors

        /// <summary>
        /// Chains with no caption and no observed progress, so no events are subscribed and no
        /// button is shown.
        /// </summary>
        public CPnlPopupProgress()
            : this(String.Empty, null)
        {
        }
        public CPnlPopupProgress(string p_Caption, CObservedProgress p_ObservedProgress)
            : base(p_Caption, p_ObservedProgress)
        {
            InitPanel(p_Caption, p_ObservedProgress);
        }
        #endregion

        private void InitPanel(string p_Caption, CObservedProgress p_ObservedProgress)
        {
            // Cleared first so the panel holds only the controls added below.
            ClientPanel.Controls.Clear();

            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }
            int yValue = 0;
            // An empty caption adds no label, and the bar starts at the top.
            if (!String.IsNullOrEmpty(p_Caption))
            {
                ClientPanel.Controls.Add(_LblCaption);
                _LblCaption.BackColor = CustomPanel.BackColor;

                yValue = _LblCaption.Height;
            }

            _PnlProgress = new CPnlProgress();
            _PnlProgress.ObservedProgress = p_ObservedProgress;
            _PnlProgress.BackColor = CustomPanel.BackColor;

            if (CConfiguration.Instance != null)
            {
                // Colour numbers come from configuration; without configuration the panel's own
                // colours stay.
                _PnlProgress.RemainingColor = CConfiguration.Instance.GetColor(86);
                _PnlProgress.CompletedColor = CConfiguration.Instance.GetColor(87);
            }
            
            _PnlProgress.Top = yValue;

            ClientPanel.Controls.Add(_PnlProgress);
            int topForButton = 0;

            if (p_ObservedProgress != null)
            {
                p_ObservedProgress.ProgressPercentageChanged += OnProgressPercentageChanged;
                if (p_ObservedProgress.IsCancellable)
                {
                    string[] cancelButton = { "popups.button.cancel" };
                    _ButtonBar = new CPnlPopupButtonBar();
                    _ButtonBar.SetButtons(cancelButton);

                    _ButtonBar.Left = 0;
                    _ButtonBar.Top = _PnlProgress.Height + _PnlProgress.Top;
                    _ButtonBar.Width = _PnlProgress.Width;
                    _ButtonBar.ButtonClick += OnCancelClick;
                    ClientPanel.Controls.Add(_ButtonBar);
                    topForButton = _ButtonBar.Height;
                }
            }
            ClientPanel.Width = _PnlProgress.Width;
            // Controls stack vertically, e.g. a 20-pixel label, 40-pixel bar and 30-pixel button
            // bar give 90.
            ClientPanel.Height = _PnlProgress.Top + _PnlProgress.Height + topForButton;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            // The callback runs when the observed progress acknowledges the request, not here.
            if (_PnlProgress.ObservedProgress != null)
            {
                _PnlProgress.ObservedProgress.UserCancel(CancellationPending);
            }
        }

        private delegate void SimpleDelegate();

        private void CancellationPending()
        {
            // Called back from the progress side, possibly off the UI thread, so it re-runs itself
            // on the control's thread.
            if (InvokeRequired)
            {
                Invoke(new SimpleDelegate(this.CancellationPending));
                return;
            }
            _ButtonBar.DisableButtons();
        }

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            // Stopped before closing. The close is skipped when the parent form is not a
            // CFrmPopUp.
            _PnlProgress.Stop();
            CFrmPopUp parentForm = ParentForm as CFrmPopUp;
            if (parentForm != null)
            {
                parentForm.CloseAndSignal(null);
            }
        }

        private void OnProgressPercentageChanged(object p_Sender, EventArgs p_Args)
        {
            if (InvokeRequired)
            {
                // Re-posts the same event with its arguments onto the UI thread, then returns so
                // the redraw happens only there.
                EventHandler eventHandler = new EventHandler(OnProgressPercentageChanged);
                object[] arg = { p_Sender, p_Args };

                Invoke(eventHandler, arg);
                return;
            }
            _PnlProgress.Invalidate();
        }
    }
}
