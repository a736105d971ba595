/*
 * Shows a popup that lets the user pick a project under a given root folder and returns the choice
 * as a project result message. The constructor wraps the root folder in an observed folder item,
 * adds a new project when that item has no entries, and hosts a project selector panel on it. It
 * then sizes the popup around the selector. The selector's Accept and Cancel events close the
 * popup with a result that names the current item and carries true or false, while Terminate
 * closes it with no result.
 */
using System;
using CyleNor.UserInterface.Controls;
using CyleNor.GeoModel.Persistence;
using CyleNor.Core.Configuration;
using CyleNor.Application.Viewfinder.UserInterface;
using CyleNor.Application.Common;
using CyleNor.Core.Messaging;
using CyleNor.UserInterface.Common;

namespace CyleNor.UserInterface.View
{
    //*******************************************************************************
    /// <summary>
    /// this is a derivation of the standard popup panel
    /// that allows selecting a project folder or a project
    /// </summary>
    //*******************************************************************************
    public class CPnlPopupProjectSelector : CPnlPopUp
    {
        #region Attributes

        /// <summary>
        /// This is the embedded selector, whose Accept and Cancel events drive the two closing
        /// handlers.
        /// </summary>
        private CPnlProjectSelector _PnlProjectSelector;
        /// <summary>
        /// This folder wrapper is shared with the selector, and its CurrentItem supplies the
        /// project name for both results.
        /// </summary>
        private CObservedFolderItem _ObservedFolder;

        #endregion

        #region Inherited Methods

        //*********************************************************
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_Caption">caption of the popup dialogue</param>
        //*********************************************************
        public CPnlPopupProjectSelector(string p_Caption, CItemFolder p_RootFolder)
            : base(p_Caption, null)
        {
            // The wrapper receives the root folder before Items is read, so the emptiness check
            // below sees that folder's contents.
            _ObservedFolder = new CObservedFolderItem(null, false);
            _ObservedFolder.FolderItem = p_RootFolder;

            // An empty root folder gets one new project under the next project name. On this path
            // p_RootFolder must be a CItemRoot, or the cast throws InvalidCastException.
            if (_ObservedFolder.Items.Count == 0)
            {
                string nextName = ((CItemRoot)p_RootFolder).GetNextProjectName();
                _ObservedFolder.AddNewProject(nextName, false);
            }

            _PnlProjectSelector = new CPnlProjectSelector();
            _PnlProjectSelector.CurrentFolder = _ObservedFolder;

            _PnlProjectSelector.Cancel += OnCancel;
            _PnlProjectSelector.Accept += OnOk;

            // insert custom panel
            CustomPanel.Controls.Add(_PnlProjectSelector);

            // adjust panel sizes
            Table.Width = (int)Table.ColumnStyles[0].Width + CustomPanel.Width;
            // The table, right panel and client panel take the custom panel's height plus its top
            // offset. The table width, set just above, is the first column's width plus the custom
            // panel width.
            Table.Height = CustomPanel.Height + CustomPanel.Top;
            RightPanel.Width = CustomPanel.Width;
            RightPanel.Height = CustomPanel.Height + CustomPanel.Top;
            ClientPanel.Width = Table.Width;
            ClientPanel.Height = Table.Height;

            // This platform offset is added to both the popup's height and its width. It stays 0
            // when there is no configuration instance.
            int offset = 0;
            if (CConfiguration.Instance != null)
            {
                offset = CConfiguration.Instance.Platform.PanelOffset;
            }

            Height = ClientPanel.Height + Margin.Top + Margin.Bottom + offset;
            Width = ClientPanel.Width + Margin.Left + Margin.Right + offset;
        }

        //*********************************************************
        /// <summary>
        /// closes the popup without a result
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_Args"></param>
        //*********************************************************
        protected override void Terminate(object p_Sender, EventArgs p_Args)
        {
            ((CFrmPopUp)ParentForm).CloseAndSignal(null);
        }

        //*********************************************************
        /// <summary>
        /// OK button has been pressed
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_EventArgs"></param>
        //*********************************************************
        private void OnOk(object p_Sender, EventArgs p_EventArgs)
        {
            // CurrentItem must be set when Accept fires. Its name is returned flagged true, while
            // Cancel returns the same name flagged false.
            Result = new CMessageResultProject(_ObservedFolder.CurrentItem.Name, true);
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        //*********************************************************
        /// <summary>
        /// Cancel button has been pressed
        /// </summary>
        /// <param name="p_Sender"></param>
        /// <param name="p_EventArgs"></param>
        //*********************************************************
        private void OnCancel(object p_Sender, EventArgs p_EventArgs)
        {
            Result = new CMessageResultProject(_ObservedFolder.CurrentItem.Name, false);
            ((IFrmPopup)Parent).CloseAndSignal(Result);
        }

        private void OnNext(object p_Sender, EventArgs p_EventArgs)
        {
        }

        private void OnPrev(object p_Sender, EventArgs p_EventArgs)
        {
        }

        private void OnNew(object p_Sender, EventArgs p_EventArgs)
        {
        }

        #endregion
    }
}
