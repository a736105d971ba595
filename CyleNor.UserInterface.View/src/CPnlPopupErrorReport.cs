/*
 * Shows the error report of a measurement: the errors of an error folder in an explorer with a
 * snapshot preview, previous/next, OK and cancel. OK, cancel and the terminator close the popup.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Popup showing an error report.
    /// </summary>
    public class CPnlPopupErrorReport : CPnlPopUp
    {
        #region Private Fields

        private readonly CPnlErrorReport _PnlErrorReport;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the error report popup.
        /// </summary>
        /// <param name="p_Caption">The localized caption.</param>
        /// <param name="p_ErrorFolder">The folder holding the errors.</param>
        public CPnlPopupErrorReport(string p_Caption, CItemErrorFolder p_ErrorFolder)
            : base(p_Caption, null)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            CObservedErrors observedErrors = new CObservedErrors();
            observedErrors.FolderItem = p_ErrorFolder;

            _PnlErrorReport = new CPnlErrorReport();
            _PnlErrorReport.CurrentFolder = observedErrors;
            _PnlErrorReport.Cancel += OnClose;
            _PnlErrorReport.Accept += OnClose;

            CustomPanel.Controls.Add(_PnlErrorReport);
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;
        }

        #endregion

        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnClose(p_Sender, p_Args);
        }

        #endregion

        #region Private Methods

        private void OnClose(object p_Sender, EventArgs p_EventArgs)
        {
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        #endregion
    }
}
