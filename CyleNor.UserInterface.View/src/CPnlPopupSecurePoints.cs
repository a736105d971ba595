/*
 * Lets the user browse a folder tree of secure points and return one. The constructor wraps the
 * given folder in a CObservedFolderItem whose open action is OpenFolder. It attaches the
 * selector's Accept and Cancel events and sizes the panels outward from the selector. Accept on a
 * secure point closes with its id and a true flag; accept on a folder descends into it. Cancel
 * climbs out of the all-secure-points folder and otherwise closes with a false flag, keeping the
 * id of any highlighted secure point.
 */
using System;
using System.Windows.Forms;

using CyleNor.UserInterface.Common;
using CyleNor.UserInterface.Controls;
using CyleNor.Core.Configuration;
using CyleNor.Application.Common;
using CyleNor.Core.GeoMath;
using CyleNor.Core.Messaging;
using CyleNor.Core.Imaging;
using CyleNor.GeoModel.Persistence;

namespace CyleNor.UserInterface.View
{
    public class CPnlPopupSecurePoints : CPnlPopUp
    {
        #region Private Fields

        /// <summary>
        /// Reassigning CurrentFolder is how the selector is told the folder changed.
        /// </summary>
        private readonly CPnlSecurePointSelector _PnlItemExplorer;

        /// <summary>
        /// Shared by the selector and this popup: CurrentItem is the highlighted entry and
        /// FolderItem is the folder being shown.
        /// </summary>
        private readonly CObservedFolderItem _ObservedFolder;

        #endregion

        #region Constructors

        public CPnlPopupSecurePoints(string p_Caption, CItemFolder p_SecurePoints, CPopupSecurePointSelector.LocateSecurePointCallback p_TargetSP, CObservedTerminator p_Terminator)
            : base(p_Caption, p_Terminator)
        {
            int panelOffset = 0;
            if (CConfiguration.Instance != null)
            {
                panelOffset = CConfiguration.Instance.Platform.PanelOffset;
            }

            _ObservedFolder = new CObservedFolderItem(new ToolFunction(OpenFolder), false);
            _ObservedFolder.FolderItem = p_SecurePoints;

            _PnlItemExplorer = new CPnlSecurePointSelector();
            _PnlItemExplorer.CurrentFolder = _ObservedFolder;
            _PnlItemExplorer.Cancel += OnCancel;
            _PnlItemExplorer.Accept += OnOk;
            _PnlItemExplorer.TargetSP = p_TargetSP;

            CustomPanel.Controls.Add(_PnlItemExplorer);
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
        #region Private Methods

        private void OpenFolder()
        {
            // Items that are not folders, such as a secure point, are ignored.
            if (_ObservedFolder.CurrentItem is CItemFolder)
            {
                _ObservedFolder.FolderItem = (CItemFolder)_ObservedFolder.CurrentItem;
                _PnlItemExplorer.CurrentFolder = _ObservedFolder;
            }
        }

        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            Cancel();
        }

        private void OnOk(object p_Sender, EventArgs p_EventArgs)
        {
            // A secure point takes priority over folder navigation. Anything else neither closes
            // the popup nor changes the result.
            CItemSecurePoint itemSecurePoint = _ObservedFolder.CurrentItem as CItemSecurePoint;

            if (itemSecurePoint != null)
            {
                Result = new CMessageResultSecurePoint(itemSecurePoint.SecurePointId, true);
                ((IFrmPopup)Parent).CloseAndSignal(Result);
                return;
            }

            if (_ObservedFolder.CurrentItem is CItemFolder)
            {
                OpenFolder();
            }
        }

        private void OnCancel(object p_Sender, EventArgs p_EventArgs)
        {
            // Set before the branch, so stepping back from the all-secure-points folder also
            // leaves an empty, false result.
            Result = new CMessageResultSecurePoint(String.Empty, false);
            if (_ObservedFolder.FolderItem is CItemAllSecurePointFolder)
            {
                // Moves up one level instead of closing the popup.
                _ObservedFolder.FolderItem = (CItemFolder)_ObservedFolder.FolderItem.Parent;
            }

            else
            {
                Cancel();
            }
        }

        #endregion

        #region Private Methods

        private void Cancel()
        {
            // A highlighted secure point replaces the result with its id but a false flag;
            // otherwise the existing Result is sent.
            CItemSecurePoint itemSecurePoint = _ObservedFolder.CurrentItem as CItemSecurePoint;
            if (itemSecurePoint != null)
            {
                Result = new CMessageResultSecurePoint(itemSecurePoint.SecurePointId, false);
            }

            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }
        #endregion
    }
}
