/*
 * Lets the user choose a file to import from an import folder (an item explorer with preview,
 * previous/next, OK and cancel). OK closes the popup with the full path of the chosen file; cancel,
 * OK without a file and the terminator close it with an invalid result.
 */
using System;
using CyleNor.Application.Common;
using CyleNor.Core.Configuration;
using CyleNor.GeoModel.Persistence;
using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;

namespace CyleNor.UserInterface.View
{
    /// <summary>
    /// Popup selecting a file to import.
    /// </summary>
    public class CPnlPopupImport : CPnlPopUp
    {
        #region Private Fields

        private readonly CPnlImportSelector _PnlImportSelector;

        private readonly CObservedFolderItem _ObservedFolder;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the import popup.
        /// </summary>
        /// <param name="p_Caption">The localized caption.</param>
        /// <param name="p_ImportFolder">The folder holding the files that can be imported.</param>
        public CPnlPopupImport(string p_Caption, CItemImportFolder p_ImportFolder)
            : base(p_Caption, null)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            _ObservedFolder = new CObservedFolderItem(null, false);
            _ObservedFolder.FolderItem = p_ImportFolder;

            _PnlImportSelector = new CPnlImportSelector();
            _PnlImportSelector.CurrentFolder = _ObservedFolder;
            _PnlImportSelector.Cancel += OnCancel;
            _PnlImportSelector.Accept += OnOk;

            CustomPanel.Controls.Add(_PnlImportSelector);
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            Table.Height = CustomPanel.Height + CustomPanel.Top;

            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;

            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + panelOffset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + panelOffset;

            Result = new CMessageResultImport(string.Empty, false);
        }

        #endregion

        #region Protected Methods

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            OnCancel(p_Sender, p_Args);
        }

        #endregion

        #region Private Methods

        private void OnOk(object p_Sender, EventArgs p_EventArgs)
        {
            CItemImportFile importFile = _ObservedFolder.CurrentItem as CItemImportFile;
            if (importFile != null)
            {
                Result = new CMessageResultImport(importFile.FullFileName, true);
            }
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        private void OnCancel(object p_Sender, EventArgs p_EventArgs)
        {
            Result = new CMessageResultImport(string.Empty, false);
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        #endregion
    }
}
